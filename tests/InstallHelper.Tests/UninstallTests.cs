/*
 * Lays the files an install leaves, runs the host with /u, and checks that uninstall stops the
 * tray app and removes the listed files and folders. When a folder can't be removed, it checks
 * that the error goes to c:/uninstall.txt.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace InstallHelper.Tests
{
    public class UninstallTests
    {
        static void LayInstalled(Machine machine)
        {
            // Package files and log.txt at the top, plus the XP and both Win7 folders; no Win8
            // folders are laid.
            machine.Lay("", Machine.Package);
            machine.Lay("", "log.txt");
            machine.Lay("XP", Machine.Package);
            machine.Lay("Win7/x86", Machine.Package);
            machine.Lay("Win7/x64", Machine.Package);
        }

        [Fact]
        public void Uninstall_StopsTrayAppAndRemovesEveryListedFileAndFolder()
        {
            using (Machine machine = new Machine())
            {
                LayInstalled(machine);
                var tray = machine.StartTray();

                Assert.Equal(0, machine.Run("/u", "/appfolder=" + machine.App));

                Assert.True(tray.WaitForExit(5000), "the tray app still runs");
                // The code never deletes the tray app's own executable.
                Assert.Equal(new[] { "VersaPadSysTray.exe" }, machine.Left());
                Assert.False(File.Exists(Path.Combine(machine.Work, "c:", "uninstall.txt")));
            }
        }

        [Fact]
        public void Uninstall_UnlistedFileInXP_LogsToUninstallTxtAndStopsBeforeWin7()
        {
            using (Machine machine = new Machine())
            {
                LayInstalled(machine);
                machine.Lay("XP", "readme.txt");

                // The exit code is still 0 though removal stops early, so the error is logged, not
                // passed to the host.
                Assert.Equal(0, machine.Run("/u", "/appfolder=" + machine.App));

                // The listed files in XP are deleted, and the unlisted readme keeps XP from being
                // removed.
                Assert.Equal(new[] { "readme.txt" }, Directory.GetFileSystemEntries(machine.App + "XP").Select(Path.GetFileName).ToArray());
                // Win7/x86 still holds every package file, so nothing after the failed XP removal
                // ran.
                Assert.Equal(Machine.Package.Length, Directory.GetFiles(machine.App + "Win7/x86").Length);
                Assert.Contains("not empty", File.ReadAllText(Path.Combine(machine.Work, "c:", "uninstall.txt")));
            }
        }

        [Fact]
        public void Uninstall_WithoutAppfolder_FailsWithNullReferenceAndWritesNoLog()
        {
            using (Machine machine = new Machine())
            {
                Assert.NotEqual(0, machine.Run("/u"));

                // The host prints the exception to stderr, and unlike a failed install no log file
                // is written.
                Assert.Contains("NullReferenceException", machine.Stderr);
                Assert.False(File.Exists(Path.Combine(machine.Work, "c:", "uninstall.txt")));
            }
        }
    }
}
