/*
 * Holds the database settings, with ConnectionStringConfiguration starting as a new instance, so
 * it is non-null until reassigned.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database
{
  public class DatabaseConfiguration
  {
    public ConnectionStringConfiguration ConnectionStringConfiguration { get; set; } = new ConnectionStringConfiguration();
  }
}
