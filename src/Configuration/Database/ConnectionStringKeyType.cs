/*
 * Lists the recognised connection string keywords; Unknown has no keyword mapped to it.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database
{
  public enum ConnectionStringKeyType
  {
    Unknown,
    DataSource,
    InitialCatalog,
    UserId,
    Password,
    IntegratedSecurity,
    ConnectTimeout,
    TrustedConnection
  }
}
