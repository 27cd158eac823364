/*
 * Custom install and uninstall actions for a setup whose files sit in the folder named by the
 * appfolder context parameter. Install picks one OS-and-bitness subfolder of that folder and
 * copies its driver files up into the folder itself. It then writes default settings and a Run
 * entry under HKLM, registers an extension DLL with regsvr32, and runs the setup executable from
 * the folder. Finally it deletes the subfolders and the copied driver files. Uninstall stops the
 * tray process, deletes the known driver files and subfolders, and unregisters and deletes the
 * extension DLL. Both methods rebuild their paths from appfolder and share no fields; failures go
 * to a text file at the root of C:, and only Install rethrows.
 */
using System;
using System.Collections;
using System.Configuration.Install;        // For Installer class and InstallContext.
using System.Runtime.InteropServices;       // For CharSet and DllImport.
using Microsoft.Win32;
using System.IO;							// For Reading and Writing files to disk
using System.Security.Cryptography;
using System.Security;
using System.Security.Permissions;
using System.Collections.Specialized;       // For NameValueCollection et. al.

namespace InstallHelper
{
    /// <summary>
    /// RunInstaller(true) lets installer tools that scan the assembly find this class and call its
    /// Install and Uninstall overrides.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class InstallerClass : Installer
    {
        /// <summary>
        /// Native call that opens the named subkey under hKey, or creates it if it is missing. It
        /// returns 0 on success, puts the key handle in phkResult, and reports in lpdwDisposition
        /// whether the key was created or opened. The 64-bit branch of Install uses it together
        /// with RegSetValueEx and RegCloseKey.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int RegCreateKeyEx(uint hKey, string lpSubKey,
       int Reserved, string lpClass, int dwOptions, int samDesired,
       ref int lpSecurityAttributes, ref uint phkResult, ref int lpdwDisposition);

        // variant using [MarshalAs(UnmanagedType.LPStr)] requires that the charset data type
        // matches the default charset of the method being called.  Otherwise only the
        // first char is passed as a string.
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegSetValueEx(uint hKey,
            [MarshalAs(UnmanagedType.LPStr)] string lpValueName, int Reserved,
            RegistryValueKind dwType,
            [MarshalAs(UnmanagedType.LPStr)] string lpData, int cbData);

        /// <summary>
        /// Opens a key that already exists, without creating it. On success it returns 0 and puts
        /// the handle in hkResult. Install uses it on the machine Run key, which is expected to be
        /// present.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(uint hKey, string subKey, int ulOptions, int samDesired, ref uint hkResult);

        /// <summary>
        /// Releases a handle returned by RegCreateKeyEx or RegOpenKeyEx. Install calls it after
        /// writing the values.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(uint hKey);

        public InstallerClass()
        {
            AfterInstall += new InstallEventHandler(this.InstallerClass_AfterInstall);
            BeforeUninstall += new InstallEventHandler(this.InstallerClass_BeforeUninstall);
        }

        private void InstallerClass_AfterInstall(object sender, InstallEventArgs e)
        {
        }
        private void InitializeComponent()
        {
        }
        /// <summary>
        /// Removal path. It finishes the base uninstall and then Commit, so those run before any
        /// file is touched. It then stops the tray process and deletes the per-OS files, folders
        /// and root copies in a fixed order: each folder comes after its files, and each parent
        /// folder after its children. Last it unregisters and deletes the extension DLL and the
        /// log. Any exception in the deletion block stops the remaining steps and is written to a
        /// file, but it is not rethrown, so the uninstall itself still completes.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Commit(savedState);

            // Every path is appfolder with a name appended directly, so appfolder must end with a
            // separator: "C:\App\" gives "C:\App\ievp.sys", while "C:\App" would give
            // "C:\Appievp.sys". These lines sit outside the try, so a missing parameter throws a
            // NullReferenceException out of Uninstall without reaching the log file.
            string mainApp = Context.Parameters["appfolder"].ToString() + "VersaPadSysTray.exe";
            string mainDll = Context.Parameters["appfolder"].ToString() + "VersaPadCplExt.dll";
            string mainINF = Context.Parameters["appfolder"].ToString() + "ievp.inf";
            string mainSys = Context.Parameters["appfolder"].ToString() + "ievp.sys";
            string mainSys2 = Context.Parameters["appfolder"].ToString() + "i8042prt.sys";
            string mainSys3 = Context.Parameters["appfolder"].ToString() + "mouclass.sys";
            string mainDll2 = Context.Parameters["appfolder"].ToString() + "WdfCoInstaller01009.dll";
            string mainDll3 = Context.Parameters["appfolder"].ToString() + "WdfCoInstaller01011.dll";
            string mainExe = Context.Parameters["appfolder"].ToString() + "dpinst.exe";
            string mainCat = Context.Parameters["appfolder"].ToString() + "ievp.cat";
            // Per-OS copies live in subfolders XP, Win7\x86, Win7\x64, Win8\x86 and Win8\x64, each
            // holding the same kinds of files. For example, appfolder "C:\App\" gives
            // "C:\App\XP\ievp.sys" for this one.
            string XPsys = Context.Parameters["appfolder"].ToString() + "XP\\ievp.sys";
            string XPINF = Context.Parameters["appfolder"].ToString() + "XP\\ievp.inf";
            string XPDLL = Context.Parameters["appfolder"].ToString() + "XP\\VersaPadCplExt.dll";
            string W7sys = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.sys";
            string W7INF = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.inf";
            string W7DLL = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\VersaPadCplExt.dll";
            string W7sys64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.sys";
            string W7INF64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.inf";
            string W7DLL64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\VersaPadCplExt.dll";
            string W8sys = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.sys";
            string W8INF = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.inf";
            string W8DLL = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\VersaPadCplExt.dll";
            string W8sys64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.sys";
            string W8INF64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.inf";
            string W8DLL64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\VersaPadCplExt.dll";
            string XPsys2 = Context.Parameters["appfolder"].ToString() + "XP\\i8042prt.sys";
            string W7sys2 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\i8042prt.sys";
            string W7sys264 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\i8042prt.sys";
            string W8sys2 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\i8042prt.sys";
            string W8sys264 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\i8042prt.sys";
            string XPsys3 = Context.Parameters["appfolder"].ToString() + "XP\\mouclass.sys";
            string W7sys364 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\mouclass.sys";
            string W7sys332 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\mouclass.sys";
            string W8sys364 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\mouclass.sys";
            string W8sys332 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\mouclass.sys";
            string XPDLL2 = Context.Parameters["appfolder"].ToString() + "XP\\WdfCoInstaller01009.dll";
            string W7DLL2 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\WdfCoInstaller01009.dll";
            string W7DLL264 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\WdfCoInstaller01009.dll";
            // The Win8 folders hold the co-installer DLL with the 01011 name, while the XP and
            // Win7 folders hold the 01009 name. The same split shows in mainDll3 versus mainDll2
            // at the root.
            string W8DLL2 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\WdfCoInstaller01011.dll";
            string W8DLL3 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\WdfCoInstaller01011.dll";
            string XPexe = Context.Parameters["appfolder"].ToString() + "XP\\dpinst.exe";
            string W7exe = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\dpinst.exe";
            string W7exe64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\dpinst.exe";
            string W8exe = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\dpinst.exe";
            string W8exe64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\dpinst.exe";
            string XPCat = Context.Parameters["appfolder"].ToString() + "XP\\ievp.cat";
            string W7Cat = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.cat";
            string W7Cat64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.cat";
            string W8Cat = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.cat";
            string W8Cat64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.cat";

