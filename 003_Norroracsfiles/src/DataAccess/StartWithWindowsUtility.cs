/*
 * Turns starting at user sign-in on or off by writing or removing a value under the current user's
 * Run registry key, ignoring any failure.
 */
using System;
using Microsoft.Win32;

namespace NorroRa.DataAccess
{
    public static class StartWithWindowsUtility
    {
        public static void SetStartWithWindows(bool startWithWindows)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (startWithWindows)
                    {
                        // The path is quoted so that a path containing spaces is read as one
                        // executable.
                        rk.SetValue("norrora", "\"" + Environment.ProcessPath + "\"");
                    }
                    else
                    {
                        // False means a missing value is not an error.
                        rk.DeleteValue("norrora", false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
