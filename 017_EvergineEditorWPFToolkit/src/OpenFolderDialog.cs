/*
 * Wraps the Windows shell file-open dialog, set up to pick a folder, behind a small managed API.
 * The constructor creates the COM dialog on Windows major version 6 or later, sets its options and
 * optional client GUID, and fills InitialFolder from the dialog's current folder or from
 * Documents. Callers may then change InitialFolder or DefaultFolder, call ShowDialog, read Folder
 * after a true result, and finally call Dispose to close and release the COM object. On older
 * Windows no dialog is created, ShowDialog returns null and Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

public class OpenFolderDialog : IDisposable
{
    public string InitialFolder { get; set; }

    public string DefaultFolder { get; set; }

    public string Folder { get; private set; }

    public OpenFolderDialog()
        : this(null)
    {
    }

    public OpenFolderDialog(Guid? dialogIdentifier)
    {
        this.dialogIdentifier = dialogIdentifier;
        // Before major version 6, fileDialog stays null; every other member checks the same
        // version, so none of them touches it.
        if (Environment.OSVersion.Version.Major < 6)
        {
            return;
        }

        this.fileDialog = (NativeMethods.IFileDialog)new NativeMethods.FileOpenDialogRCW();

        this.fileDialog.GetOptions(out uint options);
        // The flags are ORed onto the options the dialog already reports, so its defaults are
        // kept. They select folders instead of files, require file-system paths, and skip
        // validation, test file creation and recent-list entries.
        options |= NativeMethods.FOS_PICKFOLDERS
                | NativeMethods.FOS_FORCEFILESYSTEM
                | NativeMethods.FOS_NOVALIDATE
                | NativeMethods.FOS_NOTESTFILECREATE
                | NativeMethods.FOS_DONTADDTORECENT;

        this.fileDialog.SetOptions(options);

        // The shell keeps persisted dialog state, such as the last folder, per client GUID, so
        // dialogs given the same identifier share it.
        if (this.dialogIdentifier.HasValue)
        {
            var clientGuid = this.dialogIdentifier.Value;
            this.fileDialog.SetClientGuid(ref clientGuid);
        }

        try
        {
            // If reading the dialog's current folder fails or throws, the error is only traced and
            // InitialFolder falls back to Documents below.
            if (this.fileDialog.GetFolder(out NativeMethods.IShellItem defaultFolder) == NativeMethods.S_OK)
            {
                if (defaultFolder.GetDisplayName(NativeMethods.SIGDN_FILESYSPATH, out string defaultFolderAsString) == NativeMethods.S_OK)
                {
                    this.InitialFolder = defaultFolderAsString;
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceInformation("Error retrieving path for current folder dialog: " + ex);
        }

        if (this.InitialFolder == null)
        {
            this.InitialFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }

    public bool? ShowDialog(IntPtr owner)
    {
        if (Environment.OSVersion.Version.Major >= 6)
        {
            return this.ShowVistaDialog(owner);
        }
        return null;
    }

    public bool? ShowDialog(Window owner)
    {
        if (Environment.OSVersion.Version.Major >= 6)
        {
            var hwnd = new WindowInteropHelper(owner).Handle;
            return this.ShowVistaDialog(hwnd);
        }
        return null;
    }

    private bool? ShowVistaDialog(IntPtr owner)
    {
        // A path that cannot be parsed into a shell item is silently skipped, and the dialog opens
        // wherever it would by itself.
        if (this.InitialFolder != null)
        {
            var riid = typeof(NativeMethods.IShellItem).GUID;
            if (NativeMethods.SHCreateItemFromParsingName(this.InitialFolder, IntPtr.Zero, ref riid, out NativeMethods.IShellItem directoryShellItem) == NativeMethods.S_OK)
            {
                this.fileDialog.SetFolder(directoryShellItem);
            }
        }

        // InitialFolder is forced through SetFolder, whereas DefaultFolder is only used by the
        // shell when it has no remembered folder.
        if (this.DefaultFolder != null)
        {
            var riid = typeof(NativeMethods.IShellItem).GUID;
            if (NativeMethods.SHCreateItemFromParsingName(this.DefaultFolder, IntPtr.Zero, ref riid, out NativeMethods.IShellItem directoryShellItem) == NativeMethods.S_OK)
            {
                this.fileDialog.SetDefaultFolder(directoryShellItem);
            }
        }

        // Show blocks until the dialog closes. Cancelling, or any failed step below, returns false
        // and leaves Folder at its previous value.
        if (this.fileDialog.Show(owner) == NativeMethods.S_OK)
        {
            if (this.fileDialog.GetResult(out NativeMethods.IShellItem shellItem) == NativeMethods.S_OK)
            {
                if (shellItem.GetDisplayName(NativeMethods.SIGDN_FILESYSPATH, out string path) == NativeMethods.S_OK)
                {
                    if (path != null)
                    {
                        this.Folder = path;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void Dispose()
    {
        if (Environment.OSVersion.Version.Major < 6)
        {
            return;
        }
        this.fileDialog.Close(NativeMethods.S_OK);
        this.fileDialog.Release();

        Marshal.ReleaseComObject(this.fileDialog);
    }

    private NativeMethods.IFileDialog fileDialog = null;
    private Guid? dialogIdentifier = null;
}
