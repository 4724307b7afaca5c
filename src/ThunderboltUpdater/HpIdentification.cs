/*
 * Identifies the machine by querying the HP_BIOSString class in the root\HP\InstrumentedBIOS WMI
 * namespace and matching the result against fixed model strings and board IDs. Two lookups run the
 * same query, one for the Product Name entry and one for the System Board ID entry. IsHpSupported
 * and TbtPower both check the name first and the board ID second.
 */
using System;
using System.Linq;
using System.Management;

namespace ThunderboltUpdater
{
    class HpIdentification
    {
        /// <summary>
        /// TbtPower matches ZEUS and ZURI as substrings of the product name; the remaining values
        /// are compared whole against the system board ID.
        /// </summary>
        public static string ZEUS = "HP Z1 G2";
        public static string ZURI = "HP Z1 G3";
        public static string ZOLTAR = "80D4";
        public static string VENETIAN = "80D5";
        public static string ARIAL = "80D6";
        public static string ENCORE = "8170";
        public static string MERITAGE = "80FC";

        /// <summary>
        /// Any non-empty product name counts as supported, even one without "HP", because
        /// GetHpSystemName can return such a value. The board ID is compared only when no name is
        /// found, so an ID of "8170" passes by matching ENCORE.
        /// </summary>
        public static bool IsHpSupported()
        {
            string hpSystem = GetHpSystemName();
            if (!string.IsNullOrEmpty(hpSystem))
            {
                return true;
            }

            string systemId = GetHpSystemId();
            if ((systemId.CompareTo(ZOLTAR) == 0) ||
                (systemId.CompareTo(VENETIAN) == 0) ||
                (systemId.CompareTo(ARIAL) == 0) ||
                (systemId.CompareTo(ENCORE) == 0) ||
                (systemId.CompareTo(MERITAGE) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first Product Name value that contains "HP". If no value contains it, the
        /// last Product Name value seen is returned, and "" only when the entry is absent.
        /// </summary>
        public static string GetHpSystemName()
        {
            string hpSystemName = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\HP\\InstrumentedBIOS", "SELECT * FROM HP_BIOSString");
            foreach (ManagementObject data in searcher.Get().Cast<ManagementObject>())
            {
                if (data.GetPropertyValue("Name").ToString() == "Product Name")
                {
                    hpSystemName = data.GetPropertyValue("Value").ToString();
                    if (hpSystemName.Contains("HP"))
                        return hpSystemName;
                }
            }

            return hpSystemName;
        }

        /// <summary>
        /// Returns the value of the first System Board ID entry, or "" when the query yields none.
        /// </summary>
        public static string GetHpSystemId()
        {
            string systemId = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\HP\\InstrumentedBIOS", "SELECT * FROM HP_BIOSString");
            foreach (ManagementObject data in searcher.Get().Cast<ManagementObject>())
            {
                if (data.GetPropertyValue("Name").ToString() == "System Board ID")
                {
                    return data.GetPropertyValue("Value").ToString();
                }
            }

            return systemId;
        }
    }
}
