/*
 * Carries one frontend check outcome. ToString renders it as JSON with the type written as its
 * name, for example "Available" instead of 1.
 */
using System;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.ServerCertificateValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Frontend
{
  public class FrontendAvailabilityDto
  {
    [JsonConverter(typeof(StringEnumConverter))]
    public FrontendAvailabilityType AvailabilityType { get; set; }

    public Exception CheckError { get; set; }

    public ServerCertificateValidationResultDto ServerCertificateValidationResult { get; set; }

    public override string ToString()
    {
      return JsonConvert.SerializeObject(this);
    }
  }
}
