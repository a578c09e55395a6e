using System.Globalization;
using Evritra.Modern.Plugins.BelreNia.DMCore.DebugLogging;

namespace BelreNia.DMCore.Utilities
{
    public static class SystemUtilities
    {
        public static void LogMethodEntry(DebugLoggingAgent agent, string functionName)
        {
            agent.LogDebug(DebugLoggingAgent.Level._1, "Entered " + functionName);
        }

        public static void LogMethodExit(DebugLoggingAgent agent, string functionName)
        {
            agent.LogDebug(DebugLoggingAgent.Level._1, "Exited " + functionName);
        }

        /// <summary>
        /// The current UI culture's name, such as fr-FR; "" for the invariant culture.
        /// </summary>
        public static string GetCurrentLangName()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// The two-letter region of the current culture, such as FR; "" where the culture names no
        /// region. The culture is read at each call, so a change is seen.
        /// </summary>
        public static string GetCurrentRegion()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (culture.IsNeutralCulture || string.IsNullOrEmpty(culture.Name))
            {
                return string.Empty;
            }
            return new RegionInfo(culture.Name).TwoLetterISORegionName;
        }
    }
}
