/*
 * Reports the current user's language and region as a real-time event, but only when either
 * differs from the values last stored under HKCU in the registry. GetDeviceMetricsData is the
 * entry point: when the inherited schedule check says it is time, it calls ReportRealTimeData and
 * then records the transmit date whatever the outcome. ReportRealTimeData reads the current values
 * from SystemUtilities and compares them with the registry copies. If either differs or is
 * missing, it sends both in one event and writes them back only after the send succeeds. The
 * registry helpers log and swallow exceptions, and a failed read yields an empty string, which
 * counts as a change.
 */
using System;
using System.Collections.Generic;
using Evritra.Modern.Plugins.BelreNia.DMCore;
using BelreNia.DMCore;
using System.Threading.Tasks;
using System.Reflection;
using Evritra.Modern.Plugins.BelreNia.DMCore.DebugLogging;
using BelreNia.DMCore.Utilities;
using BelreNia.DMCore.RealTimeEventModule;
using Evritra.Modern.Utilities.Services.Logging;
using Microsoft.Win32;

namespace Evritra.Modern.Plugins.BelreNia.Modules.UserInfoModule
{
    /**
     * data class for UserInfo
     * */
    class UserInfoData
    {
        public UserInfoData()
        {
        }
    }
    /**
     * constant class definition for UserInfo
     * */
    class UserInfoConstants
    {
        /// <summary>
        /// Event name passed to the real-time engine, with the two keys below as its payload.
        /// </summary>
        public static readonly string UserInfoEventName = "realtime_user_info";
        public static readonly string UserLangName = "user.lang";
        public static readonly string UserRegionName = "user.geo";
        /// <summary>
        /// Absolute path with the hive prefix, the form that Registry.GetValue and
        /// Registry.SetValue need.
        /// </summary>
        public const string UserInfoRegistryLocation = @"HKEY_CURRENT_USER\Software\Evritra\ImController\PluginData\BelreNia\Tags\UserInfo";
        public const string UserInfoLangKey = "lang";
        public const string UserInfoRegionKey = "region";
        /// <summary>
        /// Relative to HKCU, and opened only to check that it exists before a read or write.
        /// </summary>
        public const string OldStorageRegistryLocation = @"Software\Evritra";

        internal sealed class ConfigFile
        {
            public static readonly string CustomItemName = "UserInfo";
            public static readonly string CustomParamSessionActivityBlob = "UserInfoActivityBlob";
        }

        /// <summary>
        /// Integer values passed to errorReportingAgent.LogError; this class reports only
        /// ExceptionThrownInGetDeviceMetricsData (3) and ReportUserInfoActivity (4).
        /// </summary>
        internal enum ErrorCodes : int
        {
            NotFoundInConfigFile = 1,
            ExceptionThrownInProcessSysInfo = 2,
            ExceptionThrownInGetDeviceMetricsData = 3,
            ReportUserInfoActivity = 4,
            ExceptionThrownInGetElapsedTime = 5,
            ExceptionThrownInGetStopTime = 6,
            ExceptionThrownInExtractDataFromMeasurementTable = 7,
            ExceptionThrownInIsRowCompleted = 8,
            ExceptionThrownWhileAddingMeasurements = 9,
            ExceptionThrownInAddMeasurements = 10,
            ExceptionThrownInGetLaunchTime = 11,
            InvalidAppEventValue = 12,
            BadDataLogged = 13,
            InvalidSystemEventValue = 14,
            ExceptionThrownInProcessSystemAction = 15,
            ExceptionThrownInIncrementElapsedTime = 16,
            NonIntegerValueForEvent = 17,
            EventNullOrEmpty = 18,
            ExceptionThrownInParseEvent = 19,
            ExceptionThrownInProcessSystemResume = 20,
            ExceptionThrownInProcessSystemSuspend = 21,
            ExceptionThrownInProcessSystemShutdown = 22,
            ExceptionThrownInCloseOpenAppTimes = 23,
            ExceptionThrownInUpdateElapsedTime = 24,
            ExceptionThrownInUpdateMeasurementTableDateTime = 25,
            ExceptionThrownInGetStartTime = 26,
            ExceptionThrownInFindRow = 27
        }

        public enum ReturnCodes : int
        {
            OkToTransmitMetrics = 0,
            NotTimeToTransmitMetrics = 1,
            NoMetricsToReport = 2,
            ExceptionThrown = 3
        }
    }

    public sealed class UserInfoProcessor : ModuleBase
    {
        /// <summary>
        /// Holds no state of its own and relies on the agents and scheduling inherited from
        /// ModuleBase.
        /// </summary>
        public UserInfoProcessor(string moduleName) : base(moduleName)
        {
        }

        /**
        * Main Method
        * */
        protected override async Task<DeviceMetricsData> GetDeviceMetricsData()
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            SystemUtilities.LogMethodEntry(debugLoggingAgent, functionName);

            var metricData = new DeviceMetricsData();
            // Events stays empty, because the report travels through the real-time engine and not
            // through the returned metrics.
            metricData.Events = new List<DeviceMetricsEvent>();
            // ReturnCode is never changed afterwards, so the caller receives 5 whether or not an
            // event was sent.
            metricData.ReturnCode = 5;

