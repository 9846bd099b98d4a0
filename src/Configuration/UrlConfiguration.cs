using System;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    /// <summary>
    /// Frontend and backend web addresses. Addresses read from the files always end with a slash.
    /// </summary>
    public class UrlConfiguration
    {
        /// <summary>
        /// Default backend uri if no config.json present.
        /// </summary>
        public static readonly Uri DefaultBackendUri = new Uri("http://localhost:52887");

        /// <summary>
        /// Ctor.
        /// </summary>
        public UrlConfiguration()
        {
        }

        /// <summary>
        /// The frontend uri.
        /// </summary>
        public Uri FrontendUri { get; set; }

        /// <summary>
        /// The backend (web api) uri.
        /// </summary>
        public Uri BackendUri { get; set; }
    }
}
