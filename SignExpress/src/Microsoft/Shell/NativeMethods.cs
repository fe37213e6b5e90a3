/*
 * Splits a command-line string into arguments using the shell32 CommandLineToArgvW rules. The
 * managed wrapper copies each native string and always frees the native block. A MessageHandler
 * delegate type for window message callbacks is declared alongside.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// The native call returns one block holding numArgs string pointers. A null result throws
        /// Win32Exception.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                    throw new System.ComponentModel.Win32Exception();

                var result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // Each pointer sits at index times the pointer size. With 8-byte pointers, for
                    // example, the third argument is read at offset 16.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // This runs in finally, so the block is freed even when the copy loop throws.
                _LocalFree(argv);
            }
        }

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);
    }
}
