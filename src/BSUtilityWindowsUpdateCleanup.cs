/*
 * Removes an installer's leftover files under the system drive's Intel\Wireless folder, as a
 * bootstrapper utility action of type CleanupWindowsUpdate. Install builds the paths, deletes two
 * data folders recursively and then two setup files. It then tries to remove the emptied folders
 * without recursion. Each delete swallows its own failure, and Install reports success regardless.
 */
using System;
using System.IO;
using Microsoft.Win32;

using System.Security.Principal;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    public class BSUtilityWindowsUpdateCleanup : BootstrapperUtilityAction
    {
        public BSUtilityWindowsUpdateCleanup() { }
        public BSUtilityWindowsUpdateCleanup(string id)
        {
            Id = id;
        }
        public override string TypeId { get { return "CleanupWindowsUpdate"; } }

        public override bool Install()
        {
            // With a system directory of C:\Windows\system32 this gives C:\, so the paths below
            // become C:\Intel and C:\Intel\Wireless.
            string pdrive = System.IO.Path.GetPathRoot(System.Environment.SystemDirectory);
            string DataFilePath = System.IO.Path.Combine(pdrive, "Intel");
            string BasePath = System.IO.Path.Combine(DataFilePath, "Wireless");
            if (System.IO.Directory.Exists(BasePath))
            {
                string DataPath = System.IO.Path.Combine(BasePath, "Data");
                string DataBTHSPath = System.IO.Path.Combine(BasePath, "Data_BTHS");

                AttemptDirectoryDeleteIgnoreError(DataBTHSPath, true);
                AttemptDirectoryDeleteIgnoreError(DataPath, true);
                AttemptFileDeleteIgnoreError(System.IO.Path.Combine(BasePath, "setup.xml"));
                AttemptFileDeleteIgnoreError(System.IO.Path.Combine(BasePath, "Setup.exe"));
                // Non-recursive, so Wireless is removed only if nothing else is left in it after
                // the deletes above.
                AttemptDirectoryDeleteIgnoreError(BasePath);
            }
            if (System.IO.Directory.Exists(DataFilePath))
            {
                // Also non-recursive, so the Intel folder stays whenever other content remains in
                // it.
                AttemptDirectoryDeleteIgnoreError(DataFilePath, false);
            }

            return true;
        }

        private void AttemptFileDeleteIgnoreError(string path)
        {
            try { System.IO.File.Delete(path); }
            catch { 
                //Exception ignored because we don't want uninstall to 
                //crash because of this operation
            }
        }


        private void AttemptDirectoryDeleteIgnoreError(string path, bool recursive = false)
        {
            try { System.IO.Directory.Delete(path, recursive); }
            catch
            {
                //Exception ignored because we don't want uninstall to 
                //crash because of this operation
            }
        }

    }
}
