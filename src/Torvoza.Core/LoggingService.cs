/*
 * Writes debug messages to the Trace listeners under the category Debug.
 */
using System.Diagnostics;

namespace Torvoza.Core
{
    public static class LoggingService
    {
        public static void Debug(string message)
        {
            Trace.WriteLine(message, "Debug");
        }
    }
}
