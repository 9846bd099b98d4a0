using System.Collections.Generic;
using System.IO;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    /// <summary>
    /// Log folders taken from the two log4net files. Each stays null when its file is missing or
    /// unreadable.
    /// </summary>
    public class LogConfiguration
    {
        public LogConfiguration()
        {
        }

        /// <summary>
        /// The application log file directories of TimeMasterWeb.
        /// </summary>
        public IEnumerable<DirectoryInfo> BackendApplicationLogDirectories { get; set; }

        /// <summary>
        /// The request individual log file directories of TimeMasterWeb.
        /// </summary>
        public IEnumerable<DirectoryInfo> BackendRequestLogDirectories { get; set; }
    }
}
