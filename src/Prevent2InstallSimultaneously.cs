using System;
using System.Threading;
using System.Security.AccessControl;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    
    /// <summary>
    /// Helps to enforce the restriction that MWG installations can only run 1 at a time.
    /// The restriction comes from the fact that Windows Installer service can only service 1 installation at a time.
    /// </summary>
    public class Prevent2InstallSimultaneously
    {

        #region Static Methods

        /// <summary>
        /// Waits for the Windows Installer service to free up.
        /// </summary>
        /// <param name="maxWaitTime">Maximum time-span this function will loop waiting for
        /// the windows installer to complete.</param>
        /// <returns>True: <paramref name="maxWaitTime"/> not expired. False: <paramref name="maxWaitTime"/> expired.</returns>
        public static bool WaitForInstallerServiceToBeFree(TimeSpan maxWaitTime)
        {
            try
            {
                // Windows Installer holds this mutex while an installation runs. Synchronize
                // rights are enough to wait on it. If the mutex does not exist, nothing is
                // installing and the method returns true.
                Mutex installerMutex = Mutex.OpenExisting("Global\\_MSIExecute", MutexRights.Synchronize);
                bool retVal = installerMutex.WaitOne(maxWaitTime, false);
                if (retVal)
                {
                    // The mutex is released at once, because acquiring it only confirms that the
                    // installer has let it go.
                    installerMutex.ReleaseMutex();
                }
                installerMutex.Dispose();
                return retVal;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                //nothing to wait for.
            }
            catch (ObjectDisposedException)
            {
                //swallow. What else could possibly be done?
            }
            return true;
        }//end: WaitForInstallerServiceToBeFree()

        #endregion

    }//end: class
}//end: namespace
