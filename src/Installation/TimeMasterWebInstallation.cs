using System.IO;

namespace IXSALIA.TMWeb.Shared.Installation
{
    /// <summary>
    /// The configuration files of one TimeMasterWeb installation, all in its installation folder.
    /// Each property gives a new FileInfo, so Exists is read anew after a file was written or moved.
    /// </summary>
    public class TimeMasterWebInstallation
    {
        private readonly DirectoryInfo installationDirectory;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="installationDirectory">The installation folder of TimeMasterWeb.</param>
        public TimeMasterWebInstallation(DirectoryInfo installationDirectory)
        {
            this.installationDirectory = installationDirectory;
        }

        /// <summary>
        /// The frontend configuration before config.json, deprecated.
        /// </summary>
        public FileInfo ConfigJs => this.GetFile("config.js");

        /// <summary>
        /// The frontend configuration with the backend address.
        /// </summary>
        public FileInfo ConfigJson => this.GetFile("config.json");

        /// <summary>
        /// The renamed config.js after its migration to config.json.
        /// </summary>
        public FileInfo DeprecatedConfigJs => this.GetFile("deprecated.config.js");

        public FileInfo UserConfig => this.GetFile("user.config");

        public FileInfo ConnectionStringsConfig => this.GetFile("connectionstrings.config");

        public FileInfo Log4NetConfig => this.GetFile("Log4Net.config");

        public FileInfo Log4NetRequestConfig => this.GetFile("Log4Net.Request.config");

        private FileInfo GetFile(string fileName)
        {
            return new FileInfo(Path.Combine(this.installationDirectory.FullName, fileName));
        }
    }
}
