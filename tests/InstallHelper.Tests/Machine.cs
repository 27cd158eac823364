using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        static readonly string Root = FindRoot();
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

        /// <summary>The default settings that Install writes to the registry.</summary>
        public static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "Border Motion Enable", "1" }, { "Border Scroll Enable", "1" }, { "Corner Right Click Enable", "1" },
            { "Corner Right Click Position", "1" }, { "Double Tap Enable", "1" }, { "Double Tap Period", "8" },
            { "Drag Edge Lock Enable", "1" }, { "Drag Lock Use Entire Surface Enable", "0" }, { "Feature Border Size", "20" },
            { "Show systray icon", "0" }, { "Single Tap Enable", "1" }, { "Tap and Drag Enable", "1" },
            { "VersaPad Enable", "1" }, { "Rotation", "0" },
        };

        /// <summary>Lays all five version folders, each holding the dpinst stand-in.</summary>
        public void LayPackages()
        {
            string[] win8 = Package.Select(f => f.Replace("01009", "01011")).ToArray();
            foreach (string folder in new[] { "XP", "Win7/x86", "Win7/x64", "Win8/x86", "Win8/x64" })
            {
                Lay(folder, folder.StartsWith("Win8") ? win8 : Package);
                File.Copy(Path.Combine(Root, "stubs", "dpinst.exe"), App + folder + "/dpinst.exe", true);
            }
        }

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

        /// <summary>A file in the working folder, as "c:/install.txt" or "stubs.log".</summary>
        public string Read(string file)
        {
            return File.ReadAllText(Path.Combine(Work, file));
        }

        /// <summary>The string values of a LocalMachine key in the Mono registry that windows.sh sets up.</summary>
        public Dictionary<string, string> Registry(string key)
        {
            string values = Path.Combine(Work, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            return XDocument.Load(values).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
        }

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
