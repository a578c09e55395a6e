// Stand-in for the host program's shared logging library: it writes one line per message, with
// its severity, to standard error.
using System;

namespace Evritra.Modern.Utilities.Services.Logging
{
    public static class Logger
    {
        public enum LogSeverity
        {
            Information,
            Error
        }

        /// <summary>
        /// The message is formatted only when args are given, since messages may carry exception
        /// text with braces in it.
        /// </summary>
        public static void Log(LogSeverity severity, string message, params object[] args)
        {
            if (args != null && args.Length > 0)
            {
                message = string.Format(message, args);
            }
            Console.Error.WriteLine("[" + severity + "] " + message);
        }
    }
}
