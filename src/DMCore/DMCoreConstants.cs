using System;

namespace Evritra.Modern.Plugins.BelreNia.DMCore
{
    /**
     * constant class definition for the plug-in core
     * */
    public static class DMCoreConstants
    {
        /// <summary>
        /// The plug-in's data key. Each module keeps its own values under a subkey of it.
        /// </summary>
        public const string PluginDataRegistryLocation = @"HKEY_CURRENT_USER\Software\Evritra\ImController\PluginData\BelreNia";
        public const string RealTimeEventUrlKey = "RealTimeEventUrl";
        public const string LastTransmitDateKeySuffix = ".LastTransmitDate";
        public static readonly TimeSpan TransmitInterval = TimeSpan.FromDays(1);
    }
}
