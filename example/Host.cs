// The host program's part: it sets the backend URL, then runs the UserInfo module once.
using System;
using System.Threading.Tasks;
using BelreNia.DMCore;
using Evritra.Modern.Plugins.BelreNia.DMCore;
using Evritra.Modern.Plugins.BelreNia.Modules.UserInfoModule;
using Microsoft.Win32;

namespace BelreNia.Example
{
    public static class Host
    {
        public static async Task Main(string[] args)
        {
            Registry.SetValue(DMCoreConstants.PluginDataRegistryLocation, DMCoreConstants.RealTimeEventUrlKey, args[0]);
            DeviceMetricsData data = await new UserInfoProcessor("ReportUserInfoMetrics").RunModule();
            Console.WriteLine("ReturnCode: " + data.ReturnCode + ", events: " + data.Events.Count);
        }
    }
}
