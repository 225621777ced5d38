/*
 * Logs a warning and shows a single alert whenever the memory load climbs above 85% of the
 * available memory measured at construction, then rearms once the load falls back.
 */
using Evergine.Framework;

using Typhoon.Features.UI;

using Microsoft.Extensions.Logging;

namespace Typhoon.Features.IO;

public class MemoryUsageBehavior : Behavior
{
    /// <summary>
    /// Captured once in the constructor, so later changes to available memory are not seen.
    /// </summary>
    double maxRam;
    bool warningShown;
    AlertService alerts;
    ILogger logger;

    public MemoryUsageBehavior(AlertService alertService, ILogger logger)
    {
        var memoryInfo = GCMemory.GetGCMemoryInfo();
        var totalMemory = memoryInfo.TotalAvailableMemoryBytes;

        this.maxRam = totalMemory;
        this.alerts = alertService;
        this.logger = logger;

        this.logger.LogInformation("Max RAM: " + maxRam.ToString());
    }

    protected override void Update(TimeSpan gameTime)
    {
        // Example: 14 GB loaded out of 16 GB gives 0.875, which is above 0.85, so a single alert
        // reports 87.5%.
        var ramUsage = GetRamUsage() / (float)maxRam;

        if (ramUsage > 0.85)
        {
            if (!warningShown)
            {
                this.logger.LogWarning("Memory usage is high: " + (ramUsage * 100).ToString() + "%");
                this.alerts.Show("Current memory usage is high (" + (ramUsage * 100).ToString() + "%). There could be stability and performance issues. The application may crash.", "High memory usage");
                warningShown = true;
            }
        }
        else
        {
            // Rearms the alert, so each new rise above the threshold alerts again.
            warningShown = false;
        }
    }

    private long GetRamUsage()
    {
        var gcMemoryInfo = GCMemory.GetGCMemoryInfo();
        return gcMemoryInfo.MemoryLoadBytes;
    }
}
