/*
 * Declares coredll's GetFocus and SetFocus, so managed code can read or move keyboard focus using
 * a native window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Zebra.Win32
{
    //========================================================================
    public class WinFocus
    {
        [DllImport("coredll.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("coredll.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
