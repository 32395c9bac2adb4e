// Stand-in for the serial adapter's driver installer (driver\SETUP.EXE), which can't be had
// here. It only registers the driver's service key the way Program's driver check looks for it.
using Microsoft.Win32;

namespace DriverSetup
{
    static class Program
    {
        static void Main()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\CH341"))
            {
                // 3 is the demand-start type of a plug-and-play driver service.
                key.SetValue("Start", 3);
            }
        }
    }
}
