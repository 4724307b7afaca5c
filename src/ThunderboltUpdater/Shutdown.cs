/*
 * Restarts the computer through WMI after an optional delay. Init waits, enables the shutdown
 * privilege through the inherited EnablePrivilege, turns on privileges for the WMI scope, and then
 * calls Win32Shutdown on every Win32_OperatingSystem instance.
 */
using System;
using System.Management;
using System.Threading;

namespace ThunderboltUpdater
{
    class Shutdown : TokenAdjuster
    {
        /// <summary>
        /// Initializes a new instance of the Shutdown class.
        /// </summary>
        public Shutdown()
        {
        }

        /// <summary>
        /// Blocks the calling thread for timeMilli milliseconds before anything else. A failure to
        /// enable the privilege is only reported, and the restart is still attempted.
        /// </summary>
        public static void Init(int timeMilli)
        {
            Thread.Sleep(timeMilli);
            ManagementClass manageClass = new ManagementClass("Win32_OperatingSystem");
            manageClass.Get();

            // switch on the privilege
            if (EnablePrivilege("SeShutdownPrivilege", true) == false)
            {
                Console.WriteLine("Could not enable SeShutdownPrivilege");
            }
            else
            {
                Console.WriteLine("Enabled SeShutdownPrivilege");
            }
            // important
            manageClass.Scope.Options.EnablePrivileges = true;

            ManagementBaseObject inParams = manageClass.GetMethodParameters("Win32Shutdown");

            // Flags 2 asks Win32Shutdown for a reboot rather than a power-off.
            inParams["Flags"] = "2";
            inParams["Reserved"] = "0";
            foreach (ManagementObject manageObj in manageClass.GetInstances())
            {
                try
                {
                    manageObj.InvokeMethod("Win32Shutdown", inParams, null);
                }
                catch (ManagementException e)
                {
                    Console.WriteLine(e.ToString());
                    // After printing a WMI failure, waits for a key press so the message stays
                    // visible, then moves on to the next instance.
                    Console.ReadKey();
                }
            }
        }
    }
}
