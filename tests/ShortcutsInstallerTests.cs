/*
 * Tests ShortcutsInstaller against the real current-user registry. The constructor and Dispose
 * each delete the whole SQL Server tree, so every test starts and ends with no such keys. Each
 * test fills in fake External Tools menus with MakeKeys, runs Install, Rollback or Uninstall, and
 * then checks the values by name.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Xunit;
namespace ShortcutsDemoApp.Tests
{
    public class ShortcutsInstallerTests : IDisposable
    {
        public ShortcutsInstallerTests()
        {
            // Passing false means no exception is thrown when the tree is absent, as on a first
            // run.
            Registry.CurrentUser.DeleteSubKeyTree(root, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(root, false);
        }

        [Fact]
        public void InstallAddsEntriesAtNextIndex()
        {
            // Entries 0 to 2 already exist, so Install should write at index 3 and raise
            // ToolNumKeys from 3 to 4.
            MakeKeys(3);
            new ShortcutsInstaller().Install(new Hashtable());

            string dir = Path.GetDirectoryName(typeof(ShortcutsInstaller).Assembly.Location);
            Assert.Equal(Path.Combine(dir, "EasySqlTools.exe"), Key2005().GetValue("ToolCmd3"));
            Assert.Equal(dir, Key2005().GetValue("ToolDir3"));
            Assert.Equal(title, Key2005().GetValue("ToolTitle3"));
            Assert.Equal(16, Key2005().GetValue("ToolOpt3"));
            Assert.Equal(4, Key2005().GetValue("ToolNumKeys"));
            // The 2000 menu stores the tool under its title, and the command ends in a caret.
            Assert.Equal(Path.Combine(dir, "EasySqlTools.exe^"), Registry.CurrentUser.OpenSubKey(skey2k).GetValue(title));
        }

        [Fact]
        public void RollbackAfterFailedInstallRemovesEntries()
        {
            // The first Install adds index 1 and sets ToolNumKeys to 2. Deleting that count then
            // makes the second Install throw.
            MakeKeys(1);
            new ShortcutsInstaller().Install(new Hashtable());
            Key2005().DeleteValue("ToolNumKeys");

            ShortcutsInstaller installer = new ShortcutsInstaller();
            Hashtable state = new Hashtable();
            Assert.ThrowsAny<Exception>(() => installer.Install(state));
            installer.Rollback(state);

            // Only index 0 is left after Rollback, so the index 1 entries written by the earlier
            // Install are gone too, and ToolNumKeys stays absent.
            Assert.Equal(new[] { "ToolCmd0", "ToolDir0", "ToolOpt0", "ToolTitle0" }, Names(Key2005()));
            Assert.Equal(new[] { "Tool 0" }, Names(Registry.CurrentUser.OpenSubKey(skey2k)));
        }

        [Fact]
        public void UninstallRemovesOnlyTheToolsTitleEntries()
        {
            // Two installs over 2 entries write the tool at indexes 2 and 3, giving a count of 4.
            // Renaming title 3 leaves index 2 as the only ToolTitle holding the title, and "Other"
            // holds it under a name that is not a ToolTitle.
            MakeKeys(2);
            new ShortcutsInstaller().Install(new Hashtable());
            new ShortcutsInstaller().Install(new Hashtable());
            Key2005().SetValue("ToolTitle3", "Tool 3");
            Key2005().SetValue("Other", title);

            // Uninstall should drop index 2 and move index 3 down into it. This yields a count of
            // 3 and title 2 "Tool 3", keeps "Other", and removes the title value from the 2000
            // menu.
            new ShortcutsInstaller().Uninstall(null);

            Assert.Equal(new[] { "Other", "ToolCmd0", "ToolCmd1", "ToolCmd2", "ToolDir0", "ToolDir1", "ToolDir2", "ToolNumKeys", "ToolOpt0", "ToolOpt1", "ToolOpt2", "ToolTitle0", "ToolTitle1", "ToolTitle2" },
                Names(Key2005()));
            Assert.Equal(3, Key2005().GetValue("ToolNumKeys"));
            Assert.Equal("Tool 3", Key2005().GetValue("ToolTitle2"));
            Assert.Equal(new[] { "Tool 0", "Tool 1" }, Names(Registry.CurrentUser.OpenSubKey(skey2k)));
        }

        [Fact]
        public void InstallWithoutKeysWritesNothing()
        {
            new ShortcutsInstaller().Install(new Hashtable());

            // With no existing menus, Install must not create the keys at all.
            Assert.Null(Registry.CurrentUser.OpenSubKey(root));
        }

        private static string[] Names(RegistryKey key)
        {
            string[] names = key.GetValueNames();
            // GetValueNames gives no promised order, so the names are sorted ordinally before the
            // tests compare them with fixed arrays.
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        private static RegistryKey Key2005()
        {
            // Opened writable so tests can set and delete values through it.
            return Registry.CurrentUser.OpenSubKey(skey2005, true);
        }

        private static void MakeKeys(int count)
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
            // Sets the count the installer reads to find the next free index.
            key2005.SetValue("ToolNumKeys", count);
        }

        private const string root = @"Software\Microsoft\Microsoft SQL Server";
        private const string skey2k = root + @"\80\Tools\SQLEW\External Tools";
        private const string skey2005 = root + @"\90\Tools\Shell\External Tools";
        private const string title = "Easy SQL Tools";
    }
}
