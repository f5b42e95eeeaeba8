using System;
using System.Runtime.InteropServices;

namespace PCO_CONVERT
{
    /// <summary>
    /// Registers the application's module with the crypt library the converter uses
    /// </summary>
    public class PCO_Crypt_Lib
    {
        // kernel32 without ".dll": Mono's own config sends every call to "kernel32.dll" to its
        // built-ins, which have no GetModuleHandle.
        [DllImport("kernel32")]
        public static extern IntPtr GetModuleHandle(String lpModuleName);

        [DllImport("PCO_Crypt.dll", EntryPoint = "PCO_SetAppNameHandle", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 SetAppNameHandle(byte[] name, IntPtr module);

        [DllImport("PCO_Crypt.dll", EntryPoint = "PCO_RemoveAppName", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 RemoveAppName(Int32 num);
    }
}
