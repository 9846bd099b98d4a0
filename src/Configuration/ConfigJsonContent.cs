/*
 * Shape of config.json: one "webapiHost" property holding the backend URI.
 */
using Newtonsoft.Json;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    public class ConfigJsonContent
    {
        [JsonProperty("webapiHost")]
        public string WebapiHost { get; set; }
    }
}
