using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Raw advapi32 access, used where the 64-bit registry view must be forced from a 32-bit
    /// process.
    /// </summary>
    public class InvokeRegistry
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCreateKey(UIntPtr hKey, string lpSubKey, out UIntPtr phkResult);

        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00001,
            SetValue = 0x00002,
            CreateSubKey = 0x00004,
            EnumerateSubKeys = 0x00008,
            Notify = 0x00010,
            CreateLink = 0x00020,
            WOW64_32Key = 0x00200,
            WOW64_64Key = 0x00100,
            WOW64_Res = 0x00300,
            Read = 0x20019,
            Write = 0x20006,
            Execute = 0x20019,
            AllAccess = 0xF003F
        }
        [Flags]
        public enum RegOption
        {
            NonVolatile = 0x0,
            Volatile = 0x1,
            CreateLink = 0x2,
            BackupRestore = 0x4,
            OpenLink = 0x8
        }
        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }
        /// <summary>
        /// Predefined hive handle values. They are cast to UIntPtr when passed as the key handle.
        /// </summary>
        public enum RegHive : long
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, int Reserved, string lpClass, RegOption dwOptions,
            RegSAM samDesired, UIntPtr lpSecurityAttributes, out UIntPtr phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Creates a string value in the registry. If the specified key doesn't exist it will be created.
        /// If the value already exists it will be overwriten. If the value can not be created, it will
        /// fail silently. It is important that you call this routine only under an elevated SID (Administrator)
        /// because it will silently fail if executed otherwise.
        /// </summary>
        /// <param name="hive">The registry hive you are going to use. Usually HKEY_LOCAL_MACHINE is used.</param>
        /// <param name="key">The destination key which will contain the value.</param>
        /// <param name="name">The name of the new value to create.</param>
        /// <param name="value">A string containing the value.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool RegistryWriteValue(RegHive hive, string key, string name, string value)
        {
            UIntPtr hk = UIntPtr.Zero;
            RegResult res;
            bool succeeded = false;

            const int ERROR_SUCCESS = 0;
            try
            {
                // WOW64_64Key makes the write land in the 64-bit view even when this process runs
                // as 32-bit.
                if (RegCreateKeyEx((UIntPtr)(ulong)hive, key, 0, null, RegOption.NonVolatile, RegSAM.WOW64_64Key | RegSAM.AllAccess, UIntPtr.Zero, out hk, out res) == ERROR_SUCCESS)
                {
                    // Byte count for UTF-16 text including the terminator. Example: "abc" gives 2
                    // * (3 + 1) = 8.
                    Int32 sz = 2 * (value.Length + 1);
                    if (RegSetValueEx(hk, name, 0, RegistryValueKind.String, value, sz) == ERROR_SUCCESS)
                        succeeded = true;
                }
            }
            finally
            {
                if (hk != UIntPtr.Zero)
                {
                    RegCloseKey(hk);
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Creates a integer value in the registry. If the specified key doesn't exist it will be created.
        /// If the value already exists it will be overwriten. If the value can not be created, it will
        /// fail silently. It is important that you call this routine only under an elevated SID (Administrator)
        /// because it will silently fail if executed otherwise. The value created is a DWORD in the registry.
        /// </summary>
        /// <param name="hive">The registry hive you are going to use. Usually HKEY_LOCAL_MACHINE is used.</param>
        /// <param name="key">The destination key which will contain the value.</param>
        /// <param name="name">The name of the new value to create.</param>
        /// <param name="value">A int containing the value.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool RegistryWriteValue(RegHive hive, string key, string name, int value)
        {
            UIntPtr hk = UIntPtr.Zero;
            RegResult res;
            bool succeeded = false;

            const int ERROR_SUCCESS = 0;
            try
            {
                if (RegCreateKeyEx((UIntPtr)(ulong)hive, key, 0, null, RegOption.NonVolatile, RegSAM.WOW64_64Key | RegSAM.AllAccess, UIntPtr.Zero, out hk, out res) == ERROR_SUCCESS)
                {
                    IntPtr data = IntPtr.Zero;
                    Int32 sz = Marshal.SizeOf(typeof(int));
                    data = Marshal.AllocHGlobal(sz);
                    Marshal.WriteInt32(data, value);
                    if (RegSetValueEx(hk, name, 0, RegistryValueKind.DWord, data, sz) == ERROR_SUCCESS)
                        succeeded = true;
                    Marshal.FreeHGlobal(data);
                }
            }
            finally
            {
                if (hk != UIntPtr.Zero)
                {
                    RegCloseKey(hk);
                }
            }

            return succeeded;
        }

        [DllImport("advapi32.dll", EntryPoint = "RegSetValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegSetValueEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, int Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPWStr)] string lpData, int cbData);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint RegSetValueEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, int Reserved, RegistryValueKind dwType, [In] IntPtr lpData, int cbData);


        [DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyExW", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        internal static extern int RegDeleteKeyEx(
            UIntPtr hKey,
            [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey,
            int samDesired,
            int Reserved);

        /// <summary>
        /// Returns null on success and also when the key is absent (code 2). Any other code comes
        /// back as a Win32Exception rather than being thrown. A null or empty key throws.
        /// </summary>
        public static Exception RegistryDeleteKey(RegHive hive, string key)
        {
            Exception retExcept = null;

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            int ret = RegDeleteKeyEx((UIntPtr)(ulong)hive, key, (int)(RegSAM.WOW64_64Key | RegSAM.AllAccess), 0);

            switch (ret)
            {
                case 0:
                    // success
                    retExcept = null;
                    break;
                case 2:
                    retExcept = null;	// key didn't exist
                    break;
                default:
                    retExcept = new Win32Exception(ret);
                    break;
            }
            return retExcept;
        }

        /// <summary>
        /// Every failure is returned, including a missing subkey, which shows up as
        /// NullReferenceException from the null key.
        /// </summary>
        public static Exception RegistryDeleteValue(RegistryKey hive, string subkeyPath, string valueName)
        {
            try
            {
                using (RegistryKey key = hive.OpenSubKey(subkeyPath, true))
                {
                    key.DeleteValue(valueName);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Retrieves the required registry value, or null if it can't be read.
        /// </summary>
        /// <param name="hive">The registry hive you are going to use. Usually HKEY_LOCAL_MACHINE is used.</param>
        /// <param name="subkeyPath">The path from where to retrieve the value</param>
        /// <param name="valueName">The name of the value to retrieve</param>
        public static object GetRegistryValue(RegistryKey hive, string subkeyPath, string valueName)
        {
            object ret = null;
            
            try
            {
                // The key is opened for writing, so a caller without write access gets null even
                // when the value could be read.
                using (RegistryKey key = hive.OpenSubKey(subkeyPath, true))
                {
                    ret = key.GetValue(valueName, null);
                }
                return ret;
            }
            catch (Exception) { return null;}
        }
    }
}
