/*
 * STAND-IN for FwUpdateAPI, the Thunderbolt controller update library, which this machine lacks.
 * Only the members the program calls. Its controllers are the TbtController instances in root\WMI
 * of the WMI stand-in: Id, Type ("host" or "device"), Updatable (devices) and Nvm, the file that
 * holds the controller's NVM (its flash), relative to the current folder. The NVM version is the
 * 16-bit little-endian value at offset 0x0A of that file. An image fits a controller when it has
 * the same size as its NVM; flashing writes the image into the NVM file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace FwUpdateAPI
{
    public static class Resources
    {
        public static string FWUpdateSuccessMessage = "Firmware update succeeded. Power the computer off and on to complete it.";
    }

    public abstract class SdkTbtBase
    {
        private const int NvmVersionOffset = 0x0A;
        private readonly string m_nvmFile;

        protected SdkTbtBase(ManagementBaseObject instance)
        {
            m_nvmFile = Path.GetFullPath(instance["Nvm"].ToString());
        }

        protected static IEnumerable<ManagementObject> QueryControllers(string type)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM TbtController");
            return searcher.Get().Where(controller => controller["Type"].ToString() == type);
        }

        public void ValidateImage(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Firmware image not found: '" + file + "'", file);
            }
            long imageSize = new FileInfo(file).Length;
            long nvmSize = new FileInfo(m_nvmFile).Length;
            if (imageSize != nvmSize)
            {
                throw new InvalidDataException("Firmware image '" + file + "' does not fit this controller: it has " +
                    imageSize + " bytes, the controller's NVM " + nvmSize);
            }
        }

        public void UpdateFirmwareFromFile(string file)
        {
            ValidateImage(file);
            File.WriteAllBytes(m_nvmFile, File.ReadAllBytes(file));
        }

        public uint GetCurrentNvmVersion()
        {
            return BitConverter.ToUInt16(ReadFirmware(NvmVersionOffset, 2), 0);
        }

        public byte[] ReadFirmware(int offset, int length)
        {
            byte[] nvm = File.ReadAllBytes(m_nvmFile);
            if (offset + length > nvm.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "The NVM holds only " + nvm.Length + " bytes");
            }
            byte[] result = new byte[length];
            Array.Copy(nvm, offset, result, 0, length);
            return result;
        }
    }

    public class SdkTbtController : SdkTbtBase
    {
        private SdkTbtController(ManagementBaseObject instance) : base(instance)
        {
        }

        public static Dictionary<string, SdkTbtController> GetControllersFromWmi()
        {
            return QueryControllers("host").ToDictionary(i => i["Id"].ToString(), i => new SdkTbtController(i));
        }
    }

    public class SdkTbtDevice : SdkTbtBase
    {
        private SdkTbtDevice(ManagementBaseObject instance) : base(instance)
        {
            Updatable = Convert.ToBoolean(instance["Updatable"]);
        }

        public bool Updatable { get; }

        public static Dictionary<string, SdkTbtDevice> GetDevicesFromWmi()
        {
            return QueryControllers("device").ToDictionary(i => i["Id"].ToString(), i => new SdkTbtDevice(i));
        }
    }
}
