/*
 * Lists the frontend check outcomes; Unknown is both the default and the fallback.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Frontend
{
  public enum FrontendAvailabilityType
  {
    Unknown,
    Available,
    Unavailable,
    ReceiverAvailableButNoFrontend,
    Timeout,
    InvalidCertificate   
  }
}
