/*
 * Writes firmware data to disk, tracks the written paths so they can be deleted later, and finds
 * firmware images in the bin folder under the current directory. Images are matched by a file name
 * ending in "SSID" plus an ID and ".bin". The host image uses the board ID from HpIdentification,
 * and the device image uses a fixed ID. One shared instance holds the list of written paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ThunderboltUpdater
{
    public class TbtFilePackages
    {
        static TbtFilePackages instance;
        /// <summary>
        /// Every path written through SaveResourceToDisk or UnpackFwFile is added here.
        /// RemoveUnpackedFiles deletes those files but does not empty the list.
        /// </summary>
        public List<string> m_files = new List<string>();

        private TbtFilePackages()
        {
        }

        public static TbtFilePackages Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TbtFilePackages();
                }
                return instance;
            }
        }

        /// <summary>
        /// Deletes any existing file first so that FileMode.CreateNew does not fail on it;
        /// File.Delete does nothing when the file is absent. The whole array is written in one
        /// call.
        /// </summary>
        public void SaveResourceToDisk(byte[] resource, string resourceFile)
        {
            //Delete the file, if it was presented from previous system setting.
            File.Delete(resourceFile);

            /// Perform the disk creation
            using (Stream stream = new FileStream(resourceFile, FileMode.CreateNew, FileAccess.Write, FileShare.Write))
            {
                stream.Write(resource, 0, resource.Length);
            }
            m_files.Add(resourceFile);
        }

        public void RemoveUnpackedFiles()
        {
            foreach (string file in m_files)
            {
                File.Delete(file);
            }
        }

        public void UnpackFwFile(byte[] resource, string fwFileName)
        {
            // Uses the directory of the running executable, taken from the first command-line
            // argument, rather than the current directory that the lookups below use.
            string path = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            SaveResourceToDisk(resource, path + @"\" + fwFileName);
            m_files.Add(path + @"\" + fwFileName);
        }

        /// <summary>
        /// Returns the full path of the first match, compared ignoring case. For example, on a
        /// board with ID 80D4 it matches a name ending in "SSID80D4.bin". Any failure, such as a
        /// missing bin folder, returns "" just as no match does.
        /// </summary>
        public string GetHostSoftpaqFwFile()
        {
            try
            {
                string currentDir = Directory.GetCurrentDirectory();
                string []files = System.IO.Directory.GetFiles(currentDir + @"\bin\", "*.bin");

                foreach (var item in files)
                {
                    if (item.EndsWith("SSID" + HpIdentification.GetHpSystemId() + ".bin", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }

            return "";
        }

        public string GetDeviceSoftpaqFwFile()
        {
            try
            {
                string currentDir = Directory.GetCurrentDirectory();
                string[] files = System.IO.Directory.GetFiles(currentDir + @"\bin\", "*.bin");

                // The device image is always looked up under this fixed ID, whatever the machine.
                string deviceID = "8190";
                foreach (var item in files)
                {
                    if (item.EndsWith("SSID" + deviceID + ".bin", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }

            return "";
        }
    }
}
