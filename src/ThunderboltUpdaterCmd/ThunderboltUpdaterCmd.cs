/*
 * Command-line front end that finds Thunderbolt host controllers and devices, lists their
 * versions, and flashes firmware onto one of them. TbtRunCommand parses the arguments into display
 * or update flags. RunCommand then dispatches to Display or Update, and both call the inherited
 * LoadControllers to fill a shared controller list before listing or flashing. Each step records
 * its outcome in m_errorCode, 0 for success and 1 for failure, and that value becomes the return
 * code. TbtCmdUtility appends every message to updater.log, and most messages are also echoed to
 * the console.
 */
using System.Diagnostics;
using ThunderboltUpdater;
using FwUpdateAPI;
using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace ThunderboltUpdaterCmd
{
    /// <summary>
    /// Holds the discovered controllers and the flags that decide which kinds are loaded;
    /// LoadControllers must run before UpdateFirmware or GetSelectedController, since both read
    /// m_controllers.
    /// </summary>
    public class TbtFwtUpdaterCLI
    {
        private TbtControllers m_hostControllers = new TbtControllers();
        private TbtDevices m_devicesControllers = new TbtDevices();
        /// <summary>
        /// Devices are added before hosts, so the indexes printed by DisplayControllersList list
        /// devices first.
        /// </summary>
        private List<SdkTbtBase> m_controllers = new List<SdkTbtBase>();
        private string m_firmwareFilename = "";
        private bool m_isLoadDevice;
        private bool m_isLoadHosts;
        /// <summary>
        /// Never assigned in this class, so it stays 0 and the first controller in the list is the
        /// one updated.
        /// </summary>
        private int m_selectedIndex;

        private string m_appTitle = "";
        private string m_version = "";
        /// <summary>
        /// Loading, listing and updating each overwrite this, so it reflects whichever of them ran
        /// last.
        /// </summary>
        public int m_errorCode;

        /// <summary>
        /// Reads the configured load flags before initializing the driver library; the Set...Option
        /// methods can override those flags afterwards.
        /// </summary>
        public TbtFwtUpdaterCLI()
        {
            GetAppConfig();
            EtdDriverDllApi.EtdDriverInitialize();
        }

        /// <summary>
        /// Finalizer that turns off forced power and releases the driver library when the object is
        /// collected.
        /// </summary>
        ~TbtFwtUpdaterCLI()
        {
            TbtPower.ForcePower(false);
            EtdDriverDllApi.EtdDriverCleanup();
        }

        public void GetAppConfig()
        {
            TbtAppConfig.Instance.GetHostConfig(ref m_version, ref m_isLoadHosts, ref m_appTitle);
            // The dock call runs second, so any version or title it writes replaces what the host
            // call wrote.
            TbtAppConfig.Instance.GetDockConfig(ref m_version, ref m_isLoadDevice, ref m_appTitle);
            Console.WriteLine(m_appTitle + " " + m_version);
        }

        public void SetFwFileName(string filename)
        {
            m_firmwareFilename = filename;
        }

        public void SetLoadDeviceOption(bool value)
        {
            m_isLoadDevice = value;
        }

        public bool SetLoadHostsOption(bool value)
        {
            m_isLoadHosts = value;
            return m_isLoadHosts;
        }

        public SdkTbtBase GetSelectedController()
        {
            // ElementAt throws when the index is past the end of the list, so callers check the
            // count first, as UpdateFirmware does.
            return m_controllers.ElementAt(m_selectedIndex);
        }

        public int GetErrorCode()
        {
            return m_errorCode;
        }

        /// <summary>
        /// Rebuilds the list from scratch, sets m_errorCode to 0 when at least one requested kind
        /// loaded and to 1 otherwise, and then prints the list.
        /// </summary>
        public void LoadControllers()
        {
            m_controllers.Clear();
            bool isLoadedDevice = false;
            bool isLoadedHosts = false;

            if (m_isLoadDevice)
            {
                // Devices are added only when the load reports success.
                isLoadedDevice = m_devicesControllers.LoadUpdatableDevices();
                if (isLoadedDevice)
                {
                    foreach (SdkTbtDevice device in m_devicesControllers.GetUpdatableDevices())
                    {
                        m_controllers.Add(device);
                    }
                }
            }

            // Forced power is requested only when hosts are wanted and no device was loaded.
            if (!isLoadedDevice && m_isLoadHosts)
            {
                TbtPower.ForcePower(true);
            }

            if (m_isLoadHosts)
            {
                try
                {
                    // Hosts from GetControllers are added even when LoadControllers returns false;
                    // an exception instead counts the hosts as not loaded.
                    isLoadedHosts = m_hostControllers.LoadControllers();
                    foreach (SdkTbtController controller in m_hostControllers.GetControllers())
                    {
                        m_controllers.Add(controller);
                    }
                }
                catch(Exception ex)
                {
                    isLoadedHosts = false;
                    TbtCmdUtility.LogConsoleOutput(ex.Message);
                }
            }


            // Example: devices requested but none found, with hosts requested and loaded, gives 0;
            // if neither kind loads, the result is 1.
            if ((isLoadedHosts && m_isLoadHosts) || (isLoadedDevice && m_isLoadDevice))
            {
                Console.WriteLine(TbtStatus.TBT_CTLR_READY_FOR_UPDATE);
                m_errorCode = 0;
            }
            else
            {
                Console.WriteLine(TbtStatus.TBT_CTLR_LOAD_FAIL);
                m_errorCode = 1;
            }

            // Listing can change m_errorCode again: a non-empty list resets it to 0, and any
            // failed version read sets it to 1.
            DisplayControllersList();
        }

        public void UpdateFirmware()
        {
            // Starts as failure so that every early return leaves 1; only a completed flash sets
            // it to 0.
            m_errorCode = 1;
            // With no controllers, or an index past the end of the list, nothing is logged and the
            // result stays 1.
            if (m_controllers.Any() && m_controllers.Count > m_selectedIndex)
            {
                SdkTbtBase selectedController = GetSelectedController();
                string firmwareFileToUse = m_firmwareFilename;

                // Refuses to flash when device loading is on and two or more devices were found,
                // whichever controller is selected.
                if (m_isLoadDevice && m_controllers.OfType<SdkTbtDevice>().Count() > 1)
                {
                    TbtCmdUtility.LogConsoleOutput("More than one Thunderbolt Device is present. Important - Please make sure Only one Thunderbolt Device is connected and try again!");
                    return;
                }

                // Without a file name, the package default is chosen by exact runtime type; a
                // subclass of either type matches neither branch and keeps the empty name.
                if (string.IsNullOrEmpty(firmwareFileToUse))
                {
                    if (typeof(SdkTbtController) == selectedController.GetType())
                    {
                        firmwareFileToUse = TbtFilePackages.Instance.GetHostSoftpaqFwFile();
                    }
                    else if (typeof(SdkTbtDevice) == selectedController.GetType())
                    {
                        firmwareFileToUse = TbtFilePackages.Instance.GetDeviceSoftpaqFwFile();
                    }
                }

                TbtCmdUtility.Log("Firmware File Used => " + firmwareFileToUse);

                try
                {
                    // A rejected image stops the update here before anything is written, leaving
                    // the result at 1.
                    selectedController.ValidateImage(firmwareFileToUse);
                }
                catch(Exception ex)
                {
                    TbtCmdUtility.LogConsoleOutput(ex.Message);
                    return;
                }

                TbtCmdUtility.LogConsoleOutput(TbtStatus.TBT_FW_UPDATE_START_READY);
                TbtCmdUtility.LogConsoleOutput("Updating Thunderbolt controllers with firmware file " + firmwareFileToUse + "  ...");
                try
                {
                    selectedController.UpdateFirmwareFromFile(firmwareFileToUse);

                    // A cold-reset failure is reported, but the update still counts as a success
                    // because the flash call already returned.
                    try
                    {
                        TbtProcess.DoControllerColdReset();
                        TbtCmdUtility.LogConsoleOutput("To complete the firmware update, remove all devices connected to USB-C ports and reboot system.Thunderbolt™ firmware update utility - Flashing firmware image completed");
                    }
                    catch (Exception err)
                    {
                        TbtCmdUtility.LogConsoleOutput(err.Message);
                        TbtCmdUtility.LogConsoleOutput(FwUpdateAPI.Resources.FWUpdateSuccessMessage);
                    }

                    TbtCmdUtility.LogConsoleOutput(TbtStatus.TBT_FW_UPDATE_SUCCESS);
                    m_errorCode = 0;
                }
                catch (Exception ex)
                {
                    TbtCmdUtility.LogConsoleOutput(ex.Message);
                    TbtCmdUtility.LogConsoleOutput(TbtStatus.TBT_FW_UPDATE_FAILED);
                }
            }
        }

        public void DisplayControllersList()
        {
            // Rows are printed as index, dash, then version text, in the order of m_controllers,
            // so each printed index matches a position in that list.
            TbtCmdUtility.LogConsoleOutput("IXVEVO Thunderbolt controllers : ");

            if (m_controllers.Any())
            {
                // A non-empty list resets the result to 0 before versions are read, which
                // overrides a load failure reported by LoadControllers.
                m_errorCode = 0;
                uint controllerIndex = 0;

                foreach (SdkTbtBase controller in m_controllers)
                {
                    uint currentNvmVersion = 0;
                    try
                    {
                        // On failure the NVM version stays 0 and the firmware read below still
                        // runs.
                        currentNvmVersion = controller.GetCurrentNvmVersion();
                    }
                    catch (Exception ex)
                    {
                        TbtCmdUtility.LogConsoleOutput(ex.Message);
                        m_errorCode = 1;
                    }

                    string strVersion = "";

                    if (typeof(SdkTbtController) == controller.GetType())
                    {
                        try
                        {
                            // Hosts read two bytes at a fixed offset, and devices use another
                            // offset below; BitConverter uses the machine's byte order. Example:
                            // NVM 0x20 prints as "20", followed by "." and the parsed firmware
                            // version.
                            byte[] eepromVersionBuffer = controller.ReadFirmware(0xC42, 2);
                            uint currentFirmwareVersion = BitConverter.ToUInt16(eepromVersionBuffer, 0);
                            string firmwareVersion = currentNvmVersion.ToString("X") + "." + TbtFwVersion.ParseFWVersion(currentFirmwareVersion);
                            
                            strVersion = TbtStatus.TBT_CTLR_VERSION_MSG + firmwareVersion;
                            // The relative path resolves against the working directory, and
                            // WriteAllText replaces the file, so with several controllers it ends
                            // up holding the last one's text.
                            File.WriteAllText("config\\version.txt", strVersion);   // Write to file   
                        }
                        catch (Exception ex)
                        {
                            TbtCmdUtility.LogConsoleOutput(ex.Message);
                            m_errorCode = 1;
                        }
                        
                    }
                    else
                    {
                        try
                        {
                            byte[] eepromVersionBuffer = controller.ReadFirmware(0xA3A, 2);
                            uint currentFirmwareVersion = BitConverter.ToUInt16(eepromVersionBuffer, 0);
                            strVersion = TbtStatus.TBT_CTLR_DEVICE_MSG + currentNvmVersion.ToString("X") + "." + TbtFwVersion.ParseFWVersion(currentFirmwareVersion);
                            File.WriteAllText("config\\version.txt", strVersion);   // Write to file   
                        }
                        catch (Exception ex)
                        {
                            TbtCmdUtility.LogConsoleOutput(ex.Message);
                            m_errorCode = 1;
                        }
                    }
                    
                    
                    
                    // If both version reads failed, strVersion is empty and only the index and
                    // dash are printed.
                    TbtCmdUtility.LogConsoleOutput(controllerIndex + " - " + strVersion);
                    controllerIndex++;

                }
            }
        }


    }



    /// <summary>
    /// Adds argument parsing and the display, update and reboot flow on top of the CLI; Instance
    /// creates a single object lazily, without locking.
    /// </summary>
    internal class TbtRunCommand: TbtFwtUpdaterCLI
    {
        private static TbtRunCommand sm_instance = null;
        private bool m_isUpdate;
        private bool m_isDisplay;
        private string m_filename = "";
        private bool m_reboot = false;
        /// <summary>
        /// Fifteen seconds, used both as the pause between loading and flashing and as the reboot
        /// delay.
        /// </summary>
        private readonly int SLEEP_TIME_MS = 15 * 1000;


        public TbtRunCommand()
        {

        }

        public static TbtRunCommand Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new TbtRunCommand();
                }

                return sm_instance;
            }
        }

        /// <summary>
        /// Accepts one to three arguments: "-d" alone, "-u" alone, "-u" with a file name or the
        /// reboot flag, or "-u -r file". Any other shape prints help and returns false; for
        /// example, "-u fw.bin -r" fails because the reboot flag must come second.
        /// </summary>
        public bool GetCommand(string[] args)
        {
            bool isSuccess = false;

            if (args.Length == 0 || args.Length > 3)
            {
                isSuccess = false;
            }
            else
            {
                string command = args[0];
                if (command == "-d" || command == "--display")
                {
                    if (args.Length == 1)
                    {
                        m_isDisplay = true;
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else if (command == "-u" || command == "--update")
                {
                    m_isUpdate = true;
                    isSuccess = true;

                    if (args.Length == 2)
                    {
                        // With two arguments, the second one is either the reboot flag or a file
                        // name; for example, "-u fw.bin" sets the file and leaves reboot off.
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_reboot = true;
                        }
                        else m_filename = args[1];
                    }

                    if (args.Length == 3)
                    {
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_filename = args[2];
                            m_reboot = true;
                        }
                        else
                        {
                            isSuccess = false;
                        }
                    }

                }
                else
                {
                    isSuccess = false;
                }
            }

            if (!isSuccess)
            {
                PrintHelp();
            }

            return isSuccess;            
        }

        /// <summary>
        /// If GetCommand never succeeded, neither flag is set, so 0 is returned without doing any
        /// work.
        /// </summary>
        public int RunCommand()
        {
            int errorCode = 0;

            if (m_isDisplay)
            {
                errorCode = Display();
            }
            else if (m_isUpdate)
            {
                errorCode = Update();
            }

            // A reboot is scheduled only after a run that returned 0.
            if (m_reboot && errorCode == 0)
            {
                TbtCmdUtility.LogConsoleOutput("Windows will reboot in 15 sec");
                Shutdown.Init(SLEEP_TIME_MS);
            }

            return errorCode;
        }

        public int Display()
        {
            TbtCmdUtility.LogConsoleOutput(DateTime.Now.ToString());
            TbtCmdUtility.Log(">"+Process.GetCurrentProcess().ProcessName+" --display");

            this.LoadControllers();

            TbtCmdUtility.LogConsoleOutput(Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public int Update()
        {
            TbtCmdUtility.LogConsoleOutput(DateTime.Now.ToString());
            TbtCmdUtility.Log(">" + Process.GetCurrentProcess().ProcessName + " --update");

           // An empty name keeps the package default that UpdateFirmware chooses.
           if (!string.IsNullOrEmpty(m_filename))
            {
                this.SetFwFileName(m_filename);
            }

            this.LoadControllers();
            // Waits the full 15 seconds after loading, then flashes.
            Thread.Sleep(SLEEP_TIME_MS);
            UpdateFirmware();

            TbtCmdUtility.LogConsoleOutput(Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public void PrintHelp()
        {
            Console.WriteLine("***IXVEVO Thunderbolt Update Utility***");
            Console.WriteLine("1 - Display all Thunderbolt controllers");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --display");
            Console.WriteLine("2 - Update Thunderbolt controller with default file in /bin");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update");
            Console.WriteLine("3 - Update Thunderbolt controller");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update filename");
        }

    }


    /// <summary>
    /// Both methods open updater.log in the working directory in append mode and close it again
    /// after each message.
    /// </summary>
    internal class TbtCmdUtility
    {
        public static void Log(string msg)
        {
            using (System.IO.StreamWriter w = new StreamWriter("updater.log", true))
            {
                w.WriteLine(msg);
            }
        }

        public static void LogConsoleOutput(string msg)
        {
            Console.WriteLine(msg);

            using (System.IO.StreamWriter w = new StreamWriter("updater.log", true))
            {
                w.WriteLine(msg);
            }
        }
    }
}
