// Stand-in for SQL Server 2005 Management Studio and SQL Server 2000 Query Analyzer, which don't run
// here: it writes and lists their External Tools menus in the keys that the installer opens.
using System;
using Microsoft.Win32;
namespace SqlTools
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "setup")
            {
                int count = args.Length > 1 ? int.Parse(args[1]) : 0;
                using (RegistryKey rkey = Registry.CurrentUser.CreateSubKey(skey2005))
                {
                    for (int i = 0; i < count; i++)
                    {
                        rkey.SetValue(string.Format("ToolCmd{0}", i), string.Format("tool{0}.exe", i));
                        rkey.SetValue(string.Format("ToolDir{0}", i), "tools");
                        rkey.SetValue(string.Format("ToolTitle{0}", i), string.Format("Tool {0}", i));
                        rkey.SetValue(string.Format("ToolOpt{0}", i), 0);
                    }
                    if (args.Length > 1)
                    {
                        rkey.SetValue("ToolNumKeys", count);
                    }
                    else
                    {
                        rkey.DeleteValue("ToolNumKeys", false);
                    }
                }
                using (RegistryKey rkey = Registry.CurrentUser.CreateSubKey(skey2k))
                {
                    for (int i = 0; i < count; i++)
                    {
                        rkey.SetValue(string.Format("Tool {0}", i), string.Format("tool{0}.exe", i));
                    }
                }
                return;
            }
            foreach (string skey in new string[] { skey2005, skey2k })
            {
                Console.WriteLine(skey);
                using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(skey))
                {
                    string[] names = rkey == null ? new string[0] : rkey.GetValueNames();
                    Array.Sort(names, StringComparer.Ordinal);
                    foreach (string name in names)
                    {
                        Console.WriteLine("    {0} = {1}", name, rkey.GetValue(name));
                    }
                }
            }
        }

        private const string skey2k = @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\External Tools";
        private const string skey2005 = @"Software\Microsoft\Microsoft SQL Server\90\Tools\Shell\External Tools";
    }
}
