using System;
using System.Threading.Tasks;
using BelreNia.DMCore;
using Evritra.Modern.Plugins.BelreNia.DMCore.DebugLogging;

namespace Evritra.Modern.Plugins.BelreNia.DMCore
{
    /**
     * base class of the plug-in's modules: the host runs each module through RunModule
     * */
    public abstract class ModuleBase
    {
        private readonly string moduleName;
        protected readonly DebugLoggingAgent debugLoggingAgent;
        protected readonly SettingsAgent settingsAgent;
        protected readonly ErrorReportingAgent errorReportingAgent;

        protected ModuleBase(string moduleName)
        {
            this.moduleName = moduleName;
            debugLoggingAgent = new DebugLoggingAgent(moduleName);
            settingsAgent = new SettingsAgent();
            errorReportingAgent = new ErrorReportingAgent(moduleName);
        }

        public Task<DeviceMetricsData> RunModule()
        {
            return GetDeviceMetricsData();
        }

        protected abstract Task<DeviceMetricsData> GetDeviceMetricsData();

        /// <summary>
        /// True when this module has no transmit date stored, or the stored one is at least one
        /// interval old.
        /// </summary>
        protected bool IsItTimeToRunSendModule()
        {
            DateTime? lastTransmitDate = settingsAgent.GetLastTransmitDate(moduleName);
            return lastTransmitDate == null
                || DateTime.UtcNow - lastTransmitDate.Value >= DMCoreConstants.TransmitInterval;
        }

        protected void SetLastTransmitDate()
        {
            settingsAgent.SetLastTransmitDate(moduleName, DateTime.UtcNow);
        }
    }
}
