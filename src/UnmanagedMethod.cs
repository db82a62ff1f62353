/*
 * Binds kernel32 calls so that managed code can load a native module, look up an export with
 * GetProcAddress and then release the module with FreeLibrary. SetLastError lets
 * Marshal.GetLastWin32Error report why a call failed.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public static class UnmanagedMethod
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetCurrentProcess")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetModuleHandle")]
        public static extern IntPtr GetModuleHandle(string moduleFilename);

        /// <summary>
        /// A result of IntPtr.Zero means the module failed to load.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string moduleFilename);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// The export name is marshalled as ANSI because GetProcAddress has no wide-character form.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string procName);
    }
}
