/*
 * Runs the installer on a throwaway working folder and checks what an install leaves: the tray
 * app, registry values, the order of calls in stubs.log and the files in appfolder. The 32-bit and
 * 64-bit cases differ only in one folder, and a run without /appfolder checks the failure path.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace InstallHelper.Tests
{
    public class InstallTests
    {
        [Fact]
        public void Install_Win7On32Bit_InstallsTheWin7x86PackageAndCleansUp()
        {
            using (Machine machine = new Machine())
            {
                machine.LayPackages();
                // A Win8 co-installer that an earlier install left at the top.
                machine.Lay("", "WdfCoInstaller01011.dll");
                var tray = machine.StartTray();

                Assert.Equal(0, machine.Run("/appfolder=" + machine.App));

                Assert.True(tray.WaitForExit(5000), "the tray app still runs");
                Assert.False(File.Exists(Path.Combine(machine.Work, "c:", "install.txt")));
                // App ends in a slash, so the Run value is the appfolder path with the tray
                // executable name appended directly.
                Assert.Equal(machine.App + "VersaPadSysTray.exe",
                    machine.Registry(@"Software\Microsoft\Windows\CurrentVersion\Run")["VersaPadSysTrayIcon"]);
                Assert.Equal(Machine.Defaults, machine.Registry(@"Software\Garvoria Electronics\VersaPad"));
                // regsvr32 runs before dpinst, and dpinst is given the Win7\x86 folder.
                Assert.Equal("regsvr32 /s " + machine.App + "VersaPadCplExt.dll\ndpinst /a /f /sw Win7\\x86\n", machine.Read("stubs.log"));
                // Lay writes each file's folder name as its text, so this shows the top-level DLL
                // came from Win7/x86.
                Assert.Equal("Win7\\x86\n", machine.Read("app/VersaPadCplExt.dll"));
                // Every version folder and the stale Win8 co-installer are gone.
                Assert.Equal(new[] { "VersaPadCplExt.dll", "VersaPadSysTray.exe" }, machine.Left());
            }
        }

        [Fact]
        public void Install_Win7On64Bit_WritesTheRegistryThroughAdvapi32AndInstallsTheWin7x64Package()
        {
            using (Machine machine = new Machine())
            {
                machine.LayPackages();
                // This folder is the only difference from the 32-bit test.
                Directory.CreateDirectory(Path.Combine(machine.Work, @"c:\Program Files (x86)"));

                Assert.Equal(0, machine.Run("/appfolder=" + machine.App));

                Assert.False(File.Exists(Path.Combine(machine.Work, "c:", "install.txt")));
                // Here the registry values appear in stubs.log as HKLM lines, the defaults first,
                // then the Run value, then regsvr32 and dpinst.
                string expected = string.Concat(Machine.Defaults.Select(d => @"HKLM\SOFTWARE\Garvoria Electronics\Versapad\" + d.Key + "=" + d.Value + "\n"))
                    + @"HKLM\Software\Microsoft\Windows\CurrentVersion\Run\VersaPadSysTrayIcon=" + machine.App + "VersaPadSysTray.exe\n"
                    + "regsvr32 /s " + machine.App + "VersaPadCplExt.dll\ndpinst /a /f /sw Win7\\x64\n";
                Assert.Equal(expected, machine.Read("stubs.log"));
                Assert.Equal(new[] { "VersaPadCplExt.dll" }, machine.Left());
            }
        }

        [Fact]
        public void Install_WithoutAppfolder_LogsTheExceptionToInstallTxtAndFails()
        {
            using (Machine machine = new Machine())
            {
                Assert.NotEqual(0, machine.Run());

                string log = machine.Read("c:/install.txt");
                Assert.Contains("Object reference not set to an instance of an object", log);
                // The stack trace names Install, so the exception was written to install.txt
                // inside Install, and the host still exits nonzero.
                Assert.Contains("InstallHelper.InstallerClass.Install", log);
            }
        }
    }
}
