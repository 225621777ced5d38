/*
 * Hardware and OS snapshot attached to telemetry events; strings start empty and memory starts at
 * zero until filled.
 */
using System;

namespace Typhoon.Windows.Services.Telemetry
{
    public class SystemInfo
    {
        public string OperatingSystem { get; set; } = string.Empty;
        public string OSVersion { get; set; } = string.Empty;
        public string Processor { get; set; } = string.Empty;
        public double TotalMemoryGB { get; set; }

    }

}
