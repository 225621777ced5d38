/*
 * Lets files be dropped onto the main Forms window. Initialize enables dropping and subscribes to
 * the native form's drag events. The drag-enter handler shows a copy cursor only for file lists,
 * and the drop handler passes the first file to the IO service. Load failures are reported through
 * the log and an alert.
 */
using Evergine.Forms;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Windows.Forms;
using Typhoon.PlugIns;

namespace Typhoon.Windows.Services
{
    public class DragDropService
    {
        private readonly IIOService ioService;
        private readonly IAlertService alertService;
        private readonly ILogger logger;

        private FormsWindow? forms;

        public DragDropService(IIOService ioService, IAlertService alertService, ILogger logger)
        {
            this.ioService = ioService;
            this.alertService = alertService;
            this.logger = logger;
        }

        /// <summary>
        /// The finalizer detaches the handlers from the form that Initialize stored.
        /// </summary>
        ~DragDropService()
        {
            if (this.forms is not null)
            {
                this.forms.NativeWindow.DragEnter -= this.OnDragEnter;
                this.forms.NativeWindow.DragDrop -= this.OnDragDrop;
                this.forms = null;
            }
        }

        /// <summary>
        /// Must be called with the window before drops work; a null window leaves dropping
        /// disabled.
        /// </summary>
        public void Initialize(FormsWindow forms)
        {
            this.forms = forms;
            if (this.forms is not null)
            {
                this.forms.NativeWindow.AllowDrop = true;
                this.forms.NativeWindow.DragEnter += this.OnDragEnter;
                this.forms.NativeWindow.DragDrop += this.OnDragDrop;
            }
        }

        /// <summary>
        /// Errors from opening the file are logged and shown to the user instead of being
        /// propagated.
        /// </summary>
        public async Task Drop(string filePath)
        {
            try
            {
                this.logger.LogInformation("Drop file " + filePath);
                await this.ioService.OpenAsync(filePath);
            }
            catch(Exception ex)
            {
                this.logger.LogError(ex, "Exception loading file through drag and drop");
                this.alertService.Show("Sorry, the file could not be loaded:\n " + ex.Message +".\n\n See the logs for more detail.");
            }
        }

        private void OnDragEnter(object? sender, DragEventArgs e)
        {
            // Check if the dragged data contains file paths
            if (e.Data!.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void OnDragDrop(object? sender, DragEventArgs e)
        {
            if (e.Data!.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
            {
                var file = files[0];
                // Only the first of several dropped files is opened. The call is not awaited, so
                // the drag event returns while loading continues.
                Drop(file);
            }
        }

    }
}
