/*
 * Runs flagbios.exe as a child process with no window and blocks until it exits.
 */
using System;
using System.Diagnostics;

namespace ThunderboltUpdater
{
    class TbtProcess
    {
        /// <summary>
        /// The exit code is not read, so only a failure to start the program is reported, by
        /// rethrowing its exception. The executable is located without the shell.
        /// </summary>
        public static void DoControllerColdReset()
        {
            Process process = new Process();
            try
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = "flagbios.exe";
                process.StartInfo.CreateNoWindow = true;
                // Start the process with the info we specified.
                process.Start();
                process.WaitForExit();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
