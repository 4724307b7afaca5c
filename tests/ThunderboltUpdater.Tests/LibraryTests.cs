/*
 * Power switching by model (job 7) and the library calls that the commands do not reach (jobs 8 to
 * 11 of JOBS.md), called in this process on a copy of the sample machine, with the rules they rest on.
 */
using System;
using System.IO;
using Xunit;

namespace ThunderboltUpdater.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// The sample wmi.xml must hold this text exactly, as Edit asserts, because SetModel
        /// replaces both BIOS strings at once.
        /// </summary>
        private const string SampleModel = "<HP_BIOSString Name=\"Product Name\" Value=\"HP ZBook Sample\"/>\n    <HP_BIOSString Name=\"System Board ID\" Value=\"80D4\"/>";

        private static void SetModel(Machine machine, string productName, string boardId)
        {
            // The board ID is always written and the product name only when given, so a null name
            // removes the Product Name string from the machine.
            string model = "<HP_BIOSString Name=\"System Board ID\" Value=\"" + boardId + "\"/>";
            if (productName != null)
            {
                model += "<HP_BIOSString Name=\"Product Name\" Value=\"" + productName + "\"/>";
            }
            machine.Edit("wmi.xml", SampleModel, model);
        }

        /// <summary>
        /// Where controller power is on, read back through the driver: port 0x8B5 and the three
        /// physical addresses, bit 0 each. Other tests leave the sample machine's power on, so a
        /// test may switch all of it off first.
        /// </summary>
        private static string PoweredOn(bool offFirst = false)
        {
            if (offFirst)
            {
                EtdDriverDllApi.OutPortB(0x8B5, 0);
            }
            // The result is built from the names of the switches found on: "8B5" for the port, and
            // the address in upper-case hex for each memory. With only 0xFDAE0728 on, it returns
            // "FDAE0728".
            string on = (EtdDriverDllApi.InPortB(0x8B5) & 1) != 0 ? "8B5" : "";
            foreach (ulong address in new ulong[] { 0xFDAE0758, 0xFDAE0728, 0xFDAE05E0 })
            {
                ulong memory = 0;
                // MGSupportMapMemory fills memory with the value that the read and write calls
                // below use; the test stops here if mapping fails.
                Assert.True(EtdDriverDllApi.MGSupportMapMemory(address, 4, ref memory, 0, 0));
                if (offFirst)
                {
                    EtdDriverDllApi.EtdDrvrWriteMemory(memory, 0, 4);
                }
                on += (EtdDriverDllApi.EtdDrvrReadMemory(memory, 4) & 1) != 0 ? address.ToString("X") : "";
            }
            return on;
        }

        [Fact]
        public void ForcePower_SwitchesByModel()
        {
            // Each row gives a product name, a System Board ID and the one switch that
            // ForcePower(true) should turn on. Several ZBook boards share a switch, and "Other PC"
            // turns nothing on.
            string[][] models =
            {
                new[] { "HP Z1 G2 Workstation", "1234", "8B5" },
                new[] { "HP Z1 G3 Workstation", "80D4", "FDAE0758" },
                new[] { "HP ZBook", "80D4", "FDAE0728" },
                new[] { "HP ZBook", "80D5", "FDAE0728" },
                new[] { "HP ZBook", "80D6", "FDAE0728" },
                new[] { "HP ZBook", "8170", "FDAE05E0" },
                new[] { "HP ZBook", "80FC", "FDAE05E0" },
                new[] { "Other PC", "1234", "" },
            };
            foreach (string[] model in models)
            {
                // Each row gets a fresh Machine because SetModel's Edit needs the sample's BIOS
                // strings, which the previous row replaced.
                using (Machine machine = new Machine())
                {
                    SetModel(machine, model[0], model[1]);
                    Assert.Equal("", PoweredOn(offFirst: true));
                    // 0x804 is first set to a known value so the test can check that ForcePower
                    // leaves it unchanged.
                    EtdDriverDllApi.OutPortB(0x804, 0x5B);

                    TbtPower.ForcePower(true);
                    Assert.Equal(model[2], PoweredOn());
                    Assert.Equal(0x5B, EtdDriverDllApi.InPortB(0x804));
                    Assert.Equal(0, EtdDriverDllApi.InPortB(0x8FF));

                    TbtPower.ForcePower(false);
                    Assert.Equal("", PoweredOn());
                }
            }
        }

        [Fact]
        public void GetEngrConfig_ReadsTheEnabledEngineeringElement()
        {
            using (Machine machine = new Machine())
            {
                // Engineering is disabled in the sample, so it is enabled first; the version and
                // title then come from that element.
                machine.Edit("config/app.config", "<engineering enable=\"false\"", "<engineering enable=\"true\"");
                string version = "", title = "";
                bool enable = false;
                new TbtAppConfig().GetEngrConfig(ref version, ref enable, ref title);
                Assert.True(enable);
                Assert.Equal("1.0.0", version);
                Assert.Equal("IXVEVO Thunderbolt Engineering Update Utility", title);
            }
        }

        [Fact]
        public void AppConfig_EnableRules()
        {
            using (Machine machine = new Machine())
            {
                // A disabled element leaves version and title as they were.
                string version = "before", title = "before";
                bool enable = true;
                new TbtAppConfig().GetDockConfig(ref version, ref enable, ref title);
                Assert.False(enable);
                Assert.Equal("before", version);
                Assert.Equal("before", title);

                // A missing or unknown enable throws.
                machine.Edit("config/app.config", "<dock enable=\"false\"", "<dock");
                machine.Edit("config/app.config", "<host enable=\"true\"", "<host enable=\"yes\"");
                TbtAppConfig config = new TbtAppConfig();
                Assert.Throws<FormatException>(() => config.GetDockConfig(ref version, ref enable, ref title));
                Assert.Throws<FormatException>(() => config.GetHostConfig(ref version, ref enable, ref title));
            }
        }

        [Fact]
        public void FilePackages_WriteAndRemoveFirmwareFiles()
        {
            using (Machine machine = new Machine())
            {
                string saved = machine.PathOf("saved.bin");
                // The file is first filled with longer text, so an equal result shows that
                // SaveResourceToDisk replaces the whole file and does not just write over its
                // start.
                File.WriteAllText(saved, "older and longer");
                // UnpackFwFile is expected to write beside the running executable, not into the
                // Machine folder, so the test looks for the file there.
                string unpacked = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), "unpacked.bin");

                TbtFilePackages.Instance.SaveResourceToDisk(new byte[] { 1, 2, 3 }, saved);
                TbtFilePackages.Instance.UnpackFwFile(new byte[] { 4, 5 }, "unpacked.bin");
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(unpacked));

                // Both files are expected to be gone, the one saved under a full path too, so
                // Instance must remember the files from both calls.
                TbtFilePackages.Instance.RemoveUnpackedFiles();
                Assert.False(File.Exists(saved));
                Assert.False(File.Exists(unpacked));
            }
        }

        [Fact]
        public void FwVersion_IsTheRevPartOfTheDefaultImage()
        {
            using (new Machine())
            {
                // These are the digits after REV in the sample images' names:
                // TBT_HOST_REV3220_SSID80D4.bin and TBT_DOCK_REV1501_SSID8190.bin.
                Assert.Equal("3220", TbtFwVersion.GetHostFwVersion());
                Assert.Equal("1501", TbtFwVersion.GetDeviceFwVersion());
            }
        }

        [Fact]
        public void DefaultImageLookup_Rules()
        {
            using (Machine machine = new Machine())
            {
                // Case is ignored.
                File.Move(machine.PathOf("bin/TBT_DOCK_REV1501_SSID8190.bin"), machine.PathOf("bin/dock_ssid8190.bin"));
                // The renamed file has no REV part and is in lower case, yet it is still expected
                // to be found by its SSID8190 part.
                Assert.EndsWith("dock_ssid8190.bin", TbtFilePackages.Instance.GetDeviceSoftpaqFwFile());

                // The host image follows the System Board ID.
                SetModel(machine, "HP ZBook", "80D5");
                // Only an SSID80D4 host image is present, so board ID 80D5 finds none, and an
                // empty string is expected rather than an exception.
                Assert.Equal("", TbtFilePackages.Instance.GetHostSoftpaqFwFile());

                // No bin folder.
                Directory.Delete(machine.PathOf("bin"), true);
                // With the folder gone, an empty string is expected rather than an exception.
                Assert.Equal("", TbtFilePackages.Instance.GetDeviceSoftpaqFwFile());
            }
        }

        [Fact]
        public void FwVersion_NameAndDigitRules()
        {
            // A lower-case "rev" is read too; a name without it, or an empty name, gives an empty
            // string.
            Assert.Equal("7", TbtFwVersion.GetFwVersionFromName("dock_rev7_SSID8190.bin"));
            Assert.Equal("", TbtFwVersion.GetFwVersionFromName("dock_SSID8190.bin"));
            Assert.Equal("", TbtFwVersion.GetFwVersionFromName(""));
            Assert.Equal("3.2.1.9", TbtFwVersion.ParseFWVersion(3219));
            Assert.Equal("2.3.4.5", TbtFwVersion.ParseFWVersion(12345));
        }

        [Fact]
        public void IsHpSupported_SampleMachine()
        {
            using (new Machine())
            {
                Assert.True(HpIdentification.IsHpSupported());
            }
        }

        [Fact]
        public void IsHpSupported_NameThenBoardId()
        {
            // Any Product Name string, even "Other PC", is expected to make the machine supported;
            // without one the System Board ID decides: 8170 is supported and 1234 is not.
            string[][] models =
            {
                new[] { "Other PC", "1234", "True" },
                new[] { null, "8170", "True" },
                new[] { null, "1234", "False" },
            };
            foreach (string[] model in models)
            {
                using (Machine machine = new Machine())
                {
                    SetModel(machine, model[0], model[1]);
                    Assert.Equal(model[2], HpIdentification.IsHpSupported().ToString());
                }
            }
        }
    }
}
