/*
 * Tests how FullConfiguration reads, migrates, restores and writes the files of one installation
 * folder, together with connection string parsing and finding log folders in a log4net file. Each
 * test instance creates a random folder under the temp path, builds its FullConfiguration on that
 * folder in the constructor and deletes the folder with all its content in Dispose. Because xUnit
 * makes a new instance for each test, every test starts with an empty folder. Tests that write
 * read the result back through a fresh FullConfiguration, so they check the files and not the
 * objects already in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Utils;
using IXSALIA.TMWeb.Shared.Installation;
using Xunit;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Tests
{
    /// <summary>
    /// Runs FullConfiguration on an installation folder that each test fills anew.
    /// </summary>
    public class FullConfigurationTests : IDisposable
    {
        /// <summary>
        /// Holds the frontend address, the Plus 6 switch, user and password, and the Plus 7 API
        /// key, under the keys the reader looks for.
        /// </summary>
        private const string UserConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<appSettings>
  <add key=""WebServerAdress"" value=""http://frontend:8000/Timemaster"" />
  <add key=""EnablePlus6Sync"" value=""True"" />
  <add key=""Plus6SyncUser"" value=""sync"" />
  <add key=""Plus6SyncPassword"" value=""secret"" />
  <add key=""Plus7SyncApiKey"" value=""key7"" />
</appSettings>";

        /// <summary>
        /// Only DefaultConnection is taken, as the data source db shows, while the Other entry must
        /// survive each write.
        /// </summary>
        private const string ConnectionStringsConfig = @"<connectionStrings>
  <add name=""Other"" connectionString=""Data Source=other"" />
  <add name=""DefaultConnection"" connectionString=""Data Source=db;Initial Catalog=tm;User ID=sa;Password=pw"" />
</connectionStrings>";

        /// <summary>
        /// This is a field initializer, so the folder exists before the constructor hands it to
        /// FullConfiguration.
        /// </summary>
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        private readonly FullConfiguration configuration;

        public FullConfigurationTests()
        {
            this.configuration = new FullConfiguration(new TimeMasterWebInstallation(this.folder));
        }

        public void Dispose()
        {
            this.folder.Delete(true);
        }

        [Fact]
        public async Task ReadConfigurationAsync_ReadsEachFile()
        {
            // The addresses in the files have no trailing slash; the URIs that are read get one,
            // as the assertions below expect.
            this.Write("config.json", "{ \"webapiHost\": \"http://backend:8080/TimemasterBackend\" }");
            this.Write("user.config", UserConfig);
            this.Write("connectionstrings.config", ConnectionStringsConfig);
            // Each log file sits in a subfolder, and that folder is what the log configuration
            // reports.
            this.Write("Log4Net.config", Log4NetConfig("application/app.log"));
            this.Write("Log4Net.Request.config", Log4NetConfig("requests/request.log"));

            await this.configuration.ReadConfigurationAsync();

            Assert.Equal("http://backend:8080/TimemasterBackend/", this.configuration.UrlConfiguration.BackendUri.AbsoluteUri);
            Assert.Equal("http://frontend:8000/Timemaster/", this.configuration.UrlConfiguration.FrontendUri.AbsoluteUri);
            Assert.True(this.configuration.Plus6SyncConfiguration.IsPlus6SyncEnabled);
            Assert.Equal("sync", this.configuration.Plus6SyncConfiguration.Username);
            Assert.Equal("secret", this.configuration.Plus6SyncConfiguration.Password);
            Assert.Equal("key7", this.configuration.Plus7SyncConfiguration.ApiKey);
            Assert.Equal("db", this.configuration.DatabaseConfiguration.ConnectionStringConfiguration.DataSource);
            Assert.Equal(Path.Combine(this.folder.FullName, "application"), this.configuration.LogConfiguration.BackendApplicationLogDirectories.Single().FullName);
            Assert.Equal(Path.Combine(this.folder.FullName, "requests"), this.configuration.LogConfiguration.BackendRequestLogDirectories.Single().FullName);
        }

        [Fact]
        public async Task HandleConfigJsMigrationAsync_MovesAddressToConfigJsonOnce()
        {
            // The old file sets window.webapiHost to a single-quoted address, which is the form
            // the migration reads.
            const string ConfigJs = "window.webapiHost = 'http://backend:8080/TimemasterBackend';";
            this.Write("config.js", ConfigJs);

            // The second call finds no config.js left, so it must leave config.json exactly as the
            // first call wrote it.
            await this.configuration.HandleConfigJsMigrationAsync();
            string configJson = this.Read("config.json");
            await this.configuration.HandleConfigJsMigrationAsync();

            // The migrated address gains a trailing slash, and the JSON puts one space after the
            // colon.
            Assert.Contains("\"webapiHost\": \"http://backend:8080/TimemasterBackend/\"", configJson);
            Assert.Equal(configJson, this.Read("config.json"));
            // config.js is gone afterwards, and its unchanged content now sits in
            // deprecated.config.js.
            Assert.False(File.Exists(this.PathOf("config.js")));
            Assert.Equal(ConfigJs, this.Read("deprecated.config.js"));
        }

        /// <summary>
        /// The cases are a missing config.json, one holding the default localhost:52887 address,
        /// and one holding another address; only the last keeps its own address.
        /// </summary>
        [Theory]
        [InlineData(null, "http://restored:8080/")]
        [InlineData("{ \"webapiHost\": \"http://localhost:52887/\" }", "http://restored:8080/")]
        [InlineData("{ \"webapiHost\": \"http://kept:8080/\" }", "http://kept:8080/")]
        public async Task RestoreDeletedConfigJsonAfter1Dot9DeinstallationAsync_RebuildsMissingOrDefaultConfigJson(string configJson, string expectedBackendUri)
        {
            if (configJson != null)
            {
                this.Write("config.json", configJson);
            }

            // without deprecated.config.js there is nothing to restore from
            await this.configuration.RestoreDeletedConfigJsonAfter1Dot9DeinstallationAsync();
            // With no deprecated.config.js, a missing config.json stays missing and an existing
            // one stays in place.
            Assert.Equal(configJson != null, File.Exists(this.PathOf("config.json")));

            // The address written here has no slash, while the restored one ends with a slash, as
            // expectedBackendUri shows.
            this.Write("deprecated.config.js", "window.webapiHost = 'http://restored:8080';");
            await this.configuration.RestoreDeletedConfigJsonAfter1Dot9DeinstallationAsync();

            Assert.Equal(expectedBackendUri, await this.ReadBackendUriAsync());
        }

        [Fact]
        public async Task EnsureExistingConfigJson_CreatesOnlyMissingConfigJson()
        {
            // In an empty folder a config.json is created with the default backend address
            // localhost:52887.
            await this.configuration.EnsureExistingConfigJson();
            Assert.Equal("http://localhost:52887/", await this.ReadBackendUriAsync());

            // An existing file is neither parsed nor replaced, even when its content is not JSON.
            this.Write("config.json", "not read");
            await this.configuration.EnsureExistingConfigJson();
            Assert.Equal("not read", this.Read("config.json"));
        }

        [Fact]
        public async Task WriteAsync_ChangesOnlyItsOwnEntries()
        {
            // The Other key must outlive the write, and Plus6SyncUser shows an existing entry
            // being replaced.
            this.Write("user.config", "<appSettings><add key=\"Other\" value=\"kept\" /><add key=\"Plus6SyncUser\" value=\"old\" /></appSettings>");
            this.Write("connectionstrings.config", ConnectionStringsConfig);
            // The values are set in memory without reading the files first; the three writes below
            // then put them into the files.
            this.configuration.UrlConfiguration.BackendUri = new Uri("http://backend:8080/");
            this.configuration.UrlConfiguration.FrontendUri = new Uri("http://frontend:8000/");
            this.configuration.Plus6SyncConfiguration.IsPlus6SyncEnabled = true;
            this.configuration.Plus6SyncConfiguration.Username = "new";
            this.configuration.Plus7SyncConfiguration.ApiKey = "key7";
            this.configuration.DatabaseConfiguration.ConnectionStringConfiguration.ConnectionString = "Data Source=newdb";

            await this.configuration.WriteConfigJsonAsync();
            await this.configuration.WriteUserConfigAsync();
            await this.configuration.WriteConnectionStringsConfigAsync();

            FullConfiguration written = await this.ReadConfigurationAsync();
            Assert.Equal("http://backend:8080/", written.UrlConfiguration.BackendUri.AbsoluteUri);
            Assert.Equal("http://frontend:8000/", written.UrlConfiguration.FrontendUri.AbsoluteUri);
            Assert.True(written.Plus6SyncConfiguration.IsPlus6SyncEnabled);
            Assert.Equal("new", written.Plus6SyncConfiguration.Username);
            // No password was set in memory, and reading the written file gives null.
            Assert.Null(written.Plus6SyncConfiguration.Password);
            Assert.Equal("key7", written.Plus7SyncConfiguration.ApiKey);
            Assert.Equal("newdb", written.DatabaseConfiguration.ConnectionStringConfiguration.DataSource);
            // Entries the configuration does not own stay in both files exactly as they were
            // written.
            Assert.Contains("<add key=\"Other\" value=\"kept\" />", this.Read("user.config"));
            Assert.Contains("<add name=\"Other\" connectionString=\"Data Source=other\" />", this.Read("connectionstrings.config"));

            const string WithoutDefaultConnection = "<connectionStrings><add name=\"Other\" connectionString=\"Data Source=other\" /></connectionStrings>";
            this.Write("connectionstrings.config", WithoutDefaultConnection);
            // Without a DefaultConnection entry the write throws and leaves the file as it was.
            await Assert.ThrowsAsync<InvalidOperationException>(() => this.configuration.WriteConnectionStringsConfigAsync());
            Assert.Equal(WithoutDefaultConnection, this.Read("connectionstrings.config"));
        }

        [Fact]
        public async Task ConfigureComponentPathsAsync_WritesBothAddresses()
        {
            this.Write("user.config", "<appSettings />");

            // The arguments are the host, then the scheme and port of the frontend, then those of
            // the backend; the frontend gets the folder Timemaster and the backend
            // TimemasterBackend, as the read-back addresses show.
            await this.configuration.ConfigureComponentPathsAsync("tmhost", "https", 8443, "http", 8080);

            FullConfiguration written = await this.ReadConfigurationAsync();
            Assert.Equal("https://tmhost:8443/Timemaster/", written.UrlConfiguration.FrontendUri.AbsoluteUri);
            Assert.Equal("http://tmhost:8080/TimemasterBackend/", written.UrlConfiguration.BackendUri.AbsoluteUri);
        }

        [Fact]
        public async Task ReadConfigurationAsync_KeepsWhatCannotBeRead()
        {
            // The entry order matters: Plus6SyncUser comes after the unreadable boolean and before
            // the unreadable address, and Plus7SyncApiKey comes after the address.
            this.Write("user.config", @"<appSettings>
  <add key=""EnablePlus6Sync"" value=""yes"" />
  <add key=""Plus6SyncUser"" value=""sync"" />
  <add key=""WebServerAdress"" value=""no address"" />
  <add key=""Plus7SyncApiKey"" value=""key7"" />
</appSettings>");
            // There are two DefaultConnection entries, and the second has a part without a
            // key=value pair; the data source read is db from the first.
            this.Write("connectionstrings.config", @"<connectionStrings>
  <add name=""DefaultConnection"" connectionString=""Data Source=db"" />
  <add name=""DefaultConnection"" connectionString=""Data Source=other;malformed"" />
</connectionStrings>");

            await this.configuration.ReadConfigurationAsync();

            // a bad EnablePlus6Sync skips only itself, an unreadable address all entries after it
            Assert.False(this.configuration.Plus6SyncConfiguration.IsPlus6SyncEnabled);
            Assert.Equal("sync", this.configuration.Plus6SyncConfiguration.Username);
            Assert.Null(this.configuration.UrlConfiguration.FrontendUri);
            Assert.Null(this.configuration.Plus7SyncConfiguration.ApiKey);
            Assert.Equal("db", this.configuration.DatabaseConfiguration.ConnectionStringConfiguration.DataSource);

            // The address is not in quotes, so the migration throws and changes no file.
            this.Write("config.js", "window.webapiHost = http://backend:8080;");
            await Assert.ThrowsAsync<InvalidOperationException>(() => this.configuration.HandleConfigJsMigrationAsync());
            Assert.True(File.Exists(this.PathOf("config.js")));
            Assert.False(File.Exists(this.PathOf("config.json")));
        }

        [Fact]
        public void ConnectionStringConfiguration_GivesPartsAndKeyTypes()
        {
            // Seven keys, the last one with no known key type.
            ConnectionStringConfiguration connectionString = new ConnectionStringConfiguration
            {
                ConnectionString = "Data Source=db;Initial Catalog=tm;Integrated Security=True;User ID=sa;Password=pw;Connect Timeout=30;Application Name=tm"
            };

            Assert.Equal("db", connectionString.DataSource);
            Assert.Equal("tm", connectionString.InitialCatalog);
            // The text True becomes the boolean true.
            Assert.True(connectionString.IntegratedSecurity);
            Assert.Equal("sa", connectionString.UserId);
            Assert.Equal("pw", connectionString.Password);
            ConnectionStringKeyValuePair[] parts = connectionString.ToArray();
            // Known key types come in the order their keys appear in the string; Application Name
            // is left out because its type is not known.
            Assert.Equal(
                new[] { ConnectionStringKeyType.DataSource, ConnectionStringKeyType.InitialCatalog, ConnectionStringKeyType.IntegratedSecurity, ConnectionStringKeyType.UserId, ConnectionStringKeyType.Password, ConnectionStringKeyType.ConnectTimeout },
                parts.Where(part => part.IsKeyTypeKnown).Select(part => part.KeyType).ToArray());
            // The timeout value is compared with the number 30, not with the text.
            Assert.Equal(30, parts.Single(part => part.Key == ConnectionStringKeyUtils.ConnectTimeout).Value);
            ConnectionStringKeyValuePair unknownPart = parts.Single(part => !part.IsKeyTypeKnown);
            Assert.Equal("Application Name", unknownPart.Key);
            // Asking an unknown part for its type throws rather than giving a default.
            Assert.Throws<NotImplementedException>(() => unknownPart.KeyType);
            // ToString turns a key type back into its key text, including the space.
            Assert.Equal("Connect Timeout", ConnectionStringKeyUtils.ToString(ConnectionStringKeyType.ConnectTimeout));
        }

        [Fact]
        public void GetLogFileDirectoriesOfFileApenders_GivesRollingFileAppenderFolders()
        {
            // The file value below names this variable as ${TMWEB_TEST_LOGS}; setting it to the
            // test folder lets the expected folder be built from that folder.
            Environment.SetEnvironmentVariable("TMWEB_TEST_LOGS", this.folder.FullName);
            // Only the RollingFileAppender counts; the console appender's file and the file
            // element without a value give no folder, and the xmlns namespace does not stop the
            // lookup.
            this.Write("Log4Net.config", @"<log4net xmlns=""http://tempuri.org/log4net.xsd"">
  <appender name=""Console"" type=""log4net.Appender.ConsoleAppender""><file value=""console/console.log"" /></appender>
  <appender name=""File"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""${TMWEB_TEST_LOGS}/logs/app.log"" />
    <file />
  </appender>
</log4net>");

            DirectoryInfo logDirectory = Log4NetConfigUtils.GetLogFileDirectoriesOfFileApenders(new FileInfo(this.PathOf("Log4Net.config"))).Single();

            Assert.Equal(Path.Combine(this.folder.FullName, "logs"), logDirectory.FullName);
        }

        private string Log4NetConfig(string relativeLogFile)
        {
            // Writes one RollingFileAppender whose file path is absolute under the test folder.
            return $"<log4net><appender type=\"log4net.Appender.RollingFileAppender\"><file value=\"{Path.Combine(this.folder.FullName, relativeLogFile)}\" /></appender></log4net>";
        }

        private async Task<FullConfiguration> ReadConfigurationAsync()
        {
            // A fresh instance reads the files, so the assertions do not see values that
            // this.configuration holds in memory.
            FullConfiguration written = new FullConfiguration(new TimeMasterWebInstallation(this.folder));
            await written.ReadConfigurationAsync();
            return written;
        }

        private async Task<string> ReadBackendUriAsync()
        {
            return (await this.ReadConfigurationAsync()).UrlConfiguration.BackendUri.AbsoluteUri;
        }

        private string PathOf(string fileName) => Path.Combine(this.folder.FullName, fileName);

        /// <summary>
        /// File.WriteAllText writes UTF-8 without a byte order mark.
        /// </summary>
        private void Write(string fileName, string content) => File.WriteAllText(this.PathOf(fileName), content);

        private string Read(string fileName) => File.ReadAllText(this.PathOf(fileName));
    }
}
