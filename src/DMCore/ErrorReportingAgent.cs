/*
 * Reports a numeric error code through the shared Logger at Error severity, in a message naming
 * the module given at construction.
 */
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.Modern.Plugins.BelreNia.DMCore
{
    public class ErrorReportingAgent
    {
        private readonly string moduleName;

        public ErrorReportingAgent(string moduleName)
        {
            this.moduleName = moduleName;
        }

        public void LogError(int errorCode)
        {
            Logger.Log(Logger.LogSeverity.Error, "{0} reported error code {1}", moduleName, errorCode);
        }
    }
}
