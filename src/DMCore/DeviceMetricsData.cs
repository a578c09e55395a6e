using System.Collections.Generic;

namespace BelreNia.DMCore
{
    /**
     * what a module hands back to the host after a run
     * */
    public class DeviceMetricsData
    {
        public List<DeviceMetricsEvent> Events { get; set; }
        public int ReturnCode { get; set; }
    }

    public class DeviceMetricsEvent
    {
    }
}
