/*
 * Declares coredll's LocalAlloc and LocalFree, so managed code can get blocks of native memory
 * using flags such as LPTR and must free each block it gets.
 */
using System;
using System.Runtime.InteropServices;

namespace Zebra.Win32
{
    //========================================================================
    public class NativeHeap
    {
        public const int LPTR = 0x0040; // Fixed, zero-initialised

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LocalAlloc(int uFlags, int uBytes);

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LocalFree(IntPtr hMem);
    }
}
