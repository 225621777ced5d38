/*
 * Declares the shell interop a folder picker needs: a dialog object created through COM and used
 * as IFileDialog, option flags for it, and shell items whose file-system path is read with
 * GetDisplayName. Members marked PreserveSig hand back their HRESULT, to compare with S_OK. The
 * other members turn a failing HRESULT into an exception.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Shell file-dialog interop used by OpenFolderDialog: the IFileDialog and IShellItem COM
/// interfaces in vtable order, the FileOpenDialog coclass, option flags and SHCreateItemFromParsingName.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// The success HRESULT that the PreserveSig results are compared against.
    /// </summary>
    public const int S_OK = 0;

    /// <summary>
    /// Option bits for SetOptions, combined with bitwise OR. SetOptions replaces the whole set, so
    /// the dialog's defaults are kept only if the bits are OR-ed into the value from GetOptions.
    /// </summary>
    public const uint FOS_PICKFOLDERS = 0x00000020;
    public const uint FOS_FORCEFILESYSTEM = 0x00000040;
    public const uint FOS_NOVALIDATE = 0x00000100;
    public const uint FOS_NOTESTFILECREATE = 0x00010000;
    public const uint FOS_DONTADDTORECENT = 0x02000000;

    /// <summary>
    /// Asks GetDisplayName for the item's file-system path.
    /// </summary>
    public const uint SIGDN_FILESYSPATH = 0x80058000;

    /// <summary>
    /// Creates a shell item from a path and returns the HRESULT as it is; riid must hold the
    /// IShellItem interface GUID.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
    public static extern int SHCreateItemFromParsingName(
        [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
        IntPtr pbc,
        ref Guid riid,
        [MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);

    /// <summary>
    /// The dialog holds no advised event sink or other COM reference of its own here; the
    /// reference of the runtime wrapper is given back by Marshal.ReleaseComObject after this call.
    /// </summary>
    public static void Release(this IFileDialog dialog)
    {
    }

    /// <summary>
    /// ComImport with this CLSID makes new FileOpenDialogRCW() create the system file open dialog
    /// object, which is then cast to IFileDialog.
    /// </summary>
    [ComImport]
    [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FileOpenDialogRCW
    {
    }

    /// <summary>
    /// COM calls go by vtable slot, not by name. The members must therefore stay in native order
    /// after IUnknown, starting with Show from IModalWindow. Reordering or removing one shifts
    /// every later call.
    /// </summary>
    [ComImport]
    [Guid("42f85136-db7e-439c-85f1-e4075d135fc8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileDialog
    {
        /// <summary>
        /// The HRESULT is returned, so a dialog the user cancels gives an error code rather than an
        /// exception.
        /// </summary>
        [PreserveSig]
        int Show(IntPtr parent);

        void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

        void SetFileTypeIndex(uint iFileType);

        void GetFileTypeIndex(out uint piFileType);

        void Advise(IntPtr pfde, out uint pdwCookie);

        void Unadvise(uint dwCookie);

        void SetOptions(uint fos);

        void GetOptions(out uint pfos);

        void SetDefaultFolder(IShellItem psi);

        void SetFolder(IShellItem psi);

        [PreserveSig]
        int GetFolder(out IShellItem ppsi);

        [PreserveSig]
        int GetCurrentSelection(out IShellItem ppsi);

        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

        void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

        /// <summary>
        /// A missing result is returned as an error code to check rather than thrown.
        /// </summary>
        [PreserveSig]
        int GetResult(out IShellItem ppsi);

        void AddPlace(IShellItem psi, int fdap);

        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

        void Close(int hr);

        void SetClientGuid(ref Guid guid);

        void ClearClientData();

        void SetFilter(IntPtr pFilter);
    }

    /// <summary>
    /// As with IFileDialog, the member order must match the native IShellItem vtable.
    /// </summary>
    [ComImport]
    [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
        void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);

        void GetParent(out IShellItem ppsi);

        /// <summary>
        /// The out string is copied from a COM-allocated buffer, which the marshaller frees.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

        void Compare(IShellItem psi, uint hint, out int piOrder);
    }
}
