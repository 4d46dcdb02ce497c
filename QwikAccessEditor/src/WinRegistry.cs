/*
 * Reads, writes and deletes named values under a subkey of the current user's registry hive. Each
 * method builds the same path: the given location, or GlobalClass.registryLoc when location is
 * null, with inFolder appended after a backslash when it is non-empty. Every exception is
 * swallowed, so callers get no error signal, and a failed read returns null.
 */
using Microsoft.Win32;
using System;

namespace QwikAccessEditor
{

    class WinRegistry
    {

        public static void SetRegistryKey(string name, object value, string location, string inFolder)
        {
            try
            {
                if (location == null) location = GlobalClass.registryLoc;
                if (inFolder != null && inFolder != "") location = location + @"\" + inFolder;
                // The key is opened writable, and a missing subkey is created, so the first write
                // to a new path succeeds.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(location, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(location);
                }
                key.SetValue(name, value); // where value is an Object type
            }
            catch
            {
            }
        }
        public static object GetRegistryKey(string name, string location, string inFolder)
        {
            object keyValue = null;
            try
            {
                if (location == null) location = GlobalClass.registryLoc;
                if (inFolder != null && inFolder != "") location = location + @"\" + inFolder;
                RegistryKey key = Registry.CurrentUser.OpenSubKey(location);
                // A missing subkey leaves key null, so GetValue throws and the catch returns null,
                // the same result as a missing value name.
                keyValue = key.GetValue(name); // where keyValue is an Object type
            }
            catch
            {
            }
            return keyValue;
        }
        public static void DeleteRegistryKey(string name, string location, string inFolder)
        {
            try
            {
                if (location == null) location = GlobalClass.registryLoc;
                if (inFolder != null && inFolder != "") location = location + @"\" + inFolder;
                RegistryKey key = Registry.CurrentUser.OpenSubKey(location, true);
                if (key != null)
                {
                    // Deleting a value name that does not exist throws, and the catch ignores it.
                    key.DeleteValue(name);
                }
            }
            catch
            {
            }
        }

    }


}
