using System;
using System.Globalization;
using Evritra.Modern.Utilities.Services.Logging;
using Microsoft.Win32;

namespace Evritra.Modern.Plugins.BelreNia.DMCore
{
    /**
     * keeps the modules' settings under the plug-in's data key, so that they outlast the process
     * */
    public class SettingsAgent
    {
        /// <summary>
        /// Returns null when no date is stored under this name, or the stored one can't be read.
        /// </summary>
        public DateTime? GetLastTransmitDate(string name)
        {
            try
            {
                string date = Registry.GetValue(DMCoreConstants.PluginDataRegistryLocation,
                    name + DMCoreConstants.LastTransmitDateKeySuffix, null) as string;
                if (!string.IsNullOrEmpty(date))
                {
                    return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the GetLastTransmitDate failed, exception=" + e.Message);
            }

            return null;
        }

        public void SetLastTransmitDate(string name, DateTime date)
        {
            try
            {
                Registry.SetValue(DMCoreConstants.PluginDataRegistryLocation,
                    name + DMCoreConstants.LastTransmitDateKeySuffix, date.ToString("o", CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the SetLastTransmitDate failed, exception=" + e.Message);
            }
        }
    }
}
