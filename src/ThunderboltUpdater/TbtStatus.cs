/*
 * Holds the fixed messages the updater prints for controller detection, update progress and
 * results, version reports and unpacking errors. The fields are public static strings, so any code
 * can read them and each one is shared by the whole process.
 */
using System;

namespace ThunderboltUpdater
{
    public class TbtStatus
    {
        public TbtStatus()
        {
        }

        public static string TBT_CTLR_DETECTING = "Detecting Thunderbolt Controllers";
        public static string TBT_CTLR_READY_FOR_UPDATE = "Thunderbolt controller ready for update";
        /// <summary>
        /// Unlike TBT_CTLR_DETECT_FAIL, this message tells the user to check the drivers and
        /// restart the utility.
        /// </summary>
        public static string TBT_CTLR_LOAD_FAIL = "ERROR: Thunderbolt controller was not detected. Please make sure that Thunderbolt drivers are installed and restart the update utility.";

        public static string TBT_CTLR_DETECT_FAIL = "Thunderbolt controller not detected";

        public static string TBT_FW_UPDATE_SUCCESS = "Firmware has been successfully updated - It's recommended to restart your computer";
        public static string TBT_FW_UPDATE_COMPLETE = "Firmware update is completed. Please restart your system.";
        public static string TBT_FW_UPDATE_COMPLETE_FAILED = "Update is completed. Firmware update failed.";
        public static string TBT_FW_UPDATE_FAILED = "Firmware update failed";

        public static string TBT_FW_UPDATE_START_READY = 
            "Your Thunderbolt™ firmware will be updated. Make sure not to perform any actions related to Thunderbolt™ through the Thunderbolt™  system tray aplication. Important - please make sure your PC is connected to an AC power source and do not turn off the power during the update process. The update may take several minutes to complete.";

        /// <summary>
        /// These prefixes, like TBT_PACKAGE_ERROR_UNPACKING, end with a colon and a space so that a
        /// version string or error text can be appended.
        /// </summary>
        public static string TBT_CTLR_VERSION_MSG = "Thunderbolt Host Controller - Firmware Version: ";
        public static string TBT_CTLR_DEVICE_MSG = "Thunderbolt Device Controller - Firmware Version: ";
        public static string TBT_CTLR_UPDATE_TIME_APPROXIMATION = "Flashing firmware image - Update may take several minutes";
        public static string TBT_PACKAGE_ERROR_UNPACKING = "Error unpacking files needed for update: ";
    }
}
