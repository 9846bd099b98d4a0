// Stand-in for ILogger of the maker's utility library IXSALIA.Library.Utils, which can't be had
// here: only the members that the configuration library calls.
using System;

namespace IXSALIA.Library.Utils.Logging
{
    /// <summary>
    /// Writes log lines of one class.
    /// </summary>
    public interface ILogger
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }
}
