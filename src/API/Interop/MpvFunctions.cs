/*
 * Declares the libmpv C entry points, all with Cdecl calling, used to create, initialize,
 * configure and destroy one player context passed around as an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace libmpv.API.Interop
{
    /// <summary>
    /// libmpv C API functions
    /// </summary>
    internal static class MpvFunctions
    {
        /// <summary>
        /// Resolved by name when one of these functions is first called.
        /// </summary>
        private const string MpvLibrary = "libmpv-2.dll";

        [DllImport(MpvLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr mpv_create();

        [DllImport(MpvLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int mpv_initialize(IntPtr ctx);

        /// <summary>
        /// Both strings go out as ANSI C strings; the int result is passed back as returned.
        /// </summary>
        [DllImport(MpvLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int mpv_set_option_string(IntPtr ctx,
            [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string data);

        /// <summary>
        /// After this call the context pointer must not be used again.
        /// </summary>
        [DllImport(MpvLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void mpv_terminate_destroy(IntPtr ctx);
    }
}
