/*
 * Managed mirror of the Win32 WNDCLASS structure used to register a window class. Field order must
 * match the native layout, and the two name fields marshal as wide-character string pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace RalsaZo.Atlas.Common.UserInterface.NotifyIconWpf.Interop
{
    // ReSharper disable once IdentifierTypo
    public struct WindowClass
    {
        public uint style;

        public WindowProcedureHandler lpfnWndProc;

        public int cbClsExtra;

        public int cbWndExtra;

        public IntPtr hInstance;

        public IntPtr hIcon;

        public IntPtr hCursor;

        public IntPtr hbrBackground;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszMenuName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszClassName;
    }
}
