// Stand-in for CheckUtils of the maker's utility library IXSALIA.Library.Utils, which can't be had
// here: only the member that the configuration library calls.
using System;
using System.Linq;

namespace IXSALIA.Library.Utils.Common
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class CheckUtils
    {
        /// <summary>
        /// Throws ArgumentNullException when any of the given arguments is null.
        /// </summary>
        public static void EnsureNotNull(params object[] arguments)
        {
            if (arguments == null || arguments.Any(argument => argument == null))
            {
                throw new ArgumentNullException(nameof(arguments));
            }
        }
    }
}
