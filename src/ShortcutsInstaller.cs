/*
 * Registers an executable as an external tool in two per-user registry keys when the assembly is
 * installed, and removes those entries on uninstall or rollback. Each override calls the base
 * installer first and then runs the helpers for both keys: Install creates the entries, while
 * Uninstall and Rollback delete them. Each helper opens its key for writing and does nothing if
 * the key cannot be opened. One key holds a single value named after the tool title. The other
 * holds a numbered list of four values per tool plus a count, and deletion compacts that list
 * afterward.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
namespace ShortcutsDemoApp
{
    /// <summary>
    /// RunInstaller(true) lets installer utilities such as InstallUtil find this class and invoke
    /// its overrides.
    /// </summary>
    [RunInstaller(true)]
    public class ShortcutsInstaller : System.Configuration.Install.Installer
    {
        #region public overrides
        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);
            Create2005Keys();
            Create2kKeys();

      }

        public ShortcutsInstaller()
        {
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            Delete2005Keys();
            Delete2kKeys();

        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
            Delete2005Keys();
            Delete2kKeys();
        }

        #endregion public overrides

        #region private helper methods
        private void Create2kKeys()
        {
            // The registered command is the executable name inside the folder this assembly was
            // loaded from.
            string installDir =
				Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);

            RegistryKey rkey = null;
            try
            {
                // Any failure to open the key is swallowed and leaves rkey null.
                rkey = Registry.CurrentUser.OpenSubKey(skey2k, true);
            }
            catch
            {
            }

            // A using block over a null reference is legal in C#; Dispose is skipped, and the null
            // check below skips the write.
            using (rkey)
            if (rkey != null)
            {
                rkey.SetValue(_title,
					Path.Combine(installDir, _exeName + @"^"));
            }
        }

        private void Create2005Keys()
        {
            string installDir =			
				Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);

            RegistryKey rkey = null;
            try
            {
                rkey = Registry.CurrentUser.OpenSubKey(skey2005, true);
            }
            catch
            {
            }

            using (rkey)
            if (rkey != null)
            {
                // The current count is the index of the next slot: with ToolNumKeys 3, the tool is
                // written as ToolCmd3, ToolDir3, ToolTitle3 and ToolOpt3, and the count becomes 4.
                int toolnum = 
					int.Parse(rkey.GetValue("ToolNumKeys").ToString());
                rkey.SetValue(string.Format("ToolCmd{0}", toolnum),
					Path.Combine(installDir, _exeName));
                rkey.SetValue(string.Format("ToolDir{0}", toolnum), installDir);
                rkey.SetValue(string.Format("ToolTitle{0}", toolnum), _title);
                rkey.SetValue(string.Format("ToolOpt{0}", toolnum), 16);
                // Raising the count makes the new entry the last of the list.
                rkey.SetValue("ToolNumKeys", toolnum + 1);
            }
        }

        private void Delete2kKeys()
        {
            RegistryKey rkey = null;
            try
            {
                rkey = Registry.CurrentUser.OpenSubKey(skey2k, true);
            }
            catch
            {
            }

            using (rkey)
            if (rkey != null)
            {
                // Passing false means an absent value does not throw, so uninstalling after a
                // partial install still completes.
                rkey.DeleteValue(_title, false);
            }
        }

        private void Delete2005Keys()
        {
            RegistryKey rkey = null;
            try
            {
                rkey = Registry.CurrentUser.OpenSubKey(skey2005, true);
            }
            catch
            {
            }

            using (rkey)
            if (rkey != null)
            {
                string[] vnames = rkey.GetValueNames();
                int index = -1;
                int numKeys = -1;

                try
                {
                    // If the count can't be read or parsed, numKeys stays -1, so no decrement
                    // happens and the compaction loop below never runs.
                    numKeys = int.Parse(rkey.GetValue("ToolNumKeys").ToString());
                }
                catch
                {
                }
                // The original count bounds the compaction loop, since numKeys drops as matching
                // entries are removed.
                int oldNumKeys = numKeys;

                foreach (string tname in vnames)
                {
                    object o = rkey.GetValue(tname);
                    // Any value whose data equals the title matches; values already deleted
                    // earlier in this pass read back as null and are skipped.
                    if (o != null && o.ToString() == _title)
                    {
                        try
                        { //get tool number
                            // Only a name beginning with ToolTitle yields a number; for other
                            // matches int.Parse throws and the catch ignores them. A DeleteValue
                            // on a missing value also throws, which skips the count decrement for
                            // that entry.
                            index = int.Parse(tname.Replace("ToolTitle", string.Empty));
                            rkey.DeleteValue(string.Format("ToolCmd{0}", index));
                            rkey.DeleteValue(string.Format("ToolDir{0}", index));
                            rkey.DeleteValue(string.Format("ToolTitle{0}", index));
                            rkey.DeleteValue(string.Format("ToolOpt{0}", index));
                            if (numKeys > 0)
                            {
                                numKeys--;
                                rkey.SetValue("ToolNumKeys", numKeys);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                // Move later entries down into the gaps, so no tool is hidden from the menu.
                for (int i = 0, free = 0; i < oldNumKeys; i++)
                {
                    // With a count of 4 and slot 1 removed, slot 0 stays, slot 2 moves to 1 and
                    // slot 3 moves to 2, matching the new count of 3.
                    if (rkey.GetValue(string.Format("ToolTitle{0}", i)) != null)
                    {
                        foreach (string prefix in new string[] { "ToolCmd", "ToolDir", "ToolTitle", "ToolOpt" })
                        {
                            // Environment names are left unexpanded, so expandable strings are
                            // copied as stored, and the source value kind is reused when writing.
                            object value = rkey.GetValue(prefix + i, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                            if (i != free && value != null)
                            {
                                rkey.SetValue(prefix + free, value, rkey.GetValueKind(prefix + i));
                                rkey.DeleteValue(prefix + i);
                            }
                        }
                        // free advances only past occupied slots, so it never exceeds i.
                        free++;
                    }
                }
            }
        }
        #endregion private helper methods
        #region private members and constants
        private const string skey2k = @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\External Tools";
        private const string skey2005 = @"Software\Microsoft\Microsoft SQL Server\90\Tools\Shell\External Tools";
        private const string _title = @"Easy SQL Tools";
        private const string _exeName = @"EasySqlTools.exe";
        #endregion
    }
}
