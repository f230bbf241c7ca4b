/*
 * Declares a type-equivalent COM interop interface, matched by its GUID, exposing only
 * CreateShortcut, which marshals the link path as a BSTR and returns an IDispatch object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The Interface IWshShell
    /// </summary>
    [ComImport]
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    public interface IWshShell
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In][MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}
