/*
 * Holds the Plus7SyncApiKey value read from and written to user.config.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    public class Plus7SyncConfiguration
    {
        public Plus7SyncConfiguration()
        {
        }

        public string ApiKey { get; set; }
    }
}
