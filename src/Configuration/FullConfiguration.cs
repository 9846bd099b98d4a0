/*
 * Loads and saves the settings of one installation, using the file paths held by
 * TimemasterWebInstallation: config.json for the backend URI, user.config and
 * connectionstrings.config as XML, and two log4net files whose file appender directories are
 * collected. ReadConfigurationAsync fills the UrlConfiguration, Plus6SyncConfiguration,
 * Plus7SyncConfiguration, DatabaseConfiguration and LogConfiguration objects. Callers change those
 * objects and persist them with the Write methods: the XML writers reread their file, patch only
 * the entries they manage and overwrite it, while config.json is replaced whole.
 * HandleConfigJsMigrationAsync, RestoreDeletedConfigJsonAfter1Dot9DeinstallationAsync and
 * EnsureExistingConfigJson turn the quoted URI of a config.js file, or a default, into
 * config.json. Every URI read from disk goes through ParseHttpUriWithTrailingSlash.
 */
using IXSALIA.Library.Utils.Common;
using IXSALIA.Library.Utils.Logging;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Utils;
using IXSALIA.TMWeb.Shared.Installation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration
{
    public class FullConfiguration
    {
        /// <summary>
        /// Shared by all instances. Read failures are reported here instead of being thrown out of
        /// ReadConfigurationAsync.
        /// </summary>
        private static readonly ILogger logger = LoggingFactory.CreateLogger<FullConfiguration>();

        /// <summary>
        /// Set once in the constructor. Every read and write in this class goes through the
        /// FileInfo objects of this installation.
        /// </summary>
        public TimeMasterWebInstallation TimemasterWebInstallation { get; }

        /// <summary>
        /// Each part object is created up front, so the read methods can assign into them even when
        /// earlier files were missing or failed.
        /// </summary>
        public UrlConfiguration UrlConfiguration { get; private set; } = new UrlConfiguration();

        public Plus6SyncConfiguration Plus6SyncConfiguration { get; set; } = new Plus6SyncConfiguration();

        public Plus7SyncConfiguration Plus7SyncConfiguration { get; set; } = new Plus7SyncConfiguration();

        public DatabaseConfiguration DatabaseConfiguration { get; set; } = new DatabaseConfiguration();

        /// <summary>
        /// The two directory lists stay null until the matching log4net file has been read
        /// successfully.
        /// </summary>
        public LogConfiguration LogConfiguration { get; set; } = new LogConfiguration();

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="timeMasterWebInstallation">The settings of the installation of the TimeMasterWeb we would like to configure.</param>
        public FullConfiguration(TimeMasterWebInstallation timeMasterWebInstallation)
        {
            this.TimemasterWebInstallation = timeMasterWebInstallation;
        }

        /// <summary>
        /// Read the configuration from the defined installation of this instance.
        /// </summary>
        public async Task ReadConfigurationAsync()
        {
            // Each file is read in its own try block, so a missing or broken file does not stop
            // the rest. A failing step leaves its properties at their earlier values, and nothing
            // is rethrown.
            try
            {
                await this.ReadConfigJsonAsync();
            }
            catch (Exception ex)
            {
                logger.Error("cannot read config.json", ex);
            }

            try
            {
                // Invalid XML is logged inside ReadUserConfigAsync itself. An unparsable
                // WebServerAdress throws, is caught here, and leaves the user.config elements
                // after it unapplied.
                await this.ReadUserConfigAsync();
            }
            catch (Exception ex)
            {
                logger.Error("cannot read user.config", ex);
            }

            try
            {
                await this.ReadConnectionStringsConfigAsync();
            }
            catch (Exception ex)
            {
                logger.Error("cannot read connectionstrings.config", ex);
            }

            try
            {
                this.ReadLog4NetConfig();
            }
            catch (Exception ex)
            {
                logger.Error("cannot read Log4Net.config", ex);
            }

            try
            {
                this.ReadLog4NetRequestConfig();
            }
            catch (Exception ex)
            {
                logger.Error("cannot read Log4Net.Request.config", ex);
            }
        }

        /// <summary>
        /// Handles the migration from config.js to config.json.
        /// </summary>
        public async Task HandleConfigJsMigrationAsync()
        {
            // if config.js is not existing there is nothing to do
            if (!this.TimemasterWebInstallation.ConfigJs.Exists)
            {
                // No config.js means either a fresh install or a migration that already ran.
                // Nothing is logged or written.
                return;
            }

            logger.Info("start migration from deprecated config.js to config.json");

            // read backend uri from config.js
            Uri backendUri = await this.ReadBackendUriFromConfigJsAsync();
            // Throws when config.js has no quoted, parsable URI. Nothing has been written at that
            // point, so the caller sees the exception with all files unchanged.
            logger.Info($"read backend uri from deprecated config.js: {backendUri}");

            // copy backend uri from config.js to config.json configuration
            this.UrlConfiguration.BackendUri = backendUri;

            // write config.json
            await this.WriteConfigJsonAsync();
            // config.json is written before the rename, so a failed write leaves config.js in
            // place and the migration runs again next time.
            logger.Info("write config.json with imported backend uri");

            // rename config.js to avoid confusion
            this.TimemasterWebInstallation.ConfigJs.MoveTo(this.TimemasterWebInstallation.DeprecatedConfigJs.FullName);
            // FileInfo.MoveTo throws if the target file already exists, in which case config.json
            // has been written but config.js keeps its name.
            logger.Info("renamed config.js to " + this.TimemasterWebInstallation.DeprecatedConfigJs.Name);
        }

        /// <summary>
        /// Config.Json were deleted during deinstallation of v1.9, should the file not exist or contain default values then restore the file using deprecated.config.js.
        /// </summary>
        public async Task RestoreDeletedConfigJsonAfter1Dot9DeinstallationAsync()
        {
            // if config.json is not existing or contains default values 
            if (!this.TimemasterWebInstallation.ConfigJson.Exists || await this.IsConfigJsonContainingDefaults())
            {
                // only if we have deprecated.config.js we can restore
                if (!this.TimemasterWebInstallation.DeprecatedConfigJs.Exists)
                {
                    // Reached when config.json is missing or its webapiHost parses to
                    // DefaultBackendUri. Without deprecated.config.js there is no source to
                    // restore from, so config.json stays as it is. An unreadable config.json makes
                    // IsConfigJsonContainingDefaults throw before this check, and the exception
                    // reaches the caller.
                    logger.Warn($"{this.TimemasterWebInstallation.ConfigJson.Name} contains default values, but {this.TimemasterWebInstallation.DeprecatedConfigJs.Name} is not existing, cannot restore deleted {this.TimemasterWebInstallation.ConfigJson.Name} after possible deinstallation of v1.9");
                    return;
                }
            }
            else
            {
                // there is nothing to do
                return;
            }

            // read backend uri from deprecated.config.js
            Uri backendUri = await this.ReadBackendUriFromConfigJsAsync(this.TimemasterWebInstallation.DeprecatedConfigJs);
            // Uses the same quote-based extraction as the migration, but on the renamed file. An
            // invalid file throws here before config.json is touched.
            logger.Info($"read backend uri from deprecated.config.js: {backendUri}");

            // copy backend uri from config.js to config.json configuration
            this.UrlConfiguration.BackendUri = backendUri;

            // write config.json
            await this.WriteConfigJsonAsync();
            // Also overwrites the in-memory BackendUri, so later writes of this instance keep the
            // restored value.
            logger.Info("write config.json with read backend uri from deprecated.config.js");
        }

        /// <summary>
        /// Ensure config.json to be existing, we have to do this in cases of update from TM v1.9 as the installer during update deleted the config.json in the update scenario.
        /// </summary>
        public async Task EnsureExistingConfigJson()
        {
            // Only the existence of the file is checked; a present file with unreadable content is
            // left as it is.
            if (this.TimemasterWebInstallation.ConfigJson.Exists)
            {
                return;
            }

            logger.Warn("config.json is not existing, create file with default values");
            // Replaces any BackendUri already held in memory, which is why this only runs when
            // there is no file to have read it from.
            this.UrlConfiguration.BackendUri = UrlConfiguration.DefaultBackendUri;
            await this.WriteConfigJsonAsync();
        }

        private async Task<Uri> ReadBackendUriFromConfigJsonAsync()
        {
            FileInfo configJson = this.TimemasterWebInstallation.ConfigJson;
            if (!configJson.Exists)
            {
                throw new InvalidOperationException($"{configJson.FullName} is not existing");
            }

            // read config.json content
            string configJsonContent = await FileUtils.ReadAllTextAsync(this.TimemasterWebInstallation.ConfigJson.FullName);

            // deserialize content to object
            ConfigJsonContent deserializedContent = JsonConvert.DeserializeObject<ConfigJsonContent>(configJsonContent);
            // A missing webapiHost property deserializes to null, which the parser rejects. The
            // whole file content goes into the exception message to show what was found.
            if (!ParseHttpUriWithTrailingSlash(deserializedContent.WebapiHost, out Uri backendUri))
            {
                throw new InvalidOperationException("backend uri cannot be read from " + configJson.Name + " (file content: " + configJsonContent + ")");
            }

            return backendUri;
        }

        private async Task ReadConfigJsonAsync()
        {
            FileInfo configJson = this.TimemasterWebInstallation.ConfigJson;
            if (!configJson.Exists)
            {
                // A missing config.json is only a warning, and BackendUri keeps its previous
                // value, which is null on a fresh instance.
                LogMissingFile(configJson);
                return;
            }

            // A parse failure throws out to the matching catch in ReadConfigurationAsync.
            Uri backendUri = await this.ReadBackendUriFromConfigJsonAsync();
            this.UrlConfiguration.BackendUri = backendUri;
        }

        /// <summary>
        /// Returns false for a missing file, so callers must check Exists on their own to treat
        /// "missing" like "default".
        /// </summary>
        private async Task<bool> IsConfigJsonContainingDefaults()
        {
            if (!this.TimemasterWebInstallation.ConfigJson.Exists)
            {
                return false;
            }

            Uri backendUri = await this.ReadBackendUriFromConfigJsonAsync();
            // Uri's equality operator compares by value, not by reference.
            return (backendUri == UrlConfiguration.DefaultBackendUri);
        }

        private async Task<Uri> ReadBackendUriFromConfigJsAsync(FileInfo customConfigJs = null)
        {
            // config.js or given custom config.js
            FileInfo configJs = customConfigJs ?? this.TimemasterWebInstallation.ConfigJs;
            if (!configJs.Exists)
            {
                throw new InvalidOperationException($"{configJs.FullName} is not existing");
            }

            // read config.js content
            string configJsContent = await FileUtils.ReadAllTextAsync(configJs.FullName);

            // read host address within "'":
            int startIndex = configJsContent.IndexOf('\''); // start index is after the first '
            // -1 is kept as it is when there is no quote, so the check below can detect it.
            if (startIndex != -1)
            {
                ++startIndex;
            }

            // With only one quote at index i, startIndex is i+1 and endIndex is i, so the check
            // below rejects the file.
            int endIndex = configJsContent.LastIndexOf('\''); // end index is before the last '

            // determine return conditions
            if (startIndex == -1 || startIndex > endIndex)
            {
                throw new InvalidOperationException(configJs.Name + " is invalid (file content: " + configJsContent + ")");
            }

            // read uri
            string backendUriAsString = configJsContent.Substring(startIndex, endIndex - startIndex);
            // Even when quotes are found, their content must form an absolute URI, or the file is
            // rejected with its content in the message.
            if (!ParseHttpUriWithTrailingSlash(backendUriAsString, out Uri backendUri))
            {
                throw new InvalidOperationException("backend uri cannot be read from " + configJs.Name + " (file content: " + configJsContent + ")");
            }

            return backendUri;
        }

        private async Task ReadUserConfigAsync()
        {
            // check expected configration file existing
            FileInfo userConfig = this.TimemasterWebInstallation.UserConfig;
            // A missing file only logs, and all user settings keep their current values.
            if (!userConfig.Exists)
            {
                LogMissingFile(userConfig);
                return;
            }

            // read user.config
            string userConfigContent = await FileUtils.ReadAllTextAsync(userConfig.FullName);
            XDocument userConfigXmlDoc;
            // Invalid XML is logged and the method returns normally. An invalid URI value, by
            // contrast, throws.
            try
            {
                userConfigXmlDoc = XDocument.Parse(userConfigContent);
            }
            catch (Exception ex)
            {
                logger.Error("user.config is not valid xml", ex);
                return;
            }

            // appSettings must be the document root. Otherwise the sequence below is empty and
            // nothing is read.
            XElement rootElement = userConfigXmlDoc.Element(ConfigurationFileConstants.UserConfig_AppSettings);
            // Descendants also finds add elements nested deeper than direct children.
            IEnumerable<XElement> valueElements = rootElement?.Descendants() ?? Enumerable.Empty<XElement>();

            foreach (XElement configElement in valueElements)
            {
                // Elements without a key attribute are skipped. A missing value attribute gives
                // null, which Username, Password and ApiKey take over as null.
                string keyAttributeValue = configElement.Attribute(ConfigurationFileConstants.UserConfig_Key)?.Value;
                string valueAttributeValue = configElement.Attribute(ConfigurationFileConstants.UserConfig_Value)?.Value;
                if (keyAttributeValue != null)
                {
                    // Keys not listed in the cases are ignored. If a key appears more than once,
                    // the later element overwrites the earlier one.
                    switch (keyAttributeValue)
                    {
                        case ConfigurationFileConstants.UserConfig_WebServerAdress:
                            if (!ParseHttpUriWithTrailingSlash(valueAttributeValue, out Uri frontendUri))
                            {
                                // Throwing ends the loop, so only elements before this one have
                                // been applied. A null value also ends up here.
                                throw new InvalidOperationException("frontend uri cannot be read from " + userConfig.Name + " (read uri: " + valueAttributeValue + ")");
                            }

                            this.UrlConfiguration.FrontendUri = frontendUri;
                            break;
                        case ConfigurationFileConstants.UserConfig_EnablePlus6Sync:
                            // bool.TryParse ignores case, so "true" and "False" both parse; null
                            // or any other text fails.
                            if (!bool.TryParse(valueAttributeValue, out bool isEnablePlus6Sync))
                            {
                                logger.Error("EnablePlus6Sync cannot be read from " + userConfig.Name + " (value: " + valueAttributeValue + ")");
                                // This continue applies to the foreach, so the bad value is
                                // skipped and the flag keeps its previous value.
                                continue;
                            }

                            this.Plus6SyncConfiguration.IsPlus6SyncEnabled = isEnablePlus6Sync;
                            break;
                        case ConfigurationFileConstants.UserConfig_Plus6SyncUser:
                            this.Plus6SyncConfiguration.Username = valueAttributeValue;
                            break;
                        case ConfigurationFileConstants.UserConfig_Plus6SyncPassword:
                            this.Plus6SyncConfiguration.Password = valueAttributeValue;
                            break;
                        case ConfigurationFileConstants.UserConfig_Plus7SyncApiKey:
                            this.Plus7SyncConfiguration.ApiKey = valueAttributeValue;
                            break;
                    }
                }
            }
        }

        private async Task ReadConnectionStringsConfigAsync()
        {
            // check expected configration file existing
            FileInfo connectionStringsConfig = this.TimemasterWebInstallation.ConnectionStringsConfig;
            // A missing file only warns, and the connection string keeps its current value.
            if (!connectionStringsConfig.Exists)
            {
                LogMissingFile(this.TimemasterWebInstallation.ConnectionStringsConfig);
                return;
            }

            // read connectionstrings.config
            string connectionStringsConfigContent = await FileUtils.ReadAllTextAsync(connectionStringsConfig.FullName);
            XDocument connectionStringsConfigXmlDoc;
            try
            {
                connectionStringsConfigXmlDoc = XDocument.Parse(connectionStringsConfigContent);
            }
            catch (Exception ex)
            {
                // Logged without rethrowing, the same way as for user.config.
                logger.Error("connectionstrings.config is not valid xml", ex);
                return;
            }

            // connectionStrings must be the document root, or nothing is read.
            XElement rootElement = connectionStringsConfigXmlDoc.Element(ConfigurationFileConstants.ConnectionStringsConfig_Root);
            IEnumerable<XElement> valueElements = rootElement?.Descendants() ?? Enumerable.Empty<XElement>();

            // we ignore all connection strings beside DefaultConnection
            bool hasReadDefaultConnectionString = false;

            foreach (XElement connectionStringConfigElement in valueElements)
            {
                string connectionStringNameAttributeValue = connectionStringConfigElement.Attribute(ConfigurationFileConstants.ConnectionStringsConfig_AddName)?.Value;
                // Entries without a name attribute give null and are skipped too.
                if (connectionStringNameAttributeValue != ConfigurationFileConstants.ConnectionStringsConfig_RelevantConnection)
                {
                    // ignore all connections other than DefaultConnection
                    continue;
                }

                // A missing connectionString attribute is passed on as null.
                string connectionStringValueAttributeValue = connectionStringConfigElement.Attribute(ConfigurationFileConstants.ConnectionStringsConfig_ConnectionStringAttribute)?.Value;
                try
                {
                    // The builder throws on an unparsable string. That entry is logged and does
                    // not count as read. If several DefaultConnection entries are valid, the last
                    // one wins.
                    this.DatabaseConfiguration.ConnectionStringConfiguration.ConnectionString = connectionStringValueAttributeValue;
                }
                catch (Exception ex)
                {
                    logger.Error("read connection string is invalid", ex);
                    continue;
                }

                hasReadDefaultConnectionString = true;
            }

            // Only a warning; a value set before this read is kept.
            if(!hasReadDefaultConnectionString)
            {
                logger.Warn(connectionStringsConfig.Name + " does not contain a valid connection string");
            }
        }

        private void ReadLog4NetConfig()
        {
            // log4Net configuration file of TimeMasterWeb (describes where and how TimeMasterWeb logs are written)
            FileInfo configurationFile = this.TimemasterWebInstallation.Log4NetConfig;
            if (!configurationFile.Exists)
            {
                LogMissingFile(configurationFile);
                return;
            }

            // Log4NetConfigUtils keeps appenders whose type contains RollingFileAppender and turns
            // each file value into its directory. Example: ${ProgramData}\Logs\app.log becomes
            // %ProgramData%\Logs\app.log, which is expanded and reduced to its directory.
            // Malformed XML throws out to ReadConfigurationAsync.
            this.LogConfiguration.BackendApplicationLogDirectories = Log4NetConfigUtils.GetLogFileDirectoriesOfFileApenders(configurationFile);
        }

        private void ReadLog4NetRequestConfig()
        {
            // log4Net configuration file of TimeMasterWebAPI (describes where and how TimeMasterWebAPI logs are written)
            FileInfo configurationFile = this.TimemasterWebInstallation.Log4NetRequestConfig;
            if (!configurationFile.Exists)
            {
                LogMissingFile(configurationFile);
                return;
            }

            // Same extraction as for the application log file, applied to the request log
            // configuration.
            this.LogConfiguration.BackendRequestLogDirectories = Log4NetConfigUtils.GetLogFileDirectoriesOfFileApenders(configurationFile);
        }

        public async Task WriteConfigJsonAsync()
        {
            // BackendUri must be set before this call. Its ToString form is what ends up in
            // webapiHost.
            ConfigJsonContent content = new ConfigJsonContent()
            {
                WebapiHost = this.UrlConfiguration.BackendUri.ToString()
            };

            // Produces an indented object with the single webapiHost property. Any other
            // properties in the existing file are not kept.
            string configJsonContent = JsonConvert.SerializeObject(content, Formatting.Indented);
            // FileMode.Create creates the file or truncates an existing one.
            using (FileStream fileStream = new FileStream(this.TimemasterWebInstallation.ConfigJson.FullName, FileMode.Create))
            {
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    await writer.WriteAsync(configJsonContent);
                }
            }
        }

        public async Task WriteUserConfigAsync()
        {
            // Unlike the read path, a missing or invalid user.config is not caught here, so the
            // exception reaches the caller.
            string fileName = this.TimemasterWebInstallation.UserConfig.FullName;

            // read correct file
            string fileContent = await FileUtils.ReadAllTextAsync(fileName);

            // serialize configuration to XDocument
            XDocument userConfig = XDocument.Parse(fileContent);
            // Entries outside the five managed keys are left as they are.
            XElement appSettings = userConfig.Element(ConfigurationFileConstants.UserConfig_AppSettings);
            IEnumerable<XElement> addElements = appSettings?.Descendants() ?? Enumerable.Empty<XElement>();
            // Walks the managed keys, not the file, so only these five can be added or changed.
            foreach (string userConfigKey in ConfigurationFileConstants.GetUserConfigKeys())
            {
                string value;
                switch (userConfigKey)
                {
                    case ConfigurationFileConstants.UserConfig_WebServerAdress:
                        // An empty string instead of null keeps the WebServerAdress element in
                        // place even without a frontend URI.
                        value = this.UrlConfiguration.FrontendUri?.AbsoluteUri ?? string.Empty;
                        break;
                    case ConfigurationFileConstants.UserConfig_EnablePlus6Sync:
                        // Interpolation writes True or False, which ReadUserConfigAsync parses
                        // back.
                        value = $"{this.Plus6SyncConfiguration.IsPlus6SyncEnabled}";
                        break;
                    case ConfigurationFileConstants.UserConfig_Plus6SyncUser:
                        value = this.Plus6SyncConfiguration.Username;
                        break;
                    case ConfigurationFileConstants.UserConfig_Plus6SyncPassword:
                        value = this.Plus6SyncConfiguration.Password;
                        break;
                    case ConfigurationFileConstants.UserConfig_Plus7SyncApiKey:
                        value = this.Plus7SyncConfiguration.ApiKey;
                        break;
                    // Only reached if GetUserConfigKeys returns a key that has no case above.
                    default:
                        logger.Warn($"no defined behaviour for User.config key \"{userConfigKey}\"");
                        continue;
                }

                // Only the first element with this key is updated; later duplicates keep their old
                // values.
                XElement existingConfigElementForKey = addElements.FirstOrDefault(x => x.Attribute(ConfigurationFileConstants.UserConfig_Key)?.Value == userConfigKey);
                if (existingConfigElementForKey == null)
                {
                    // A null value for a key the file lacks adds nothing, so unset settings do not
                    // create empty elements.
                    if (value == null)
                    {
                        continue;
                    }

                    existingConfigElementForKey = new XElement(ConfigurationFileConstants.UserConfig_Add);
                    existingConfigElementForKey.SetAttributeValue(ConfigurationFileConstants.UserConfig_Key, userConfigKey);
                    // New add elements are appended at the end of appSettings.
                    appSettings.Add(existingConfigElementForKey);
                }

                // On an existing element, a null value makes SetAttributeValue remove the value
                // attribute.
                existingConfigElementForKey.SetAttributeValue(ConfigurationFileConstants.UserConfig_Value, value);
            }

            // write data to file
            fileContent = userConfig.ToString();
            // The file is truncated and rewritten with the patched document.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    // XDocument.ToString leaves out the XML declaration, so a UTF-8 declaration is
                    // written first; any declaration from the original file is replaced.
                    await writer.WriteLineAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    await writer.WriteLineAsync(fileContent);
                }
            }

            // workaround to avoid Unauthorized error in Plus 7 Sync (some race condition somewhere)
            await Task.Delay(10);
        }

        public async Task WriteConnectionStringsConfigAsync()
        {
            // As with user.config, read and parse errors are thrown to the caller.
            string fileName = this.TimemasterWebInstallation.ConnectionStringsConfig.FullName;

            // read correct file
            string fileContent = await FileUtils.ReadAllTextAsync(fileName);

            // serialize configuration to XDocument
            XDocument connectionStringsConfig = XDocument.Parse(fileContent);
            // connectionStrings must be the document root, or no entry is found and the method
            // throws below.
            XElement connectionStrings = connectionStringsConfig.Element(ConfigurationFileConstants.ConnectionStringsConfig_Root);
            IEnumerable<XElement> addElements = connectionStrings?.Descendants() ?? Enumerable.Empty<XElement>();

            // we overwrite the DefaultConnection
            bool hasOverwrittenDefaultConnectionString = false;

            // Every entry named DefaultConnection receives the same string.
            foreach (XElement connectionConfiguration in addElements)
            {
                string connectionStringNameAttributeValue = connectionConfiguration.Attribute(ConfigurationFileConstants.ConnectionStringsConfig_AddName)?.Value;
                if (connectionStringNameAttributeValue != ConfigurationFileConstants.ConnectionStringsConfig_RelevantConnection)
                {
                    // ignore all connections other than DefaultConnection
                    continue;
                }

                // The builder returns a string rebuilt from its parsed keywords, so its formatting
                // can differ from what was read.
                connectionConfiguration.SetAttributeValue(ConfigurationFileConstants.ConnectionStringsConfig_ConnectionStringAttribute, this.DatabaseConfiguration.ConnectionStringConfiguration.ConnectionString);
                hasOverwrittenDefaultConnectionString = true;
            }

            // Throws before anything is written, so the file stays untouched when it has no
            // DefaultConnection entry.
            if (!hasOverwrittenDefaultConnectionString)
            {
                throw new InvalidOperationException("the connection string could not be inserted in ");
            }

            // write data to file
            fileContent = connectionStringsConfig.ToString();
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    // XDocument.ToString leaves out the XML declaration, so one is written first.
                    await writer.WriteLineAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    await writer.WriteLineAsync(fileContent);
                }
            }
        }

        public async Task ConfigureComponentPathsAsync(string authority, string frontendProtocol, int frontendPort, string backendProtocol, int backendPort)
        {
            // The port numbers are ints and are not part of this check.
            CheckUtils.EnsureNotNull(authority, frontendProtocol, backendProtocol);

            // frontend uri
            Uri frontendUri = new Uri($"{frontendProtocol}://{authority}:{frontendPort}/Timemaster/");

            // backend uri
            Uri backendUri = new Uri($"{backendProtocol}://{authority}:{backendPort}/TimemasterBackend/");

            // Update data structures
            this.UrlConfiguration.FrontendUri = frontendUri;

            // Write data to configuration file for frontend
            await this.WriteUserConfigAsync();

            // Update data structures
            this.UrlConfiguration.BackendUri = backendUri;

            // Write data to configuration file for web backend
            await this.WriteConfigJsonAsync();
        }

        /// <summary>
        /// Used by every read step so a missing file is a warning, not an error.
        /// </summary>
        private static void LogMissingFile(FileInfo file) 
            => logger.Warn($"cannot read {file.Name}, the file is not existing");

        private static bool ParseHttpUriWithTrailingSlash(string uriAsString, out Uri uri)
        {
            if (uriAsString == null)
            {
                uri = null;
                return false;
            }

            string uriWithTrailingSlash = uriAsString;
            if (!uriWithTrailingSlash.EndsWith("/"))
            {
                uriWithTrailingSlash += "/";
            }

            return Uri.TryCreate(uriWithTrailingSlash, UriKind.Absolute, out uri);
        }
    }
}
