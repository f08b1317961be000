namespace IWshRuntimeLibrary
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM interface of the Windows Script Host shell object; `new WshShell()` creates the
    /// coclass below, and calls go through IDispatch by DispId.
    /// </summary>
    [Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), CoClass(typeof(WshShellClass)), ComImport]
    public interface WshShell
    {
        /// <summary>
        /// Returns the shortcut object for the .lnk path; cast it to IWshShortcut.
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None), ComImport]
    public class WshShellClass
    {
    }
}
