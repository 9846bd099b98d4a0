/*
 * Central string names for the XML elements, attributes and keys that FullConfiguration and
 * Log4NetConfigUtils look up in user.config, connectionstrings.config and the log4net files. They
 * are grouped per file, so the code that reads a file and the code that writes it match on the
 * same literals.
 */
using System.Collections.Generic;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    public static class ConfigurationFileConstants
    {
        #region user config elements, attribute and key values
        public const string UserConfig_AppSettings = "appSettings";
        public const string UserConfig_Add = "add";
        public const string UserConfig_Key = "key";
        public const string UserConfig_Value = "value";
        public const string UserConfig_WebServerAdress = "WebServerAdress";
        public const string UserConfig_EnablePlus6Sync = "EnablePlus6Sync";
        public const string UserConfig_Plus6SyncUser = "Plus6SyncUser";
        public const string UserConfig_Plus6SyncPassword = "Plus6SyncPassword";
        public const string UserConfig_Plus7SyncApiKey = "Plus7SyncApiKey";

        /// <summary>
        /// Returns the five appSettings keys this tool manages, in a fixed order.
        /// WriteUserConfigAsync walks this list, so a key added here also needs a case in that
        /// method's switch; without one it is only logged and skipped.
        /// </summary>
        public static IEnumerable<string> GetUserConfigKeys()
        {
            return new[] { UserConfig_WebServerAdress, UserConfig_EnablePlus6Sync, UserConfig_Plus6SyncUser, UserConfig_Plus6SyncPassword, UserConfig_Plus7SyncApiKey };
        }
        #endregion

        #region connectionstrings config elemenets, attribute and key values
        public const string ConnectionStringsConfig_Root = "connectionStrings";
        public const string ConnectionStringsConfig_Add = "add";
        public const string ConnectionStringsConfig_AddName = "name";
        /// <summary>
        /// Only the connection string entry whose name attribute equals this value is read or
        /// overwritten, and the comparison is case-sensitive.
        /// </summary>
        public const string ConnectionStringsConfig_RelevantConnection = "DefaultConnection";
        public const string ConnectionStringsConfig_ConnectionStringAttribute = "connectionString";
        #endregion

        #region log4net config values
        public const string Log4NetConfig_Root = "log4net";
        public const string Log4NetConfig_AppenderElementName = "appender";
        public const string Log4NetConfig_AppenderTypeElementName = "type";
        /// <summary>
        /// Matched with Contains against the appender's type attribute, so any type name that
        /// includes this text counts as a file appender.
        /// </summary>
        public const string Log4NetConfig_RollingFileAppenderName = "RollingFileAppender";
        public const string Log4NetConfig_RollingFileAppenderFileElementName = "file";
        public const string Log4NetConfig_RollingFileAppenderFileValue = "value";
        #endregion
    }
}
