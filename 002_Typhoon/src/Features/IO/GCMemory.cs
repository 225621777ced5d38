/*
 * Reports total and in-use memory in bytes, trying the runtime's GC figures through reflection
 * first, then the Linux /proc/meminfo file, and returning zeros otherwise.
 */
using System;
using System.IO;
using System.Linq;

namespace Typhoon.Features.IO;

/// <summary>
/// The runtime's GC memory figures where it has them (GC.GetGCMemoryInfo is not in
/// netstandard2.0), else the system's from /proc/meminfo; zero when neither is there.
/// </summary>
internal static class GCMemory
{
    internal struct Info
    {
        public long TotalAvailableMemoryBytes;
        public long MemoryLoadBytes;
    }

    internal static Info GetGCMemoryInfo()
    {
        // Looked up by name with no parameters; on runtimes without it this is null and the
        // fallbacks run.
        var method = typeof(GC).GetMethod("GetGCMemoryInfo", Type.EmptyTypes);
        if (method != null)
        {
            object info = method.Invoke(null, null);
            return new Info
            {
                TotalAvailableMemoryBytes = (long)info.GetType().GetProperty("TotalAvailableMemoryBytes").GetValue(info),
                MemoryLoadBytes = (long)info.GetType().GetProperty("MemoryLoadBytes").GetValue(info),
            };
        }

        if (File.Exists("/proc/meminfo"))
        {
            // A line such as "MemTotal: 16 kB" splits into MemTotal, 16 and kB; the second field
            // times 1024 gives bytes, here 16384.
            var values = File.ReadAllLines("/proc/meminfo")
                .Select(l => l.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length >= 2)
                .ToDictionary(p => p[0], p => long.Parse(p[1]) * 1024);
            // A missing key leaves its value at zero.
            values.TryGetValue("MemTotal", out long total);
            values.TryGetValue("MemAvailable", out long available);
            return new Info { TotalAvailableMemoryBytes = total, MemoryLoadBytes = total - available };
        }

        return default;
    }
}