            try
            {
                // The tray process is stopped before any deletion. GetProcessesByName takes the
                // name without ".exe" and returns an empty array when nothing matches, so the loop
                // then does nothing.
                var VersaPadTray = System.Diagnostics.Process.GetProcessesByName("VersaPadSysTray");
                foreach (var trayProcess in VersaPadTray)
                {
                    trayProcess.Kill();
                    trayProcess.Close();
                }

                // Each delete is guarded by File.Exists, so a file that was never copied, or was
                // already removed by Install's cleanup, is skipped rather than causing an error.
                if (File.Exists(XPsys))
                {
                    File.Delete(XPsys);
                }
                if (File.Exists(XPDLL))
                {
                    File.Delete(XPDLL);
                }
                if (File.Exists(XPINF))
                {
                    File.Delete(XPINF);
                }
                if (File.Exists(XPDLL2))
                {
                    File.Delete(XPDLL2);
                }
                if (File.Exists(XPexe))
                {
                    File.Delete(XPexe);
                }
                if (File.Exists(XPsys2))
                {
                    File.Delete(XPsys2);
                }
                if (File.Exists(XPsys3))
                {
                    File.Delete(XPsys3);
                }
                if (File.Exists(XPCat))
                {
                    File.Delete(XPCat);
                }
                // Directory.Delete without the recursive flag needs an empty folder, which is why
                // the folder comes after its files. If anything else is left in it, an IOException
                // jumps to the catch and skips every later step, including the DLL unregistration.
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "XP"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "XP");
                }
                if (File.Exists(W7sys64))
                {
                    File.Delete(W7sys64);
                }
                if (File.Exists(W7DLL64))
                {
                    File.Delete(W7DLL64);
                }
                if (File.Exists(W7INF64))
                {
                    File.Delete(W7INF64);
                }
                if (File.Exists(W7sys264))
                {
                    File.Delete(W7sys264);
                }
                if (File.Exists(W7sys364))
                {
                    File.Delete(W7sys364);
                }
                if (File.Exists(W7DLL264))
                {
                    File.Delete(W7DLL264);
                }
                if (File.Exists(W7exe64))
                {
                    File.Delete(W7exe64);
                }
                if (File.Exists(W7Cat64))
                {
                    File.Delete(W7Cat64);
                }
                // The Win7 x64 files and folder go first, then x86, and only then the Win7 parent,
                // because the parent can be deleted only once both children are gone.
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x64"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x64");
                }
                if (File.Exists(W7sys))
                {
                    File.Delete(W7sys);
                }
                if (File.Exists(W7DLL))
                {
                    File.Delete(W7DLL);
                }
                if (File.Exists(W7INF))
                {
                    File.Delete(W7INF);
                }
                if (File.Exists(W7sys2))
                {
                    File.Delete(W7sys2);
                }
                if (File.Exists(W7sys332))
                {
                    File.Delete(W7sys332);
                }
                if (File.Exists(W7DLL2))
                {
                    File.Delete(W7DLL2);
                }
                if (File.Exists(W7exe))
                {
                    File.Delete(W7exe);
                }
                if (File.Exists(W7Cat))
                {
                    File.Delete(W7Cat);
                }
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x86"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x86");
                }
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7");
                }
                // These are the flattened copies that Install's copy step placed in appfolder
                // itself. Install's own cleanup normally removes them already; the File.Exists
                // guards keep this a no-op in that case.
                if (File.Exists(mainSys2))
                {
                    File.Delete(mainSys2);
                }
                if (File.Exists(mainSys3))
                {
                    File.Delete(mainSys3);
                }
                if (File.Exists(mainINF))
                {
                    File.Delete(mainINF);
                }
                if (File.Exists(mainSys))
                {
                    File.Delete(mainSys);
                }
                if (File.Exists(mainDll2))
                {
                    File.Delete(mainDll2);
                }
                if (File.Exists(mainDll3))
                {
                    File.Delete(mainDll3);
                }
                if (File.Exists(mainExe))
                {
                    File.Delete(mainExe);
                }

                // VersionString has the form "Microsoft Windows NT 5.1.2600 Service Pack 3", so a
                // "5.1" substring marks this branch. The assignment leaves mainCat on the root
                // catalog path, which is also its value for every other version.
                var OSVersionString = System.Environment.OSVersion.VersionString;
                if (OSVersionString.Contains("5.1"))
                {
                    mainCat = Context.Parameters["appfolder"].ToString() + "ievp.cat";
                }
                if (File.Exists(mainCat))
                {
                    File.Delete(mainCat);

                }
                // The control panel extension is unregistered with regsvr32 /u before it is deleted.
                if (File.Exists(mainDll))
                {
                    // regsvr32 runs with /s to suppress its dialogs, and the DLL path is quoted so
                    // spaces in appfolder survive. WaitForExit makes the File.Delete below run
                    // only after regsvr32 has finished with the file.
                    System.Diagnostics.Process regsvrProcess = new System.Diagnostics.Process();
                    regsvrProcess.StartInfo.FileName = "regsvr32.exe";
                    regsvrProcess.StartInfo.Arguments = "/u /s \"" + mainDll + "\"";
                    regsvrProcess.StartInfo.UseShellExecute = false;
                    regsvrProcess.StartInfo.CreateNoWindow = true;
                    regsvrProcess.Start();
                    regsvrProcess.WaitForExit();
                    regsvrProcess.Close();
                    File.Delete(mainDll);

                }
                // The log file is removed last, so if any earlier step throws it stays on disk.
                string mainLog = Context.Parameters["appfolder"].ToString() + "\\log.txt";
                if (File.Exists(mainLog))
                {
                    File.Delete(mainLog);
                }
            }
            catch (Exception e)
            {
                System.IO.TextWriter tw2 = new System.IO.StreamWriter("c:\\uninstall.txt");
                tw2.Write(e.Message);
                tw2.Write(e.InnerException);
                tw2.Flush();
                tw2.Close();
            }
        }

        private void InstallerClass_BeforeUninstall(object sender, InstallEventArgs args)
        {
        }
        /// <summary>
        /// Calling base raises the AfterInstall event, which reaches the handler subscribed in the
        /// constructor.
        /// </summary>
        protected override void OnAfterInstall(IDictionary stateSaver)
        {
            base.OnAfterInstall(stateSaver);
        }

        /// <summary>
        /// Install path. The base install runs first and the tray process is stopped. Then exactly
        /// one OS branch copies its subfolder's files into appfolder and sets resultsPathDriver,
        /// which later selects the registry method and the setup arguments. After that come the
        /// registry writes, registration of the extension DLL from the root, the run of the setup
        /// executable from the root, and deletion of the subfolders and root copies. The tray
        /// executable and the registered DLL stay in place.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // This kill loop sits outside the try, so an exception thrown while stopping the
            // process leaves Install without being written to install.txt.
            var VersaPadTray = System.Diagnostics.Process.GetProcessesByName("VersaPadSysTray");
            foreach (var trayProcess in VersaPadTray)
            {
                trayProcess.Kill();
                trayProcess.Close();
            }


            try
            {
                // Stays empty when no OS branch matches. Then no files are copied, the managed
                // registry branch runs, and the setup executable gets the non-XP arguments.
                string resultsPathDriver = "";
                // mainApp is never copied or deleted here; its path is only written to the Run key
                // so the tray program starts at logon.
                string mainApp = Context.Parameters["appfolder"].ToString() + "VersaPadSysTray.exe";
                string mainDll = Context.Parameters["appfolder"].ToString() + "VersaPadCplExt.dll";
                string mainINF = Context.Parameters["appfolder"].ToString() + "ievp.inf";
                string mainSys = Context.Parameters["appfolder"].ToString() + "ievp.sys";
                string mainSys2 = Context.Parameters["appfolder"].ToString() + "i8042prt.sys";
                string mainSys3 = Context.Parameters["appfolder"].ToString() + "mouclass.sys";
                string mainDll2 = Context.Parameters["appfolder"].ToString() + "WdfCoInstaller01009.dll";
                string mainDll3 = Context.Parameters["appfolder"].ToString() + "WdfCoInstaller01011.dll";
                string mainExe = Context.Parameters["appfolder"].ToString() + "dpinst.exe";
                string mainCat = Context.Parameters["appfolder"].ToString() + "ievp.cat";
                // Subfolder sources for the copy step and targets for the cleanup, built the same
                // way as in Uninstall: appfolder "C:\App\" gives "C:\App\Win7\x64\ievp.sys" for
                // W7sys64.
                string XPsys = Context.Parameters["appfolder"].ToString() + "XP\\ievp.sys";
                string XPINF = Context.Parameters["appfolder"].ToString() + "XP\\ievp.inf";
                string XPDLL = Context.Parameters["appfolder"].ToString() + "XP\\VersaPadCplExt.dll";
                string W7sys = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.sys";
                string W7INF = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.inf";
                string W7DLL = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\VersaPadCplExt.dll";
                string W7sys64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.sys";
                string W7INF64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.inf";
                string W7DLL64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\VersaPadCplExt.dll";
                string W8sys = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.sys";
                string W8INF = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.inf";
                string W8DLL = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\VersaPadCplExt.dll";
                string W8sys64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.sys";
                string W8INF64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.inf";
                string W8DLL64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\VersaPadCplExt.dll";
                string XPsys2 = Context.Parameters["appfolder"].ToString() + "XP\\i8042prt.sys";
                string W7sys2 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\i8042prt.sys";
                string W7sys264 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\i8042prt.sys";
                string W8sys2 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\i8042prt.sys";
                string W8sys264 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\i8042prt.sys";
                string XPsys3 = Context.Parameters["appfolder"].ToString() + "XP\\mouclass.sys";
                string W7sys364 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\mouclass.sys";
                string W7sys332 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\mouclass.sys";
                string W8sys364 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\mouclass.sys";
                string W8sys332 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\mouclass.sys";
                string XPDLL2 = Context.Parameters["appfolder"].ToString() + "XP\\WdfCoInstaller01009.dll";
                string W7DLL2 = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\WdfCoInstaller01009.dll";
                string W7DLL264 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\WdfCoInstaller01009.dll";
                string W8DLL2 = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\WdfCoInstaller01011.dll";
                string W8DLL3 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\WdfCoInstaller01011.dll";
                string XPexe = Context.Parameters["appfolder"].ToString() + "XP\\dpinst.exe";
                string W7exe = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\dpinst.exe";
                string W7exe64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\dpinst.exe";
                string W8exe = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\dpinst.exe";
                string W8exe64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\dpinst.exe";
                string XPCat = Context.Parameters["appfolder"].ToString() + "XP\\ievp.cat";
                string W7Cat = Context.Parameters["appfolder"].ToString() + "Win7\\x86\\ievp.cat";
                string W7Cat64 = Context.Parameters["appfolder"].ToString() + "Win7\\x64\\ievp.cat";
                string W8Cat = Context.Parameters["appfolder"].ToString() + "Win8\\x86\\ievp.cat";
                string W8Cat64 = Context.Parameters["appfolder"].ToString() + "Win8\\x64\\ievp.cat";

                #region Win8
                // Bitness is decided by whether "c:\Program Files (x86)" exists. On a 6.2 system
                // without that folder, resultsPathDriver becomes "W832bit" and the Win8\x86 files
                // are copied up. The branches are separate ifs, so if more than one matched, the
                // last one would set resultsPathDriver and its copies would overwrite the earlier
                // ones.
                if ((System.Environment.OSVersion.VersionString.Contains("6.2")) && (!Directory.Exists("c:\\Program Files (x86)")))
                {
                    resultsPathDriver = "W832bit";

                    // Each copy overwrites any existing root file, because the third argument is
                    // true. A missing source is skipped silently, so an incomplete subfolder
                    // leaves that root file absent or as it was before.
                    if (System.IO.File.Exists(W8DLL))
                        System.IO.File.Copy(W8DLL, mainDll, true);
                    if (System.IO.File.Exists(W8INF))
                        System.IO.File.Copy(W8INF, mainINF, true);
                    if (System.IO.File.Exists(W8sys))
                        System.IO.File.Copy(W8sys, mainSys, true);
                    if (System.IO.File.Exists(W8exe))
                        System.IO.File.Copy(W8exe, mainExe, true);
                    // The Win8 co-installer goes to mainDll3, while the Win7 and XP branches fill
                    // mainDll2. The cleanup below deletes both.
                    if (System.IO.File.Exists(W8DLL2))
                        System.IO.File.Copy(W8DLL2, mainDll3, true);
                    if (System.IO.File.Exists(W8Cat))
                        System.IO.File.Copy(W8Cat, mainCat, true);

                }
                // Same copy set as the 32-bit Win8 branch, but taken from Win8\x64 and marked
                // "W864bit", which later routes the registry writes through the native calls.
                if ((System.Environment.OSVersion.VersionString.Contains("6.2")) && (Directory.Exists("c:\\Program Files (x86)")))
                {
                    resultsPathDriver = "W864bit";

                    if (System.IO.File.Exists(W8DLL64))
                        System.IO.File.Copy(W8DLL64, mainDll, true);
                    if (System.IO.File.Exists(W8INF64))
                        System.IO.File.Copy(W8INF64, mainINF, true);
                    if (System.IO.File.Exists(W8sys64))
                        System.IO.File.Copy(W8sys64, mainSys, true);
                    if (System.IO.File.Exists(W8exe64))
                        System.IO.File.Copy(W8exe64, mainExe, true);
                    if (System.IO.File.Exists(W8DLL3))
                        System.IO.File.Copy(W8DLL3, mainDll3, true);
                    if (System.IO.File.Exists(W8Cat64))
                        System.IO.File.Copy(W8Cat64, mainCat, true);

                }
                #endregion
                #region Win7
                // A version string containing "6.1" selects the Win7 folders. This branch and the
                // next fill mainDll2 with the 01009 co-installer rather than mainDll3.
                if ((System.Environment.OSVersion.VersionString.Contains("6.1")) && (!Directory.Exists("c:\\Program Files (x86)")))
                {
                    resultsPathDriver = "W732bit";

                    if (System.IO.File.Exists(W7DLL))
                        System.IO.File.Copy(W7DLL, mainDll, true);
                    if (System.IO.File.Exists(W7INF))
                        System.IO.File.Copy(W7INF, mainINF, true);
                    if (System.IO.File.Exists(W7sys))
                        System.IO.File.Copy(W7sys, mainSys, true);
                    if (System.IO.File.Exists(W7exe))
                        System.IO.File.Copy(W7exe, mainExe, true);
                    if (System.IO.File.Exists(W7DLL2))
                        System.IO.File.Copy(W7DLL2, mainDll2, true);
                    if (System.IO.File.Exists(W7Cat))
                        System.IO.File.Copy(W7Cat, mainCat, true);

                }
                // "W764bit" is one of the two values that select the native registry path, and it
                // also triggers the extra cleanup block at the end of Install.
                if ((System.Environment.OSVersion.VersionString.Contains("6.1")) && (Directory.Exists("c:\\Program Files (x86)")))
                {
                    resultsPathDriver = "W764bit";

                    if (System.IO.File.Exists(W7DLL64))
                        System.IO.File.Copy(W7DLL64, mainDll, true);
                    if (System.IO.File.Exists(W7INF64))
                        System.IO.File.Copy(W7INF64, mainINF, true);
                    if (System.IO.File.Exists(W7sys64))
                        System.IO.File.Copy(W7sys64, mainSys, true);
                    if (System.IO.File.Exists(W7exe64))
                        System.IO.File.Copy(W7exe64, mainExe, true);
                    if (System.IO.File.Exists(W7DLL264))
                        System.IO.File.Copy(W7DLL264, mainDll2, true);
                    if (System.IO.File.Exists(W7Cat64))
                        System.IO.File.Copy(W7Cat64, mainCat, true);

                }
                #endregion
                #region XP
                // The XP branch ignores bitness and is the only one that also copies the two extra
                // .sys files into the root. Its "XP" mark adds the /lm switch to the setup
                // arguments.
                if ((System.Environment.OSVersion.VersionString.Contains("5.1")))
                {
                    resultsPathDriver = "XP";
                    // mainCat already holds this exact path from its declaration, so the XP
                    // catalog is copied to the same root file as in the other branches.
                    mainCat = Context.Parameters["appfolder"].ToString() + "ievp.cat";
                    if (System.IO.File.Exists(XPDLL))
                        System.IO.File.Copy(XPDLL, mainDll, true);
                    if (System.IO.File.Exists(XPINF))
                        System.IO.File.Copy(XPINF, mainINF, true);
                    if (System.IO.File.Exists(XPsys))
                        System.IO.File.Copy(XPsys, mainSys, true);
                    if (System.IO.File.Exists(XPsys2))
                        System.IO.File.Copy(XPsys2, mainSys2, true);
                    if (System.IO.File.Exists(XPsys3))
                        System.IO.File.Copy(XPsys3, mainSys3, true);
                    if (System.IO.File.Exists(XPexe))
                        System.IO.File.Copy(XPexe, mainExe, true);
                    if (System.IO.File.Exists(XPDLL2))
                        System.IO.File.Copy(XPDLL2, mainDll2, true);
                    if (System.IO.File.Exists(XPCat))
                        System.IO.File.Copy(XPCat, mainCat, true);

                }
                #endregion
                #region Versapad installation
                // Waits two seconds between the copy step and the registry writes.
                System.Threading.Thread.Sleep(2000);
                // Both 64-bit marks write the settings and the Run entry through the advapi32
                // imports. Every other value of resultsPathDriver, including the empty string,
                // uses the managed Registry class in the else branch.
                if (("W764bit" == resultsPathDriver) || ("W864bit" == resultsPathDriver))//64bit
                {
                    // phkSettings receives the handle from RegCreateKeyEx. lpSecurityAttributes
                    // and lpdwDisposition are only there because the import needs ref arguments.
                    // status is reused for the later RegOpenKeyEx call.
                    uint phkSettings = 0x00;
                    int lpdwDisposition = 0;
                    int lpSecurityAttributes = 0;
                    int status = 0;
                    uint HKEY_LOCAL_MACHINE = 0x80000002;

                    // 0x80000002 is the predefined HKEY_LOCAL_MACHINE handle and 0x000F003F
                    // requests full access. On success, status is 0 and phkSettings holds the
                    // opened or newly created key.
                    status = RegCreateKeyEx(HKEY_LOCAL_MACHINE, "SOFTWARE\\Garvoria Electronics\\Versapad", 0, null, 0x00000000, 0x000F003F, ref lpSecurityAttributes, ref phkSettings, ref lpdwDisposition);
                    // Settings are written only if the key was created or opened; otherwise this
                    // block is skipped and the code goes straight on to the Run key.
                    if (status == 0)
                    {
                        // Values go out as ANSI strings, so cbData is the character count plus one
                        // byte for the terminator: "1" needs 1 + 1 = 2 bytes.
                        RegSetValueEx(phkSettings, "Border Motion Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Border Scroll Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Corner Right Click Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Corner Right Click Position", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Double Tap Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Double Tap Period", 0, RegistryValueKind.String, "8", 1 + 1);
                        RegSetValueEx(phkSettings, "Drag Edge Lock Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Drag Lock Use Entire Surface Enable", 0, RegistryValueKind.String, "0", 1 + 1);
                        // "20" has two characters, so cbData is 2 + 1 = 3 bytes.
                        RegSetValueEx(phkSettings, "Feature Border Size", 0, RegistryValueKind.String, "20", 2 + 1);
                        RegSetValueEx(phkSettings, "Show systray icon", 0, RegistryValueKind.String, "0", 1 + 1);
                        RegSetValueEx(phkSettings, "Single Tap Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "Tap and Drag Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        RegSetValueEx(phkSettings, "VersaPad Enable", 0, RegistryValueKind.String, "1", 1 + 1);
                        // These 14 names and values match the 14 written by the managed branch, so
                        // both routes leave the same defaults.
                        RegSetValueEx(phkSettings, "Rotation", 0, RegistryValueKind.String, "0", 1 + 1);

                        RegCloseKey(phkSettings);
                        RegCloseKey(HKEY_LOCAL_MACHINE);
                    }


                    // The machine Run key lists programs that Windows starts at every user logon.
                    // Adding mainApp there is what makes the tray program start later, since
                    // Install never launches it itself.
                    uint phkRun = 0x00;
                    // This uses the same full-access mask as the create call above. RegOpenKeyEx
                    // fails rather than creating the key if it is missing, and the value is then
                    // not written.
                    status = RegOpenKeyEx(HKEY_LOCAL_MACHINE, "Software\\Microsoft\\Windows\\CurrentVersion\\Run", 0, 0x000F003F, ref phkRun);
                    if (status == 0)
                    {
                        // cbData follows the same rule as above: for a 26-character
                        // appfolder-plus-exe path it is 27, covering the characters and the
                        // terminator.
                        RegSetValueEx(phkRun, "VersaPadSysTrayIcon", 0, RegistryValueKind.String, mainApp, mainApp.Length + 1);
                        RegCloseKey(phkRun);
                        RegCloseKey(HKEY_LOCAL_MACHINE);
                    }
                }
                else
                {
                    // Opened writable because true is passed. OpenSubKey returns null when the key
                    // is missing, and the SetValue call then throws into the catch, which logs and
                    // rethrows.
                    RegistryKey RunKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    RunKey.SetValue("VersaPadSysTrayIcon", mainApp);
                    RunKey.Close();

                    // CreateSubKey opens the key if it already exists, so a reinstall overwrites
                    // the stored settings with these defaults. Registry names are
                    // case-insensitive, so this path and the one in the native branch address the
                    // same key despite the different capitalisation.
                    RegistryKey baseRegKey = Registry.LocalMachine.CreateSubKey("Software\\Garvoria Electronics\\VersaPad");
                    if (baseRegKey != null)
                    {
                        baseRegKey.SetValue("Border Motion Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Border Scroll Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Corner Right Click Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Corner Right Click Position", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Double Tap Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Double Tap Period", "8", RegistryValueKind.String);
                        baseRegKey.SetValue("Drag Edge Lock Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Drag Lock Use Entire Surface Enable", "0", RegistryValueKind.String);
                        baseRegKey.SetValue("Feature Border Size", "20", RegistryValueKind.String);
                        baseRegKey.SetValue("Show systray icon", "0", RegistryValueKind.String);
                        baseRegKey.SetValue("Single Tap Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Tap and Drag Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("VersaPad Enable", "1", RegistryValueKind.String);
                        baseRegKey.SetValue("Rotation", "0", RegistryValueKind.String);
                    }
                    baseRegKey.Close();
                }
                // Waits one second after the registry writes, before the extension DLL is
                // registered.
                System.Threading.Thread.Sleep(1000);
                // The DLL is registered from the root copy made by the OS branch. Uninstall
                // unregisters it from the same root path, so mainDll must never be in the cleanup
                // list below.
                string procArgs = "/s \"" + mainDll + "\"";
                System.Diagnostics.Process regsvrProcess = new System.Diagnostics.Process();
                regsvrProcess.StartInfo.FileName = "regsvr32.exe";
                regsvrProcess.StartInfo.Arguments = procArgs;
                regsvrProcess.StartInfo.UseShellExecute = false;
                regsvrProcess.StartInfo.CreateNoWindow = true;
                regsvrProcess.StartInfo.RedirectStandardOutput = true;
                regsvrProcess.Start();
                // WaitForExit makes the registration finish before the setup executable starts.
                regsvrProcess.WaitForExit();
                regsvrProcess.Close();
                #endregion
                #region Versapad driver installation
                // procArgs is reused: an "XP" mark adds /lm to the switches, and every other mark,
                // including the empty string, gets " /a /f /sw".
                if (resultsPathDriver.Contains("XP"))
                    procArgs = " /a /f /lm /sw";
                else
                    procArgs = " /a /f /sw";

                System.Diagnostics.Process dpinstProcess = new System.Diagnostics.Process();
                // The executable is started from appfolder itself, so the copy step must have
                // placed it there. Process.Start throws a Win32Exception if it is absent, which
                // ends in the catch.
                dpinstProcess.StartInfo.FileName = (Context.Parameters["appfolder"].ToString() + "dpinst.exe");
                dpinstProcess.StartInfo.Arguments = procArgs;
                dpinstProcess.StartInfo.UseShellExecute = false;
                dpinstProcess.StartInfo.CreateNoWindow = true;
                dpinstProcess.StartInfo.RedirectStandardOutput = true;
                dpinstProcess.Start();
                dpinstProcess.WaitForExit();
                dpinstProcess.Close();



                // Cleanup starts once the setup executable has exited. For each OS folder the
                // files are deleted first, then the architecture subfolder, then the parent,
                // because a non-recursive Directory.Delete throws on any folder that is not empty.
                if (System.IO.File.Exists(W8sys64))
                    System.IO.File.Delete(W8sys64);
                if (System.IO.File.Exists(W8DLL64))
                    System.IO.File.Delete(W8DLL64);
                if (System.IO.File.Exists(W8INF64))
                    System.IO.File.Delete(W8INF64);
                if (System.IO.File.Exists(W8sys264))
                    System.IO.File.Delete(W8sys264);
                if (System.IO.File.Exists(W8sys364))
                    System.IO.File.Delete(W8sys364);
                if (System.IO.File.Exists(W8DLL3))
                    System.IO.File.Delete(W8DLL3);
                if (System.IO.File.Exists(W8exe64))
                    System.IO.File.Delete(W8exe64);
                if (System.IO.File.Exists(W8Cat64))
                    System.IO.File.Delete(W8Cat64);
                // If the Win8\x64 folder still holds a file not named above, Directory.Delete
                // throws and the rest of the cleanup is skipped. The exception is then logged and
                // rethrown.
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win8\\x64"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win8\\x64");
                }
                if (System.IO.File.Exists(W8sys))
                    System.IO.File.Delete(W8sys);
                if (System.IO.File.Exists(W8DLL))
                    System.IO.File.Delete(W8DLL);
                if (System.IO.File.Exists(W8INF))
                    System.IO.File.Delete(W8INF);
                if (System.IO.File.Exists(W8sys2))
                    System.IO.File.Delete(W8sys2);
                if (System.IO.File.Exists(W8sys332))
                    System.IO.File.Delete(W8sys332);
                if (System.IO.File.Exists(W8DLL2))
                    System.IO.File.Delete(W8DLL2);
                if (System.IO.File.Exists(W8exe))
                    System.IO.File.Delete(W8exe);
                if (System.IO.File.Exists(W8Cat))
                    System.IO.File.Delete(W8Cat);
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win8\\x86"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win8\\x86");
                }
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win8"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win8");
                }
                // The XP files have no architecture split, so a single folder removal follows
                // them.
                if (System.IO.File.Exists(XPsys))
                    System.IO.File.Delete(XPsys);
                if (System.IO.File.Exists(XPDLL))
                    System.IO.File.Delete(XPDLL);
                if (System.IO.File.Exists(XPINF))
                    System.IO.File.Delete(XPINF);
                if (System.IO.File.Exists(XPDLL2))
                    System.IO.File.Delete(XPDLL2);
                if (System.IO.File.Exists(XPexe))
                    System.IO.File.Delete(XPexe);
                if (System.IO.File.Exists(XPsys2))
                    System.IO.File.Delete(XPsys2);
                if (System.IO.File.Exists(XPsys3))
                    System.IO.File.Delete(XPsys3);
                if (System.IO.File.Exists(XPCat))
                    System.IO.File.Delete(XPCat);
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "XP"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "XP");
                }
                // Win7 is handled the same way as Win8: x64, then x86, then the Win7 parent.
                if (System.IO.File.Exists(W7sys64))
                    System.IO.File.Delete(W7sys64);
                if (System.IO.File.Exists(W7DLL64))
                    System.IO.File.Delete(W7DLL64);
                if (System.IO.File.Exists(W7INF64))
                    System.IO.File.Delete(W7INF64);
                if (System.IO.File.Exists(W7sys264))
                    System.IO.File.Delete(W7sys264);
                if (System.IO.File.Exists(W7sys364))
                    System.IO.File.Delete(W7sys364);
                if (System.IO.File.Exists(W7DLL264))
                    System.IO.File.Delete(W7DLL264);
                if (System.IO.File.Exists(W7exe64))
                    System.IO.File.Delete(W7exe64);
                if (System.IO.File.Exists(W7Cat64))
                    System.IO.File.Delete(W7Cat64);
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x64"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x64");
                }
                if (System.IO.File.Exists(W7sys))
                    System.IO.File.Delete(W7sys);
                if (System.IO.File.Exists(W7DLL))
                    System.IO.File.Delete(W7DLL);
                if (System.IO.File.Exists(W7INF))
                    System.IO.File.Delete(W7INF);
                if (System.IO.File.Exists(W7sys2))
                    System.IO.File.Delete(W7sys2);
                if (System.IO.File.Exists(W7sys332))
                    System.IO.File.Delete(W7sys332);
                if (System.IO.File.Exists(W7DLL2))
                    System.IO.File.Delete(W7DLL2);
                if (System.IO.File.Exists(W7exe))
                    System.IO.File.Delete(W7exe);
                if (System.IO.File.Exists(W7Cat))
                    System.IO.File.Delete(W7Cat);
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x86"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x86");
                }
                if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7"))
                {
                    Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7");
                }
                // The root copies are removed after the setup executable has run. mainApp and
                // mainDll are left out, so the tray program and the registered extension DLL
                // remain in appfolder after install.
                if (System.IO.File.Exists(mainSys2))
                    System.IO.File.Delete(mainSys2);
                if (System.IO.File.Exists(mainSys3))
                    System.IO.File.Delete(mainSys3);
                if (System.IO.File.Exists(mainINF))
                    System.IO.File.Delete(mainINF);
                if (System.IO.File.Exists(mainSys))
                    System.IO.File.Delete(mainSys);
                if (System.IO.File.Exists(mainDll2))
                    System.IO.File.Delete(mainDll2);
                if (System.IO.File.Exists(mainDll3))
                    System.IO.File.Delete(mainDll3);
                if (System.IO.File.Exists(mainExe))
                    System.IO.File.Delete(mainExe);
                if (System.IO.File.Exists(mainCat))
                    System.IO.File.Delete(mainCat);

                // When the mark contains "W764", the whole XP, Win7 and root deletion runs again.
                // Each call is guarded by File.Exists or Directory.Exists, so anything already
                // removed above is skipped.
                if (resultsPathDriver.Contains("W764"))
                {
                    if (System.IO.File.Exists(XPsys))
                        System.IO.File.Delete(XPsys);
                    if (System.IO.File.Exists(XPDLL))
                        System.IO.File.Delete(XPDLL);
                    if (System.IO.File.Exists(XPINF))
                        System.IO.File.Delete(XPINF);
                    if (System.IO.File.Exists(XPDLL2))
                        System.IO.File.Delete(XPDLL2);
                    if (System.IO.File.Exists(XPexe))
                        System.IO.File.Delete(XPexe);
                    if (System.IO.File.Exists(XPsys2))
                        System.IO.File.Delete(XPsys2);
                    if (System.IO.File.Exists(XPsys3))
                        System.IO.File.Delete(XPsys3);
                    if (System.IO.File.Exists(XPCat))
                        System.IO.File.Delete(XPCat);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "XP"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "XP");
                    }
                    if (System.IO.File.Exists(W7sys64))
                        System.IO.File.Delete(W7sys64);
                    if (System.IO.File.Exists(W7DLL64))
                        System.IO.File.Delete(W7DLL64);
                    if (System.IO.File.Exists(W7INF64))
                        System.IO.File.Delete(W7INF64);
                    if (System.IO.File.Exists(W7sys264))
                        System.IO.File.Delete(W7sys264);
                    if (System.IO.File.Exists(W7sys364))
                        System.IO.File.Delete(W7sys364);
                    if (System.IO.File.Exists(W7DLL264))
                        System.IO.File.Delete(W7DLL264);
                    if (System.IO.File.Exists(W7exe64))
                        System.IO.File.Delete(W7exe64);
                    if (System.IO.File.Exists(W7Cat64))
                        System.IO.File.Delete(W7Cat64);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x64"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x64");
                    }
                    if (System.IO.File.Exists(W7sys))
                        System.IO.File.Delete(W7sys);
                    if (System.IO.File.Exists(W7DLL))
                        System.IO.File.Delete(W7DLL);
                    if (System.IO.File.Exists(W7INF))
                        System.IO.File.Delete(W7INF);
                    if (System.IO.File.Exists(W7sys2))
                        System.IO.File.Delete(W7sys2);
                    if (System.IO.File.Exists(W7sys332))
                        System.IO.File.Delete(W7sys332);
                    if (System.IO.File.Exists(W7DLL2))
                        System.IO.File.Delete(W7DLL2);
                    if (System.IO.File.Exists(W7exe))
                        System.IO.File.Delete(W7exe);
                    if (System.IO.File.Exists(W7Cat))
                        System.IO.File.Delete(W7Cat);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x86"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x86");
                    }
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7");
                    }
                    if (System.IO.File.Exists(mainSys2))
                        System.IO.File.Delete(mainSys2);
                    if (System.IO.File.Exists(mainSys3))
                        System.IO.File.Delete(mainSys3);
                    if (System.IO.File.Exists(mainINF))
                        System.IO.File.Delete(mainINF);
                    if (System.IO.File.Exists(mainSys))
                        System.IO.File.Delete(mainSys);
                    if (System.IO.File.Exists(mainDll2))
                        System.IO.File.Delete(mainDll2);
                    if (System.IO.File.Exists(mainExe))
                        System.IO.File.Delete(mainExe);
                    if (System.IO.File.Exists(mainCat))
                        System.IO.File.Delete(mainCat);
                }
                // For an XP install the same guarded deletion sequence runs again. Files and
                // folders already gone are skipped without error.
                if (resultsPathDriver.Contains("XP"))
                {
                    if (System.IO.File.Exists(XPsys))
                        System.IO.File.Delete(XPsys);
                    if (System.IO.File.Exists(XPDLL))
                        System.IO.File.Delete(XPDLL);
                    if (System.IO.File.Exists(XPINF))
                        System.IO.File.Delete(XPINF);
                    if (System.IO.File.Exists(XPDLL2))
                        System.IO.File.Delete(XPDLL2);
                    if (System.IO.File.Exists(XPexe))
                        System.IO.File.Delete(XPexe);
                    if (System.IO.File.Exists(XPsys2))
                        System.IO.File.Delete(XPsys2);
                    if (System.IO.File.Exists(XPsys3))
                        System.IO.File.Delete(XPsys3);
                    if (System.IO.File.Exists(XPCat))
                        System.IO.File.Delete(XPCat);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "XP"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "XP");
                    }
                    if (System.IO.File.Exists(W7sys64))
                        System.IO.File.Delete(W7sys64);
                    if (System.IO.File.Exists(W7DLL64))
                        System.IO.File.Delete(W7DLL64);
                    if (System.IO.File.Exists(W7INF64))
                        System.IO.File.Delete(W7INF64);
                    if (System.IO.File.Exists(W7sys264))
                        System.IO.File.Delete(W7sys264);
                    if (System.IO.File.Exists(W7sys364))
                        System.IO.File.Delete(W7sys364);
                    if (System.IO.File.Exists(W7DLL264))
                        System.IO.File.Delete(W7DLL264);
                    if (System.IO.File.Exists(W7exe64))
                        System.IO.File.Delete(W7exe64);
                    if (System.IO.File.Exists(W7Cat64))
                        System.IO.File.Delete(W7Cat64);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x64"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x64");
                    }
                    if (System.IO.File.Exists(W7sys))
                        System.IO.File.Delete(W7sys);
                    if (System.IO.File.Exists(W7DLL))
                        System.IO.File.Delete(W7DLL);
                    if (System.IO.File.Exists(W7INF))
                        System.IO.File.Delete(W7INF);
                    if (System.IO.File.Exists(W7sys2))
                        System.IO.File.Delete(W7sys2);
                    if (System.IO.File.Exists(W7sys332))
                        System.IO.File.Delete(W7sys332);
                    if (System.IO.File.Exists(W7DLL2))
                        System.IO.File.Delete(W7DLL2);
                    if (System.IO.File.Exists(W7exe))
                        System.IO.File.Delete(W7exe);
                    if (System.IO.File.Exists(W7Cat))
                        System.IO.File.Delete(W7Cat);
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7\\x86"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7\\x86");
                    }
                    if (Directory.Exists(Context.Parameters["appfolder"].ToString() + "Win7"))
                    {
                        Directory.Delete(Context.Parameters["appfolder"].ToString() + "Win7");
                    }
                    if (System.IO.File.Exists(mainSys2))
                        System.IO.File.Delete(mainSys2);
                    if (System.IO.File.Exists(mainSys3))
                        System.IO.File.Delete(mainSys3);
                    if (System.IO.File.Exists(mainINF))
                        System.IO.File.Delete(mainINF);
                    if (System.IO.File.Exists(mainSys))
                        System.IO.File.Delete(mainSys);
                    if (System.IO.File.Exists(mainDll2))
                        System.IO.File.Delete(mainDll2);
                    if (System.IO.File.Exists(mainExe))
                        System.IO.File.Delete(mainExe);
                    if (System.IO.File.Exists(mainCat))
                        System.IO.File.Delete(mainCat);
                }
                #endregion
            }
            catch (Exception e)
            {
                // Every failure inside the try ends here. The exception is written to a fixed file
                // at the root of C: and then thrown on, so the installer reports the failure.
                // The file is overwritten on each failure.
                System.IO.TextWriter tw2 = new System.IO.StreamWriter("c:\\install.txt");
                // Message, stack trace and inner exception go on separate lines; WriteLine with a
                // null InnerException writes just an empty line.
                tw2.WriteLine(e.Message);
                tw2.WriteLine(e.StackTrace);
                tw2.WriteLine(e.InnerException);
                tw2.Flush();
                tw2.Close();
                throw;
            }
        }
    }
}
