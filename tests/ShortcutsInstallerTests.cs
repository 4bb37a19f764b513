using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using ShortcutsDemoApp;
using Xunit;
namespace ShortcutsDemoApp.Tests
{
    public class ShortcutsInstallerTests : IDisposable
    {
        public ShortcutsInstallerTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(root, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(root, false);
        }

        [Fact]
        public void InstallAddsEntriesAtNextIndex()
        {
            RegistryKey key2005 = MakeKeys(3);
            new ShortcutsInstaller().Install(new Hashtable());

            string dir = Path.GetDirectoryName(typeof(ShortcutsInstaller).Assembly.Location);
            Assert.Equal(Path.Combine(dir, "EasySqlTools.exe"), key2005.GetValue("ToolCmd3"));
            Assert.Equal(dir, key2005.GetValue("ToolDir3"));
            Assert.Equal(title, key2005.GetValue("ToolTitle3"));
            Assert.Equal(16, key2005.GetValue("ToolOpt3"));
            Assert.Equal(4, key2005.GetValue("ToolNumKeys"));
            Assert.Equal(Path.Combine(dir, "EasySqlTools.exe^"), Registry.CurrentUser.OpenSubKey(skey2k).GetValue(title));
        }

        [Fact]
        public void RollbackAfterFailedInstallRemovesEntries()
        {
            RegistryKey key2005 = MakeKeys(1);
            new ShortcutsInstaller().Install(new Hashtable());
            key2005.DeleteValue("ToolNumKeys");

            ShortcutsInstaller installer = new ShortcutsInstaller();
            Hashtable state = new Hashtable();
            Assert.ThrowsAny<Exception>(() => installer.Install(state));
            installer.Rollback(state);

            Assert.Equal(new[] { "ToolCmd0", "ToolDir0", "ToolOpt0", "ToolTitle0" }, Names(key2005));
            Assert.Equal(new[] { "Tool 0" }, Names(Registry.CurrentUser.OpenSubKey(skey2k)));
        }

        [Fact]
        public void UninstallRemovesOnlyTheToolsTitleEntries()
        {
            RegistryKey key2005 = MakeKeys(2);
            new ShortcutsInstaller().Install(new Hashtable());
            key2005.SetValue("Other", title);

            new ShortcutsInstaller().Uninstall(null);

            Assert.Equal(new[] { "Other", "ToolCmd0", "ToolCmd1", "ToolDir0", "ToolDir1", "ToolNumKeys", "ToolOpt0", "ToolOpt1", "ToolTitle0", "ToolTitle1" },
                Names(key2005));
            Assert.Equal(2, key2005.GetValue("ToolNumKeys"));
            Assert.Equal(new[] { "Tool 0", "Tool 1" }, Names(Registry.CurrentUser.OpenSubKey(skey2k)));
        }

        [Fact]
        public void InstallWithoutKeysWritesNothing()
        {
            new ShortcutsInstaller().Install(new Hashtable());

            Assert.Null(Registry.CurrentUser.OpenSubKey(root));
        }

        private static string[] Names(RegistryKey key)
        {
            string[] names = key.GetValueNames();
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        private static RegistryKey MakeKeys(int count)
        {
            RegistryKey key2005 = Registry.CurrentUser.CreateSubKey(skey2005);
            RegistryKey key2k = Registry.CurrentUser.CreateSubKey(skey2k);
            for (int i = 0; i < count; i++)
            {
                key2005.SetValue("ToolCmd" + i, "tool.exe");
                key2005.SetValue("ToolDir" + i, "tools");
                key2005.SetValue("ToolTitle" + i, "Tool " + i);
                key2005.SetValue("ToolOpt" + i, 0);
                key2k.SetValue("Tool " + i, "tool.exe");
            }
            key2005.SetValue("ToolNumKeys", count);
            return key2005;
        }

        private const string root = @"Software\Microsoft\Microsoft SQL Server";
        private const string skey2k = root + @"\80\Tools\SQLEW\External Tools";
        private const string skey2005 = root + @"\90\Tools\Shell\External Tools";
        private const string title = "Easy SQL Tools";
    }
}
