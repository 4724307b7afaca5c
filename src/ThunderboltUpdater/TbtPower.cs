/*
 * Turns controller power on or off by choosing a model-specific routine. ForcePower tries the
 * product-name match in PowerDWS first and, when that finds no model, the board-ID match in
 * PowerMWS; if neither matches, nothing is switched. Each routine reads the machine identity again
 * through WMI.
 */
using System;
using System.Linq;
using System.Management;

namespace ThunderboltUpdater
{
    public class TbtPower
    {
        public TbtPower()
        { }

        /// <summary>
        /// A true option powers on and false powers off. The bool results only decide whether the
        /// second lookup runs.
        /// </summary>
        public static void ForcePower(bool option = true)
        {
            bool result = PowerDWS(option);
            if (result == false)
            {
                result = PowerMWS(option);
            }
        }

        /// <summary>
        /// Product names are matched by substring, so any name containing "HP Z1 G2" selects
        /// TbtZeus. That check runs first, then "HP Z1 G3" selects TbtZuri, and other names return
        /// false.
        /// </summary>
        public static bool PowerDWS(bool option)
        {
            string systemType = HpIdentification.GetHpSystemName();
            if (systemType.Contains(HpIdentification.ZEUS))
            {
                if (option)
                {
                    TbtZeus.TbtPowerOn();
                }
                else
                {
                    TbtZeus.TbtPowerOff();
                }
                return true;
            }
            if (systemType.Contains(HpIdentification.ZURI))
            {
                if (option)
                {
                    TbtZuri.TbtPowerOn();
                }
                else
                {
                    TbtZuri.TbtPowerOff();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Board IDs are compared whole. 80D6, 80D5 and 80D4 use one physical address, while 8170
        /// and 80FC use another, both through TbtMobiles. Other IDs return false.
        /// </summary>
        public static bool PowerMWS(bool option)
        {
            string systemId = HpIdentification.GetHpSystemId();
            if ((systemId.CompareTo(HpIdentification.ARIAL) == 0) ||
                (systemId.CompareTo(HpIdentification.VENETIAN) == 0) ||
                (systemId.CompareTo(HpIdentification.ZOLTAR) == 0))
            {
                if (option)
                {
                    TbtMobiles.TbtPowerOn(0xFDAE0728);
                }
                else
                {
                    TbtMobiles.TbtPowerOff(0xFDAE0728);
                }
                return true;
            }
            if ((systemId.CompareTo(HpIdentification.ENCORE) == 0) ||
                (systemId.CompareTo(HpIdentification.MERITAGE) == 0))
            {
                if (option)
                {
                    TbtMobiles.TbtPowerOn(0xFDAE05E0);
                }
                else
                {
                    TbtMobiles.TbtPowerOff(0xFDAE05E0);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calls SetForcePower with Data set to toggle on every MTBT_ForcePower instance in
        /// root\WMI. Errors are printed and not rethrown, and the output parameters are not read.
        /// </summary>
        private void SetForcePowerBiosACPI(int toggle)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MTBT_ForcePower");
                foreach (ManagementObject data in searcher.Get())
                {
                    ManagementBaseObject inParams = data.GetMethodParameters("SetForcePower");
                    inParams["Data"] = toggle;
                    data.InvokeMethod("SetForcePower", inParams, null);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred while trying to execute the WMI method: " + e.Message);
            }
        }
    }
}
