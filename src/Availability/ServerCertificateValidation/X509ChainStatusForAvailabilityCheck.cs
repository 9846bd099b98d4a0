/*
 * Copies the status flags and the trimmed status text out of an X509ChainStatus. The flags are
 * written to JSON by name, and the localized text is left out of the JSON.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation
{
  public class X509ChainStatusForAvailabilityCheck
  {
    /// <summary>
    ///   Constructor
    /// </summary>
    /// <param name="chainStatus"></param>
    public X509ChainStatusForAvailabilityCheck(X509ChainStatus chainStatus)
    {
      ImportX509ChainStatus(chainStatus);
    }

    #region Properties
    [JsonConverter(typeof(StringEnumConverter))]
    public X509ChainStatusFlags Status { get; set; }

    [JsonIgnore]
    public string LocalizedInformation { get; set; }
    #endregion
    
    private void ImportX509ChainStatus(X509ChainStatus chainStatus)
    {
      Status = chainStatus.Status;
      // Null status text stays null instead of throwing on Trim.
      LocalizedInformation = chainStatus.StatusInformation?.Trim();
    }
  }
}
