// Stand-in for InstallUtil's /u, since Mono's installutil calls Install where it is asked to uninstall.
// "InstallUtil.exe /u ASSEMBLY" runs Uninstall(null) on each [RunInstaller(true)] installer that the
// assembly exports, as InstallUtil does when no saved state is kept.
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
namespace InstallUtil
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "/u")
            {
                Console.Error.WriteLine("usage: InstallUtil.exe /u ASSEMBLY");
                return 1;
            }
            foreach (Type type in Assembly.LoadFrom(args[1]).GetExportedTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (typeof(Installer).IsAssignableFrom(type) && run != null && run.RunInstaller)
                {
                    Console.WriteLine("Uninstalling {0}", type.FullName);
                    ((Installer)Activator.CreateInstance(type)).Uninstall(null);
                }
            }
            return 0;
        }
    }
}
