/*
 * Tests UserInfoProcessor against a loopback HTTP collector and the real HKCU registry. xUnit
 * builds a new instance for each test, so every test gets a cleared plug-in key, a fresh backend
 * URL and an empty received list, and Dispose stops whichever collector runs last. Each test sets
 * the culture, runs the processor and checks the exact bodies received and the values stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BelreNia.DMCore;
using BelreNia.Stubs;
using Evritra.Modern.Plugins.BelreNia.DMCore;
using Evritra.Modern.Plugins.BelreNia.Modules.UserInfoModule;
using Microsoft.Win32;
using Xunit;

namespace BelreNia.Tests
{
    /// <summary>
    /// The tests share the registry and the culture, so they stay in one class and never run in
    /// parallel.
    /// </summary>
    public sealed class UserInfoProcessorTests : IDisposable
    {
        private const string ModuleName = "ReportUserInfoMetrics";
        private readonly List<string> received = new List<string>();
        private readonly int port;
        private EventCollector collector;

        public UserInfoProcessorTests()
        {
            // Passing false makes this a no-op when the key is missing; removing the key drops any
            // stored transmit date and backend URL, so each test starts as a first run.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evritra\ImController\PluginData\BelreNia", false);
            // Port 0 lets the OS pick a free loopback port; the probe is stopped so the collector
            // can bind that port next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Registry.SetValue(DMCoreConstants.PluginDataRegistryLocation, DMCoreConstants.RealTimeEventUrlKey,
                "http://127.0.0.1:" + port + "/");
            StartBackend();
        }

        public void Dispose()
        {
            collector.Dispose();
        }

        private void StartBackend()
        {
            // The callback runs on the collector's thread before it answers, so a body is already
            // in the list when the sending call returns.
            collector = new EventCollector(port, body => received.Add(body));
            collector.Start();
        }

        private static void SetCulture(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        private static string Event(string lang, string region)
        {
            return "{\"name\":\"realtime_user_info\",\"data\":{\"user.lang\":\"" + lang + "\",\"user.geo\":\"" + region + "\"}}";
        }

        private static object Stored(string key)
        {
            return Registry.GetValue(UserInfoConstants.UserInfoRegistryLocation, key, null);
        }

        [Fact]
        public async Task ScheduledRunReportsOncePerInterval()
        {
            SetCulture(new CultureInfo("fr-FR"));
            var processor = new UserInfoProcessor(ModuleName);

            DeviceMetricsData first = await processor.RunModule();
            Assert.Equal(new[] { Event("fr-FR", "FR") }, received);
            Assert.NotNull(new SettingsAgent().GetLastTransmitDate(ModuleName));

            // The second run comes well within one transmit interval of the stored date, so no
            // event is expected even with a new culture.
            SetCulture(new CultureInfo("de-DE"));
            DeviceMetricsData second = await processor.RunModule();
            Assert.Single(received);

            foreach (DeviceMetricsData data in new[] { first, second })
            {
                Assert.Equal(5, data.ReturnCode);
                Assert.Empty(data.Events);
            }
        }

        [Fact]
        public async Task ChangeReportSendsOnlyChanges()
        {
            SetCulture(new CultureInfo("de-DE"));
            var processor = new UserInfoProcessor(ModuleName);

            // Called directly, not through RunModule; a send is expected only when the stored
            // language or region differs from the current one.
            Assert.True(await processor.ReportRealTimeData());
            Assert.Equal(new[] { Event("de-DE", "DE") }, received);
            Assert.Equal("de-DE", Stored(UserInfoConstants.UserInfoLangKey));
            Assert.Equal("DE", Stored(UserInfoConstants.UserInfoRegionKey));

            Assert.True(await processor.ReportRealTimeData());
            Assert.Single(received);

            SetCulture(new CultureInfo("fr-FR"));
            Assert.True(await processor.ReportRealTimeData());
            Assert.Equal(new[] { Event("de-DE", "DE"), Event("fr-FR", "FR") }, received);
        }

        [Fact]
        public async Task NoLanguageSendsAndStoresNothing()
        {
            SetCulture(CultureInfo.InvariantCulture);

            // The invariant culture has an empty name, so there is no language, and the call is
            // expected to fail without posting or storing anything.
            Assert.False(await new UserInfoProcessor(ModuleName).ReportRealTimeData());
            Assert.Empty(received);
            Assert.Null(Stored(UserInfoConstants.UserInfoLangKey));
        }

        [Fact]
        public async Task ChangeNotSentWhileBackendDownIsSentLater()
        {
            SetCulture(new CultureInfo("fr-FR"));
            var processor = new UserInfoProcessor(ModuleName);
            // Closing the listener makes the POST fail; because nothing is stored after a failed
            // send, the retry on the restarted collector still counts fr-FR as a change.
            collector.Dispose();

            Assert.False(await processor.ReportRealTimeData());
            Assert.Null(Stored(UserInfoConstants.UserInfoLangKey));

            StartBackend();
            Assert.True(await processor.ReportRealTimeData());
            Assert.Equal(new[] { Event("fr-FR", "FR") }, received);
        }
    }
}
