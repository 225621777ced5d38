/*
 * Holds the bindable state of one download: in-progress, completed and failed flags, a progress
 * value and a status message. Each property is stored through SetProperty, and Reset returns all
 * of them to their idle values.
 */
using Evergine.Editor.Utils;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class DownloadViewModel : BindableBase
    {
        private bool isInProgress;
        private bool isCompleted;
        private bool hasFailed;
        private float progress;
        private string statusMessage;

        public bool IsInProgress
        {
            get => this.isInProgress;
            set => this.SetProperty(ref this.isInProgress, value);
        }

        public bool IsCompleted
        {
            get => this.isCompleted;
            set => this.SetProperty(ref this.isCompleted, value);
        }

        public bool HasFailed
        {
            get => this.hasFailed;
            set => this.SetProperty(ref this.hasFailed, value);
        }

        public float Progress
        {
            get => this.progress;
            set => this.SetProperty(ref this.progress, value);
        }

        public string StatusMessage
        {
            get => this.statusMessage;
            set => this.SetProperty(ref this.statusMessage, value);
        }

        /// <summary>
        /// Returns every value to its starting state so the same instance can serve another
        /// download. Each assignment goes through the property setter rather than the field, so
        /// SetProperty sees every change.
        /// </summary>
        public void Reset()
        {
            this.IsCompleted = false;
            this.IsInProgress = false;
            this.HasFailed = false;
            this.Progress = 0;
            this.StatusMessage = string.Empty;
        }
    }
}
