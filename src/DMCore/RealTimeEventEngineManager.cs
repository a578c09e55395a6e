using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Evritra.Modern.Plugins.BelreNia.DMCore;
using Evritra.Modern.Utilities.Services.Logging;
using Microsoft.Win32;

namespace BelreNia.DMCore.RealTimeEventModule
{
    /**
     * sends real-time events to the metrics backend whose URL is kept in the plug-in's settings
     * */
    public sealed class RealTimeEventEngineManager
    {
        private static readonly RealTimeEventEngineManager instance = new RealTimeEventEngineManager();

        private RealTimeEventEngineManager()
        {
        }

        public static RealTimeEventEngineManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Posts the event as JSON and waits for the answer. True only when the backend accepted it
        /// with a 2xx answer.
        /// </summary>
        public bool CallReportEventWaited(string eventName, Dictionary<string, string> data)
        {
            try
            {
                string url = Registry.GetValue(DMCoreConstants.PluginDataRegistryLocation,
                    DMCoreConstants.RealTimeEventUrlKey, null) as string;
                if (string.IsNullOrEmpty(url))
                {
                    Logger.Log(Logger.LogSeverity.Error, "No backend URL is set, " + eventName + " is not sent");
                    return false;
                }

                string body = new JavaScriptSerializer().Serialize(new { name = eventName, data = data });
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // WebClient throws for an answer outside 2xx.
                    client.UploadString(url, "POST", body);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Sending " + eventName + " failed, error: " + e.Message);
            }

            return false;
        }
    }
}
