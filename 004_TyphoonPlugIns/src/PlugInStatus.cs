/*
 * Immutable progress snapshot built through three factories: Idle (not running, no percentage),
 * Indeterminate (running, no percentage) and InProgress (running, with a percentage).
 */
namespace Typhoon.PlugIns
{
    public class PlugInStatus
    {
        private PlugInStatus()
        {
        }

        private PlugInStatus(bool isInProgress, int? percentage)
        { 
            this.IsInProgress = isInProgress;
            this.Percentage = percentage;
        }

        public bool IsInProgress { get; }

        public int? Percentage { get; }

        public static PlugInStatus Idle()
        {
            return new PlugInStatus(false, null);
        }

        public static PlugInStatus Indeterminate()
        {
            return new PlugInStatus(true, null);
        }

        /// <summary>
        /// Values outside 0 to 100 inclusive throw ArgumentException, so a non-null Percentage from
        /// this factory lies in that range; for example, 100 passes and 101 throws.
        /// </summary>
        public static PlugInStatus InProgress(int percentage)
        {
            if (percentage < 0 || percentage > 100)
            {
                throw new System.ArgumentException("percentage must be >= 0 and <= 100");
            }
            return new PlugInStatus(true, percentage);
        }
    }
}
