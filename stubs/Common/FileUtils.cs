// Stand-in for FileUtils of the maker's utility library IXSALIA.Library.Utils, which can't be had
// here: only the member that the configuration library calls.
using System.IO;
using System.Threading.Tasks;

namespace IXSALIA.Library.Utils.Common
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Reads the whole text of a file; a byte order mark tells its encoding, else UTF-8.
        /// </summary>
        public static async Task<string> ReadAllTextAsync(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
