/*
 * Reads, writes and deletes named values under HKEY_CURRENT_USER at a path built from location,
 * which falls back to GlobalClass.registryLoc, plus an optional inFolder subkey. Every method
 * swallows exceptions, so a failed set or delete does nothing and a failed get returns null.
 */
using Microsoft.Win32;

namespace PelviRio
{
    class WinRegistry
    {
        public static void SetRegistryKey(string name, object value, string location = null, string inFolder = null)
        {
            try
            {
                if (location == null)
                {
                    location = GlobalClass.registryLoc;
                }

                // For example, location "A" with inFolder "B" gives the key path "A\B"; a null or
                // empty inFolder leaves the path unchanged.
                if (inFolder != null && inFolder != "")
                {
                    location += "\\" + inFolder;
                }

                // The key is opened for writing first and is created only when it is missing;
                // CreateSubKey also creates any missing parent keys.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(location, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(location);
                }

                rk.SetValue(name, value);
            }
            catch { }
        }

        public static object GetRegistryKey(string name, string location = null, string inFolder = null)
        {
            object o = null;

            try
            {
                if (location == null)
                {
                    location = GlobalClass.registryLoc;
                }

                if (inFolder != null && inFolder != "")
                {
                    location += "\\" + inFolder;
                }

                // A missing key makes OpenSubKey return null, so GetValue throws and o stays null;
                // a missing value also yields null.
                o = Registry.CurrentUser.OpenSubKey(location).GetValue(name);
            }
            catch { }

            return o;
        }

        /// <summary>
        /// Here location and inFolder have no default values, but passing null for location still
        /// falls back to registryLoc.
        /// </summary>
        public static void DeleteRegistryKey(string name, string location, string inFolder)
        {
            try
            {
                if (location == null)
                {
                    location = GlobalClass.registryLoc;
                }

                if (inFolder != null && inFolder != "")
                {
                    location += "\\" + inFolder;
                }

                RegistryKey rk = Registry.CurrentUser.OpenSubKey(location, true);
                // A missing key is skipped; a missing value makes DeleteValue throw, and the catch
                // swallows that.
                if (rk != null)
                {
                    rk.DeleteValue(name);
                }
            }
            catch { }
        }
    }
}
