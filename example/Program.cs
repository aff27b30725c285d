/*
 * Runs the library once from start to finish: log4net gets a basic console setup, the driver is
 * loaded and the super I/O detected, one GPIO pin is set and read back, an INI value is written to
 * the temp folder and read back, and the driver is unloaded.
 */
using System;
using System.IO;
using log4net.Config;

namespace NMideroHwAccCtrl.Example
{
    //====================================================
    public static class Program
    {
        //-------------------------------------------------------------------------
        public static void Main()
        {
            BasicConfigurator.Configure();

            // Loading and CheckSIO come first, as in each test's constructor, before any GPIO or
            // INI call.
            MideroHwAccCtrl.MideroHwCtrl_Load();
            MideroHwAccCtrl.CheckSIO();
            Console.WriteLine("CHIP={0}, IsDeviceReady={1}", MideroHwAccCtrl.CHIP, MideroHwAccCtrl.IsDeviceReady);

            // GPIO port 5, bit 3: output, high
            MideroHwAccCtrl._EnableGPIO(5, 3);
            MideroHwAccCtrl._SetGpioMode(5, 3, 0);
            MideroHwAccCtrl._SetGpioData(5, 3, 1);
            Console.WriteLine("GP53 mode={0}, data={1}", MideroHwAccCtrl._GetGpioMode(5, 3), MideroHwAccCtrl._GetGpioData(5, 3));

            MideroHwAccCtrl.IniPath = Path.Combine(Path.GetTempPath(), "MideroHwAccCtrl.ini");
            MideroHwAccCtrl.IniWriteValue("Example", "Greeting", "Hello");
            Console.WriteLine("Example/Greeting={0}", MideroHwAccCtrl.IniReadValue("Example", "Greeting"));

            MideroHwAccCtrl.MideroHwCtrl_UnLoad();
        }
    }
}
