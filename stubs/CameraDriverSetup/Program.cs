// Stand-in for the thermal camera's driver installer, which can't be had here (a device driver).
// It installs no driver: it registers a stand-in one the way MainWindow.EnsureComponentsInstalled
// looks for it, an uninstall entry under HKLM and a blank placeholder file for each driver DLL in
// the system folder. Built AnyCPU like TaskReport.exe, so both see the same registry view and
// system folder. TaskReport starts it as "CameraDriverSetup.exe /quiet /norestart" with the runas
// verb; it needs administrator rights, and without them it says why and exits with 1.
using System;
using System.IO;
using Microsoft.Win32;

internal static class Program
{
    // The same strings as App.Resources.StringTable 381 (key), 380 (value name), 202 (value),
    // 382 and 383 (DLL names) in TaskReport.
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{6F2C1B9A-4E3D-4A7B-9C51-2D8E0F3A7B64}";
    private const string UninstallValueName = "UninstallString";
    private const string UninstallValue = "MsiExec.exe /X{6F2C1B9A-4E3D-4A7B-9C51-2D8E0F3A7B64}";
    private static readonly string[] DriverDlls = { "ThermalCamUsb_x86.dll", "ThermalCamUsb_x64.dll" };

    private static int Main()
    {
        try
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "Thermal camera USB driver (stand-in)");
                key.SetValue(UninstallValueName, UninstallValue);
            }

            string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            foreach (string dll in DriverDlls)
            {
                string path = Path.Combine(systemPath, dll);
                if (!File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
            }

            Console.WriteLine("The stand-in camera driver is registered.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("The stand-in camera driver could not be registered; run this as administrator. " + ex.Message);
            return 1;
        }
    }
}
