/*
 * Holds one connection string keyword and its value; KeyType and IsKeyTypeKnown are re-derived
 * from Key on every read.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database
{
  public class ConnectionStringKeyValuePair
  {
    public ConnectionStringKeyValuePair()
    {
    }

    public string Key { get; set; }
    public object Value { get; set; }

    public ConnectionStringKeyType KeyType
    {
      // Throws for an unmapped or null Key; for a non-null Key, check IsKeyTypeKnown first.
      get => ConnectionStringKeyUtils.FromString(Key);
    }

    public bool IsKeyTypeKnown
    {
      get => ConnectionStringKeyUtils.IsKeyMapped(Key);
    }
  }
}
