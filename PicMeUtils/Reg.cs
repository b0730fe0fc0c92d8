using System;
using Microsoft.Win32;

namespace PicMeUtils
{
    /// <summary>
    /// Settings kept under HKLM Software\Valdazo\PicMe, the key RestService reads too.
    /// </summary>
    public static class Reg
    {
        internal const string AppKey = @"Software\Valdazo\PicMe";

        /// <summary>
        /// The named value as an int, 0 when the key or the value is missing.
        /// </summary>
        public static int GetAppRegInt(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppKey, false))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? 0 : Convert.ToInt32(value);
            }
        }
    }
}
