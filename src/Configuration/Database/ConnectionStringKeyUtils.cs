/*
 * Maps connection string keywords to ConnectionStringKeyType values and back through one
 * dictionary. FromString and IsKeyMapped use exact, case-sensitive lookups, so "data source" is
 * not recognised. ToString searches the dictionary values and succeeds only when exactly one
 * keyword maps to the type.
 */
using System.Collections.Generic;
using System.Linq;
using IXSALIA.Library.Utils.Common;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database
{
  public static class ConnectionStringKeyUtils
  {
    /// <summary>
    /// The initializer reads the const keywords declared below; consts are compile-time values, so
    /// declaration order does not matter.
    /// </summary>
    private static readonly IDictionary<string, ConnectionStringKeyType> mapping = new Dictionary<string, ConnectionStringKeyType>
      {
        { DataSource, ConnectionStringKeyType.DataSource },
        { InitialCatalog, ConnectionStringKeyType.InitialCatalog },
        { IntegratedSecurity, ConnectionStringKeyType.IntegratedSecurity },
        { UserId, ConnectionStringKeyType.UserId },
        { Password, ConnectionStringKeyType.Password },
        { ConnectTimeout, ConnectionStringKeyType.ConnectTimeout },
        { TrustedConnection, ConnectionStringKeyType.TrustedConnection }
      };
    public const string DataSource = "Data Source";
    public const string InitialCatalog = "Initial Catalog";
    public const string IntegratedSecurity = "Integrated Security";
    public const string UserId = "User ID";
    public const string Password = "Password";
    public const string ConnectTimeout = "Connect Timeout";
    public const string TrustedConnection = "Trusted_Connection";

    public static ConnectionStringKeyType FromString(string str)
    {
      // A null str makes TryGetValue throw ArgumentNullException before reaching the throw below.
      if (mapping.TryGetValue(str, out ConnectionStringKeyType connectionStringKeyType))
      {
        return connectionStringKeyType;
      }

      // An unrecognised keyword such as "Server" throws with the message "Server cannot be mapped
      // to a ConnectionStringKeyType".
      throw new System.NotImplementedException(str + " cannot be mapped to a ConnectionStringKeyType");
    }

    public static bool IsKeyMapped(string keyAsString)
    {
      return mapping.ContainsKey(keyAsString);
    }

    /// <summary>
    /// Needs exactly one mapping entry for the type; Unknown has none and throws.
    /// </summary>
    public static string ToString(ConnectionStringKeyType connectionStringKeyType)
    {
      IEnumerable<KeyValuePair<string, ConnectionStringKeyType>> filteredMappings = mapping.Where(kvp => kvp.Value == connectionStringKeyType);

      // Every value except Unknown appears exactly once in the mapping, so IntegratedSecurity, for
      // example, returns "Integrated Security".
      if (filteredMappings.Count() == 1)
      {
        return filteredMappings.Single().Key;
      }

      throw new System.NotImplementedException($"{connectionStringKeyType} cannot be mapped to a {nameof(System.String)}");
    }
  }
}
