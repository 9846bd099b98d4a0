using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Utils
{
    /// <summary>
    /// Collects log folder locations from log4net configuration files by reading the file paths of
    /// rolling file appenders.
    /// </summary>
    public static class Log4NetConfigUtils
    {
        /// <summary>
        /// Retrieves the log file directories of all log4Net file apppenders from the provided log4Net configuration file.
        /// </summary>
        /// <param name="configurationFile">The log4Net configuration file with log appender configurations referencing log files.</param>
        public static IEnumerable<DirectoryInfo> GetLogFileDirectoriesOfFileApenders(FileInfo configurationFile)
        {
            // parameter checks
            if (configurationFile == null) { throw new ArgumentNullException(nameof(configurationFile)); }
            if (!configurationFile.Exists) { throw new FileNotFoundException("log4net configuration file is not existing", configurationFile.FullName); }

            // One entry is added per file element with a value attribute, so two appenders writing
            // to the same folder give that folder twice.
            IList<DirectoryInfo> result = new List<DirectoryInfo>();

            // parse log4Net configuration file XML (hint: XmlReader with namespaces switched of required as Descendants method does not work during first call with namespace xmlns="http://tempuri.org/log4net.xsd")
            using (XmlTextReader reader = new XmlTextReader(configurationFile.FullName) { Namespaces = false })
            {
                // With namespaces turned off, element names are matched by their plain local
                // names, so "log4net", "appender" and "file" are found whether or not the file
                // declares a default namespace.
                XDocument doc = XDocument.Load(reader);

                // iterate all appender configs
                foreach (XElement appenderConfig in doc.Element(ConfigurationFileConstants.Log4NetConfig_Root)?.Descendants(ConfigurationFileConstants.Log4NetConfig_AppenderElementName) ?? Enumerable.Empty<XElement>())
                {
                    // only file appenders are relevant
                    string appenderTypeAttributeValue = appenderConfig.Attribute(ConfigurationFileConstants.Log4NetConfig_AppenderTypeElementName)?.Value;
                    // This is a substring match, so any appender type whose name contains
                    // RollingFileAppender counts, including fully qualified type names.
                    if (appenderTypeAttributeValue != null && appenderTypeAttributeValue.Contains(ConfigurationFileConstants.Log4NetConfig_RollingFileAppenderName))
                    {
                        // there should only be one element "file" containing the "file" value, but we check all occurences for safety reasons
                        foreach (XElement fileElement in appenderConfig.Descendants(ConfigurationFileConstants.Log4NetConfig_RollingFileAppenderFileElementName) ?? Enumerable.Empty<XElement>())
                        {
                            // File elements without a value attribute are skipped rather than
                            // treated as an error.
                            string fileValueAttributeValue = fileElement.Attribute(ConfigurationFileConstants.Log4NetConfig_RollingFileAppenderFileValue)?.Value;
                            if (fileValueAttributeValue != null)
                            {
                                DirectoryInfo logFileDirectory = GetLogDirectoryFromLog4NetFileAppenderConfigurationString(fileValueAttributeValue);
                                result.Add(logFileDirectory);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a log4net file path such as "${ProgramData}\Logs\app.log" into
        /// "%ProgramData%\Logs\app.log", expands it, and returns the containing folder.
        /// </summary>
        private static DirectoryInfo GetLogDirectoryFromLog4NetFileAppenderConfigurationString(string log4NetFileAppenderConfigurationString)
        {
            // parameter checks
            if (log4NetFileAppenderConfigurationString == null) { throw new ArgumentNullException(nameof(log4NetFileAppenderConfigurationString)); }

            // Every $, { and } in the string is replaced, not only those in a ${NAME} token, so a
            // literal brace in a path also becomes %. Names that are not set stay unexpanded in
            // the path.
            FileInfo logFile = new FileInfo(
                // system resolves environment variables
                Environment.ExpandEnvironmentVariables(
                    log4NetFileAppenderConfigurationString
                        // replace $ with nothing
                        .Replace("$", string.Empty)
                        // replace { with %
                        .Replace("{", "%")
                        // replace } with %
                        .Replace("}", "%")));

            // This may be null when the resolved path has no parent, such as a drive root.
            return logFile.Directory;
        }
    }
}
