/*
 * Holds the EnablePlus6Sync, Plus6SyncUser and Plus6SyncPassword values that FullConfiguration
 * reads from and writes to user.config.
 */
namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    public class Plus6SyncConfiguration
    {
        public Plus6SyncConfiguration()
        {
        }

        public bool IsPlus6SyncEnabled { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
