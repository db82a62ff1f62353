/*
 * Static helpers that validate an install path and that find, stop and run external processes.
 * SimpleProcessExecution starts a process on a worker thread, blocks the caller until that thread
 * ends, and turns the outcome into a boolean plus an error message.
 */
namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    using System;
    using System.IO;
    using System.Security;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Diagnostics;
    using System.Security.Principal;
    using System.Linq;

    static class Tools
    {
         /// <summary>
         /// Highest 7-bit ASCII code; any character above it makes a path invalid.
         /// </summary>
         private static uint MAX_ASCII_NUMBER = 127 ;

        /// <summary>
        /// Returns false for null or empty input, for characters the platform rejects in paths, for
        /// any non-ASCII character, and for a semicolon. Example: C:\Apps\Tool is valid, while
        /// C:\Apps;D:\Tool and C:\Café are not.
        /// </summary>
        public static bool IsValidInstallPath(string installPath)
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(installPath))
            {
                isValid = false;
            }
            else if (PathContainsInvalidChars(installPath))
            {
                isValid = false;
            }
            else if (installPath.Contains(';'))
                isValid = false;
            return isValid;
        }

        private static bool PathContainsInvalidChars(string installPath)
        {
            foreach (char invalidChar in Path.GetInvalidPathChars())
            {
                string c = invalidChar.ToString();
                if (installPath.Contains(c))
                {
                    return true;
                }
            }
            // This second pass rejects anything outside 7-bit ASCII, for example 'é' with code
            // 233.
            foreach (char ch in installPath.ToCharArray())
            {
                if (ch > MAX_ASCII_NUMBER)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The name is matched as GetProcessesByName expects, without path or extension. The
        /// Process objects are disposed right away, and the array length is still valid after that.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var p in processes)
            {
                p.Dispose();
            }

            return (processes.Length > 0);
        }

        /// <summary>
        /// For each match, asks the main window to close, then kills the process without waiting
        /// for that request, and waits up to one second for it to exit. Errors on one process are
        /// swallowed so the remaining ones are still handled.
        /// </summary>
        public static void SimpleProcessTermination(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (var p in processes)
            {
                try
                {
                   p.CloseMainWindow();
                   p.Kill();
                   p.WaitForExit(1000);
                }
                catch { }
                p.Dispose();
            }
        }

        /// <summary>
        /// Runs a process in a separate thread and waits for that thread to finish.
        /// </summary>
        /// <param name="exeCommand">The process to start</param>
        /// <param name="exeParams">process parameters</param>
        /// <param name="errMessage">returns global error message if occurs</param>
        /// <param name="waitForExit">whether to wait for the process to exit</param>
        /// <param name="timeout">time in milliseconds to wait for the process to exit; by default no limit</param>
        public static bool SimpleProcessExecution(string exeCommand, string exeParams, out string errMessage, bool waitForExit=false, int timeout=Timeout.Infinite)
        {
            int procExitCode = 0;
            bool procTimeout = false;
            string procErrMessage = string.Empty;
            errMessage = string.Empty;

            // The process runs on a background thread that the caller joins at once, so the call
            // is synchronous. The captured locals that thread writes are read only after Join.
            var t = new Thread(delegate()
            {
                var startInfo = new ProcessStartInfo(exeCommand.Replace("/", "\\"), exeParams);
                // The working directory is exeCommand minus its file name; for example,
                // C:\Tools\setup.exe gives C:\Tools\, and a bare setup.exe gives an empty string.
                startInfo.WorkingDirectory = exeCommand.Substring(0, exeCommand.Length - Path.GetFileName(exeCommand).Length);

                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.LoadUserProfile = false;
                startInfo.RedirectStandardOutput = false;

                // Only stderr is redirected. The handler appends each line to procErrMessage
                // followed by "\n", and reading starts only when waitForExit is true.
                startInfo.RedirectStandardError = true;
                using (var proc = new Process())
                {
                    proc.StartInfo = startInfo;
                    proc.EnableRaisingEvents = false;
                    proc.ErrorDataReceived += new DataReceivedEventHandler(
                        (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                procErrMessage = procErrMessage + e.Data + "\n";
                            }
                        });
                    try
                    {
                        proc.Start();
                        // When waitForExit is false, the process is started and left running;
                        // procExitCode stays 0 and the method returns true.
                        if (waitForExit)
                        {
                            proc.BeginErrorReadLine();
                            // WaitForExit returns false if the timeout passes first, and the
                            // process is then killed and reported as a timeout. The default
                            // Timeout.Infinite (-1) waits without a limit.
                            procTimeout = !proc.WaitForExit(timeout);
                            if (procTimeout)
                            {
                                proc.Kill();
                            }
                            else
                            {
                                // Waits for the last stderr lines as well.
                                proc.WaitForExit();
                            }
                            procExitCode = proc.ExitCode;
                            proc.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to start or wait is mapped to exit code 1 with the exception
                        // text as the message, so the caller sees a failed execution.
                        procExitCode = 1;
                        procErrMessage = ex.ToString();
                    }
                }
            });

            t.IsBackground = true;
            t.Start();
            t.Join(); // wait for the worker thread to complete

            if (procTimeout)
            {
                errMessage = string.Format("A timeout occured while '{0}' process execution.", exeCommand);
                return false;
            }
            if (procExitCode != 0)
            {
                // A non-zero exit code produces a message holding the command and every stderr
                // line collected.
                errMessage = string.Format("The '{0}' process execution failed - '{1}'", exeCommand, procErrMessage);
                return false;
            }
            return true;
        }
    }
}
