/*
 * Lists the backend check outcomes; Unknown, the default value, is also the fallback.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Backend
{
  public enum BackendAvailabilityType
  {
    Unknown,
    Available,
    Unavailable,
    ReceiverAvailableButNoBackend,
    ServerCannotStart,
    Timeout,
    InvalidCertificate
  }
}
