using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace foam_cswrapper
{
    /// <summary>
    /// Chooses the 32- or 64-bit native library ("foam" or "foam64") at run time, based on the
    /// process word size.
    /// </summary>
    public class CsFoamInit
    {
        [DllImport("foam", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FoamCreateDataUnit")]
        extern static IntPtr Foam32CreateDataUnit();
        [DllImport("foam64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FoamCreateDataUnit")]
        extern static IntPtr Foam64CreateDataUnit();

        [DllImport("foam", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FoamUseSnfs")]
        extern static int Foam32UseSnfs(ref IntPtr sErr, IntPtr iLibHandle);
        [DllImport("foam64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FoamUseSnfs")]
        extern static int Foam64UseSnfs(ref IntPtr sErr, IntPtr iLibHandle);

        /// <summary>
        /// This cache is not locked. Concurrent first calls compute the same result, and the flag
        /// is set only after the value, so the race is harmless.
        /// </summary>
        static volatile bool bIs64Initialized = false;
        static bool bIs64Bit = false;
        private static bool Is64Bit
        {
            get
            {
                if (!bIs64Initialized)
                {
                    // Under Mono the 32-bit entry points are always used, whatever the pointer
                    // size.
                    if (System.Type.GetType("Mono.Runtime") != null)
                    {
                        bIs64Bit = false;
                        bIs64Initialized = true;
                        return bIs64Bit;
                    }

                    if (Marshal.SizeOf(typeof(IntPtr)) == 4)
                    {
                        bIs64Bit = false;
                        bIs64Initialized = true;
                        return bIs64Bit;
                    }
                    else if (Marshal.SizeOf(typeof(IntPtr)) == 8)
                    {
                        bIs64Bit = true;
                        bIs64Initialized = true;
                        return bIs64Bit;
                    }
                }
                return bIs64Bit;
            }
        }

        internal static IntPtr FoamCreateDataUnit()
        {
            if (Is64Bit)
                return Foam64CreateDataUnit();
            return Foam32CreateDataUnit();
        }

        private static int FoamUseSnfs(ref IntPtr sErr, IntPtr iLibHandle)
        {
            if (Is64Bit)
                return Foam64UseSnfs(ref sErr, iLibHandle);
            return Foam32UseSnfs(ref sErr, iLibHandle);
        }

        /// <summary>
        /// Appends the given folder path to the environment variable "path".
        /// In addition tries to create a FOAM data unit; returns false if that fails.
        /// Use this method before any other foam-cs calls. Returns true, if the method ran without errors.
        /// </summary>
        /// <param name="arg_sPath">Path to FOAM dlls</param>
        /// <returns>True, if it ran without errors.</returns>
        public static bool SetEnv(string arg_sPath)
        {
            // Appends to the "Path" variable of this process only, so it must run before the first
            // native call loads the DLL. Calling it again appends the folder again.
            if (arg_sPath != null)
                if (arg_sPath.Length > 0)
                {
                    string sPath = Environment.GetEnvironmentVariable("Path");
                    sPath = sPath + ";" + arg_sPath;
                    Environment.SetEnvironmentVariable("Path", sPath);
                    Trace.WriteLine(Environment.GetEnvironmentVariable("Path"));
                }

            try
            {
                // Loads the native library as a probe. A missing DLL or entry point throws and
                // gives false, and the created unit is not freed.
                FoamCreateDataUnit();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens /dev/snfs on Linux --> FOAM_SNFS
        /// </summary>
        /// <param name="arg_sErr">Error text returned by the library</param>
        /// <param name="arg_iErr">Error code returned by the library</param>
        /// <returns>True, if the library reported success</returns>
        public static bool UseSnfs(out string arg_sErr, ref int arg_iErr)
        {
            IntPtr sErr = IntPtr.Zero;
            arg_iErr = FoamUseSnfs(ref sErr, IntPtr.Zero);
            arg_sErr = Marshal.PtrToStringAnsi(sErr);
            // Besides 0, FecInitAgain (already initialized) is also treated as success.
            return (arg_iErr == 0 || arg_iErr == (int)CsFec.FecErr.FecInitAgain);
        }
    }
}
