// Stand-in for LoggingFactory of the maker's utility library IXSALIA.Library.Utils, which can't be
// had here: its loggers write each line to standard error.
using System;

namespace IXSALIA.Library.Utils.Logging
{
    /// <summary>
    /// Creates the logger of a class.
    /// </summary>
    public static class LoggingFactory
    {
        public static ILogger CreateLogger<T>()
        {
            return new StandardErrorLogger(typeof(T).Name);
        }

        /// <summary>
        /// Writes each line with its level and the class's name to standard error.
        /// </summary>
        private class StandardErrorLogger : ILogger
        {
            private readonly string className;

            public StandardErrorLogger(string className)
            {
                this.className = className;
            }

            public void Info(string message) => this.Write("INFO", message);

            public void Warn(string message) => this.Write("WARN", message);

            public void Error(string message) => this.Write("ERROR", message);

            public void Error(string message, Exception exception) => this.Write("ERROR", message + ": " + exception);

            private void Write(string level, string message) => Console.Error.WriteLine($"{level} {this.className}: {message}");
        }
    }
}
