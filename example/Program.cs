/*
 * Reads the configuration files of one installation folder, prints the addresses, sync settings,
 * connection string parts and log folders found there, then asks the frontend and backend at the
 * read addresses whether they answer. Main builds a FullConfiguration over a
 * TimeMasterWebInstallation and awaits ReadConfigurationAsync before it touches any of the
 * configuration's parts. It then hands each non-null address to its static availability checker.
 * The exit code is 2 for a wrong argument count and 0 otherwise, whatever the checks report.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Backend;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Availability.Frontend;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration;
using IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database;
using IXSALIA.TMWeb.Shared.Installation;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Example
{
    /// <summary>
    /// Prints the configuration of the installation folder given as the first argument, then checks
    /// its frontend and backend addresses.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Zero arguments or more than one both print the usage line and give exit code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: TimeMasterWebConfiguration.Example <installation folder>");
                return 2;
            }

            FullConfiguration configuration = new FullConfiguration(new TimeMasterWebInstallation(new DirectoryInfo(args[0])));
            // Everything printed below comes from what this call reads, so the parts are used only
            // after it has finished.
            await configuration.ReadConfigurationAsync();

            UrlConfiguration urls = configuration.UrlConfiguration;
            Console.WriteLine($"Frontend address: {urls.FrontendUri}");
            Console.WriteLine($"Backend address: {urls.BackendUri}");
            Plus6SyncConfiguration plus6 = configuration.Plus6SyncConfiguration;
            Console.WriteLine($"Plus 6 sync: enabled {plus6.IsPlus6SyncEnabled}, user {plus6.Username}, password {plus6.Password}");
            Console.WriteLine($"Plus 7 sync: API key {configuration.Plus7SyncConfiguration.ApiKey}");
            Console.WriteLine("Connection string:");
            foreach (ConnectionStringKeyValuePair part in configuration.DatabaseConfiguration.ConnectionStringConfiguration)
            {
                // KeyType throws for a key it has no type for, so IsKeyTypeKnown is asked first.
                string keyType = part.IsKeyTypeKnown ? part.KeyType.ToString() : "not known";
                Console.WriteLine($"  {part.Key} = {part.Value} ({keyType})");
            }

            LogConfiguration logs = configuration.LogConfiguration;
            // The folder lists can be null; an empty array then leaves the text after the colon
            // empty.
            Console.WriteLine("Application log folders: " + string.Join(", ", logs.BackendApplicationLogDirectories ?? new DirectoryInfo[0]));
            Console.WriteLine("Request log folders: " + string.Join(", ", logs.BackendRequestLogDirectories ?? new DirectoryInfo[0]));

            // An address that was missing or could not be read stays null, and the checker is not
            // called with it.
            if (urls.FrontendUri == null)
            {
                Console.WriteLine("Frontend: no address to check");
            }
            else
            {
                Console.WriteLine("Frontend: " + await FrontendAvailabilityChecker.GetFrontendAvailability(urls.FrontendUri));
            }

            if (urls.BackendUri == null)
            {
                Console.WriteLine("Backend: no address to check");
            }
            else
            {
                Console.WriteLine("Backend: " + await BackendAvailabilityChecker.GetBackendAvailability(urls.BackendUri));
            }

            return 0;
        }
    }
}
