/*
 * Derives firmware version strings, either from the REV field of an image file name or from a
 * packed decimal value. The host and device lookups get the image path from TbtFilePackages and
 * then parse its name.
 */
using System;

namespace ThunderboltUpdater
{
    public class TbtFwVersion
    {
        public TbtFwVersion()
        {
        }

        public static string GetHostFwVersion()
        {
            string filename = TbtFilePackages.Instance.GetHostSoftpaqFwFile();
            return GetFwVersionFromName(filename);
        }

        public static string GetDeviceFwVersion()
        {
            string filename = TbtFilePackages.Instance.GetDeviceSoftpaqFwFile();
            return GetFwVersionFromName(filename);
        }

        /// <summary>
        /// Splits on underscores and returns what follows the first segment starting with "rev" in
        /// any case; for the name in the comment below, that is "3219". An empty name, or one with
        /// no such segment, yields "".
        /// </summary>
        public static string GetFwVersionFromName(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                //L21160_001_TPD1F5_HW2_ITL01_REV3219_2631_SQExx.bin
                var parts = filename.Split('_');
                foreach (var part in parts)
                {
                    if (part.StartsWith("rev", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return part.Substring(3);
                    }
                }
            }
            return "";
        }

        public static string ParseFWVersion(UInt32 value32)
        {
            UInt32 verA = value32 % 10;
            UInt32 verB = (value32 /= 10) % 10;
            UInt32 verC = (value32 /= 10) % 10;
            UInt32 verD = (value32 /= 10) % 10;

            return verD.ToString() + "." + verC.ToString() + "." + verB.ToString() + "." + verA.ToString();
        }



    }
}
