using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The installer stops every tray app on the machine, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallHelper.Tests
{
    /// <summary>
    /// A temp working folder with an appfolder in it, run as the README starts the installer:
    /// stubs/windows.sh with the example host, as a child process.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public static readonly string Root = FindRoot();
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public readonly string Work = Path.Combine(Path.GetTempPath(), "installhelper-" + Guid.NewGuid().ToString("N"));
        public string App { get { return Path.Combine(Work, "app") + "/"; } }

        public Machine()
        {
            Directory.CreateDirectory(App);
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "windows.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>The files a version folder holds, with the co-installer of Win7 and XP.</summary>
        public static readonly string[] Package = { "VersaPadCplExt.dll", "ievp.inf", "ievp.sys", "ievp.cat",
            "dpinst.exe", "WdfCoInstaller01009.dll", "i8042prt.sys", "mouclass.sys" };

        /// <summary>Writes each file into appfolder + folder ("Win7/x86", or "" for the top),
        /// its text the folder's Windows name, as "Win7\x86".</summary>
        public void Lay(string folder, params string[] files)
        {
            Directory.CreateDirectory(App + folder);
            foreach (string file in files)
                File.WriteAllText(Path.Combine(App + folder, file), folder.Replace('/', '\\') + "\n");
        }

        /// <summary>Starts a tray app: a copy of /bin/sleep named VersaPadSysTray.exe in appfolder.</summary>
        public Process StartTray()
        {
            File.Copy("/bin/sleep", App + "VersaPadSysTray.exe");
            return Process.Start(App + "VersaPadSysTray.exe", "60");
        }

        /// <summary>Runs the installer as the README does; returns the host's exit code.</summary>
        public int Run(params string[] args)
        {
            string host = Path.Combine(Bin, "InstallUtil.exe");
            string dll = Path.Combine(Bin, "InstallHelper.dll");
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Root, "stubs", "windows.sh"),
                string.Join(" ", new[] { "mono", host }.Concat(args).Concat(new[] { dll }).Select(a => "\"" + a + "\"")));
            start.WorkingDirectory = Work;
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                Stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public string Stderr { get; private set; }

        /// <summary>The names in appfolder, files and folders, sorted.</summary>
        public string[] Left()
        {
            return Directory.GetFileSystemEntries(App).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Work, true);
        }
    }
}
