using System;
using Microsoft.Win32;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Copies SMBios values from the system HKCU registry to HKLM
    /// </summary>
    public class BSUtilityPublishDellSettings : BootstrapperUtilityAction
    {
        /// <summary>Default constructor.</summary>
        public BSUtilityPublishDellSettings() : base() { }

        /// <summary>
        /// Contructor with specified action ID.
        /// </summary>
        /// <param name="id">Sets the action's Id to this value</param>
        public BSUtilityPublishDellSettings(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// TypeId should return "PublishDellSettings" for all instances of this class.
        /// </summary>
        public override string TypeId
        {
            get { return "PublishDellSettings"; }
        }

        /// <summary>
        /// Copies the values from HKCU to HKLM; errors are ignored.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool Install()
        {
            // Every failure, including a missing key, a failed write or a value of an unexpected
            // type, is swallowed, so this action never stops the sequence.
            try
            {
                //*---------------------------------------------
                //*    Handle System Id & Mfg settings
                //*---------------------------------------------
                string dellSysInfoRegPath = @"SOFTWARE\Dell Computer Corporation\SysInfo";
                using (RegistryKey dellSysInfoRegKey = Registry.CurrentUser.OpenSubKey(dellSysInfoRegPath))
                if (dellSysInfoRegKey != null)
                {
                    // The cast throws if a value is stored as a non-string type, and that skips
                    // the remaining copies.
                    var sysId = (string)dellSysInfoRegKey.GetValue("SystemIdHex");
                    var regId = (string)dellSysInfoRegKey.GetValue("RegulatoryID");
                    var mfg = (string)dellSysInfoRegKey.GetValue("System Manufacturer");

                    if (sysId != null)
                    {
                        InvokeRegistry.RegistryWriteValue(InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, dellSysInfoRegPath, "SystemIdHex", sysId);
                    }

                    if (regId != null)
                    {
                        InvokeRegistry.RegistryWriteValue(InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, dellSysInfoRegPath, "RegulatoryID", regId);
                    }

                    if (mfg != null)
                    {
                        InvokeRegistry.RegistryWriteValue(InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, dellSysInfoRegPath, "System Manufacturer", mfg);
                    }

                    dellSysInfoRegKey.Close();
                }

                //*---------------------------------------------
                //*    Handle Windows Platform ID setting.
                //*---------------------------------------------
                string intelDellRegPath = @"Software\Intel\Wireless\DellCustom";
                using (RegistryKey intelDellRegKey = Registry.CurrentUser.OpenSubKey(intelDellRegPath))
                if (intelDellRegKey != null)
                {
                    var winPid = intelDellRegKey.GetValue("MSGID");

                    if (winPid != null)
                    {
                        // MSGID is expected to be a DWORD; any other registry type throws here and
                        // the value is not copied.
                        int pid = (int)winPid;
                        InvokeRegistry.RegistryWriteValue(InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, intelDellRegPath, "MSGID", pid);
                    }

                    intelDellRegKey.Close();
                }
            }
            catch (Exception ex)
            {
                string errMsg = ex.Message;
            }

            return true;
        }
    } // End of class
} // End of namespace
