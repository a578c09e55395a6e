/*
 * Writes a module's debug messages to System.Diagnostics.Trace, each line starting with the module
 * name given at construction and the level's enum name.
 */
using System.Diagnostics;

namespace Evritra.Modern.Plugins.BelreNia.DMCore.DebugLogging
{
    public class DebugLoggingAgent
    {
        public enum Level
        {
            _1 = 1
        }

        private readonly string moduleName;

        public DebugLoggingAgent(string moduleName)
        {
            this.moduleName = moduleName;
        }

        public void LogDebug(Level level, string message)
        {
            Trace.WriteLine(moduleName + " " + level + ": " + message);
        }
    }
}
