/*
 * Carries one backend check outcome. ToString serializes it to JSON with Json.NET, writing the
 * enum as its name and including the exception and certificate result. JsonIgnore leaves the
 * response body out of that JSON.
 */
using System;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Backend
{
  public class BackendAvailabilityDto
  {
    [JsonConverter(typeof(StringEnumConverter))]
    public BackendAvailabilityType AvailabilityType { get; set; }

    public Exception CheckError { get; set; }

    /// <summary>
    ///   The response body content of the api/info check request.
    /// </summary>
    [JsonIgnore]
    public string CheckResponseContent { get; set; }

    public ServerCertificateValidationResultDto ServerCertificateValidationResult { get; set; }

    public override string ToString()
    {
      return JsonConvert.SerializeObject(this);
    }
  }
}
