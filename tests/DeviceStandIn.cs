using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DigitoolInterface;

namespace Tests
{
    /// <summary>
    /// Both driver DLL names of the interface load the device stand-in built beside the tests.
    /// </summary>
    static class DeviceStandIn
    {
        [ModuleInitializer]
        internal static void Load()
        {
            NativeLibrary.SetDllImportResolver(typeof(DigitoolHardwareManager).Assembly,
                (name, assembly, path) => NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libdevice.so")));
        }
    }
}