            try
            {
                debugLoggingAgent.LogDebug(DebugLoggingAgent.Level._1, "UserInfoEnter");

                if (!IsItTimeToRunSendModule())
                {
                    settingsAgent.GetLastTransmitDate("ReportUserInfoMetrics");
                }
                else
                {
                    if (!await ReportRealTimeData())
                    {
                        Logger.Log(Logger.LogSeverity.Information, "RealTimeData do not transmit in " + functionName);
                    }
                    // Runs even when ReportRealTimeData returned false, so the next attempt waits
                    // for the next scheduled window; since the registry was not updated, that
                    // attempt still sees the change.
                    SetLastTransmitDate();
                }
                debugLoggingAgent.LogDebug(DebugLoggingAgent.Level._1, "NeverCrashExit");
            }
            catch (Exception e)
            {
                // Exceptions stop here, and the caller still gets metricData.
                Logger.Log(Logger.LogSeverity.Error, "Exception Occurred in " + functionName + ", error: " + e.Message);
                errorReportingAgent.LogError((int)UserInfoConstants.ErrorCodes.ExceptionThrownInGetDeviceMetricsData);
            }
            SystemUtilities.LogMethodExit(debugLoggingAgent, functionName);
            return metricData;
        }

        /// <summary>
        /// "realtime_user_info"
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReportRealTimeData()
        {
            string functionName = "UserInfoModule.ReportUserInfoActivity()";
            Logger.Log(Logger.LogSeverity.Information, "Entered {0}", functionName);
            try
            {
                string LangName = SystemUtilities.GetCurrentLangName();
                string RegionName = SystemUtilities.GetCurrentRegion();
                // With no current value to compare, it returns false without touching the
                // registry.
                if (string.IsNullOrEmpty(LangName) || string.IsNullOrEmpty(RegionName))
                {
                    return false;
                }

                string RegistryLang = this.GetLangFromRegistry();
                string RegistryRegion = this.GetRegionFromRegistry();
                bool isUserInfoChanged = false;
                // Example: stored lang "en" and current "en", but stored region "" against current
                // "US", sets the flag from the second check, and both values are sent.
                if (string.IsNullOrEmpty(RegistryLang) || RegistryLang != LangName)
                {
                    isUserInfoChanged = true;
                }
                if (string.IsNullOrEmpty(RegistryRegion) || RegistryRegion != RegionName)
                {
                    isUserInfoChanged = true;
                }

                if (isUserInfoChanged)
                {
                    Dictionary<string, string> monitorData = new Dictionary<string, string>
                    {
                        { UserInfoConstants.UserLangName, LangName },
                        { UserInfoConstants.UserRegionName, RegionName },
                    };
                    // Both values are sent even when only one of them changed.
                    bool bRet = RealTimeEventEngineManager.GetInstance().CallReportEventWaited(
                        UserInfoConstants.UserInfoEventName, monitorData);
                    // Both values are stored only once the event is sent, so a change that could
                    // not be sent is found again by a later run.
                    if (bRet)
                    {
                        SetLangToRegistry(LangName);
                        SetRegionToRegistry(RegionName);
                    }
                    return bRet;
                }
                else
                {
                    // No change counts as success, so nothing is sent or written.
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Exception occurred in " + functionName + ", error: " + e.Message);
                errorReportingAgent.LogError((int)UserInfoConstants.ErrorCodes.ReportUserInfoActivity);
            }

            // Reached only after an exception, because every path inside the try returns.
            Logger.Log(Logger.LogSeverity.Information, "Exited {0}", functionName);
            return false;
        }

        private string GetLangFromRegistry()
        {
            try
            {
                // This only checks that HKCU\Software\Evritra exists. The value is read through
                // the absolute path in UserInfoRegistryLocation, not through this handle.
                using (var reg = Registry.CurrentUser.OpenSubKey(UserInfoConstants.OldStorageRegistryLocation))
                {
                    // If HKCU\Software\Evritra is missing, this returns empty and the value is
                    // treated as changed; the setters then skip their writes too, so every
                    // scheduled run sends again.
                    if (reg != null)
                    {
                        // GetValue returns null if the key at the absolute path is missing and ""
                        // if only the value is missing. A non-string value makes the cast throw,
                        // which the catch turns into an empty result.
                        return (string)Registry.GetValue(UserInfoConstants.UserInfoRegistryLocation,
                            UserInfoConstants.UserInfoLangKey, "");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the GetLangFromRegistry failed, exception=" + e.Message);
            }

            return string.Empty;
        }

        private string GetRegionFromRegistry()
        {
            try
            {
                // Same existence check and read as GetLangFromRegistry, using the region value
                // name.
                using (var reg = Registry.CurrentUser.OpenSubKey(UserInfoConstants.OldStorageRegistryLocation))
                {
                    if (reg != null)
                    {
                        return (string)Registry.GetValue(UserInfoConstants.UserInfoRegistryLocation,
                            UserInfoConstants.UserInfoRegionKey, "");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the GetRegionFromRegistry failed, exception=" + e.Message);
            }

            return string.Empty;
        }

        private void SetLangToRegistry(string str)
        {
            try
            {
                // Opened writable, yet the write goes through Registry.SetValue on the absolute
                // path, which creates the UserInfo key if it is absent.
                using (var reg = Registry.CurrentUser.OpenSubKey(UserInfoConstants.OldStorageRegistryLocation, true))
                {
                    if (reg != null)
                    {
                        // A write failure is only logged, so the next run reads the old value and
                        // reports the change again.
                        Registry.SetValue(UserInfoConstants.UserInfoRegistryLocation, UserInfoConstants.UserInfoLangKey, str);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the SetLangToRegistry failed, exception=" + e.Message);
            }
        }

        private void SetRegionToRegistry(string str)
        {
            try
            {
                // Mirrors SetLangToRegistry for the region value; the two writes are independent,
                // so one can succeed while the other fails.
                using (var reg = Registry.CurrentUser.OpenSubKey(UserInfoConstants.OldStorageRegistryLocation, true))
                {
                    if (reg != null)
                    {
                        Registry.SetValue(UserInfoConstants.UserInfoRegistryLocation, UserInfoConstants.UserInfoRegionKey, str);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "the SetRegionToRegistry failed, exception=" + e.Message);
            }
        }
    }
}
