using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
    /// <summary>
    /// Does InstallUtil's part for an installer assembly, since Mono's installutil.exe hands the
    /// installer no parameters:
    ///   InstallUtil.exe [/u] /name=value ... PATH/Assembly.dll
    /// Each public Installer type marked [RunInstaller(true)] is created and given an InstallContext
    /// holding every /name=value argument as given; then Install and Commit run with one state, or
    /// Uninstall with /u.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = false;
            string assemblyPath = null;
            InstallContext context = new InstallContext();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (arg == "/u")
                    uninstall = true;
                else if (equals > 0)
                    context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                else
                    assemblyPath = arg;
            }

            try
            {
                foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
                {
                    RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (!typeof(Installer).IsAssignableFrom(type) || type.IsAbstract || run == null || !run.RunInstaller)
                        continue;

                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    if (uninstall)
                    {
                        installer.Uninstall(null);
                    }
                    else
                    {
                        IDictionary state = new Hashtable();
                        installer.Install(state);
                        installer.Commit(state);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            return 0;
        }
    }
}
