/*
 * Records one TLS server certificate check: whether it passed, the policy error flags serialized
 * by name, and a status entry for each chain problem.
 */
using System.Collections.Generic;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation
{
  public class ServerCertificateValidationResultDto
  {
    public bool WasSuccessful { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public SslPolicyErrors SslPolicyErrors { get; set; }

    public IEnumerable<X509ChainStatusForAvailabilityCheck> StatusInformation { get; set; }
  }
}
