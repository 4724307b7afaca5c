/*
 * The program's commands (jobs 1 to 6 of JOBS.md), run as a user runs them on the sample machine,
 * and the rules of GetCommand and UpdateFirmware that they rest on.
 */
using System;
using System.IO;
using System.Reflection;
using ThunderboltUpdaterCmd;
using Xunit;

namespace ThunderboltUpdater.Tests
{
    /// <summary>
    /// Each test builds a fresh Machine, so files a test changes, such as nvm/host.nvm, wmi.xml or
    /// config/app.config, start again from the sample copy in the next test.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// This is the expected start of the host controller's listed line; each test appends the
        /// firmware version it expects after the colon.
        /// </summary>
        private const string HostVersion = "0 - Thunderbolt Host Controller - Firmware Version: ";

        [Fact]
        public void Display_ListsTheHostControllerAndWritesItsVersion()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Run("--display"));
                Assert.Contains("IXVEVO Thunderbolt Update Utility 1.0.0", machine.Output);
                Assert.Contains("Thunderbolt controller ready for update", machine.Output);
                Assert.Contains(HostVersion + "20.3.2.1.9", machine.Output);
                // version.txt holds the same line without the "0 - " prefix, and the log records
                // the command line after a leading ">".
                Assert.Equal("Thunderbolt Host Controller - Firmware Version: 20.3.2.1.9", File.ReadAllText(machine.PathOf("config/version.txt")));
                Assert.Contains(">ThunderboltUpdater --display", File.ReadAllText(machine.PathOf("updater.log")));
            }
        }

        [Fact]
        public void Update_FlashesTheDefaultImage()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Run("--update"));
                // With no file named, the expected image is the host image whose SSID part matches
                // the sample's System Board ID, 80D4.
                Assert.Contains("TBT_HOST_REV3220_SSID80D4.bin", machine.Output);
                Assert.Contains("flagbios: Thunderbolt controller flagged for a cold reset", machine.Output);
                Assert.Contains("Firmware has been successfully updated", machine.Output);

                // Reading back with -d shows that the flash rewrote nvm/host.nvm: the version
                // moves from 20.3.2.1.9 to 21.3.2.2.0.
                machine.Run("-d");
                Assert.Contains(HostVersion + "21.3.2.2.0", machine.Output);

                // With the dock enabled beside the host, the dock is the one device, and it is flashed.
                machine.Edit("config/app.config", "<dock enable=\"false\"", "<dock enable=\"true\"");
                Assert.Equal(0, machine.Run("-u"));
                Assert.Contains("TBT_DOCK_REV1501_SSID8190.bin", machine.Output);
            }
        }

        [Fact]
        public void UpdateWithFile_FlashesTheNamedImage()
        {
            using (Machine machine = new Machine())
            {
                byte[] image = File.ReadAllBytes(machine.PathOf("nvm/host.nvm"));
                // The named image is the current NVM with only byte 0x0A changed, so it has the
                // NVM's size and passes ValidateImage. That byte is the low byte of the 16-bit
                // version at 0x0A, and the leading field of the displayed version is expected to
                // follow it, from 20 to 25.
                image[0x0A] = 0x25;
                File.WriteAllBytes(machine.PathOf("named.bin"), image);

                Assert.Equal(0, machine.Run("--update", "named.bin"));
                machine.Run("-d");
                Assert.Contains(HostVersion + "25.3.2.1.9", machine.Output);
            }
        }

        [Fact]
        public void UpdateReboot_RestartsThroughWmi()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Run("-u", "-r"));
                Assert.Contains("Windows will reboot in 15 sec", machine.Output);
                Assert.Contains("Enabled SeShutdownPrivilege", machine.Output);
                Assert.Contains("WMI: Win32_OperatingSystem.Win32Shutdown(Flags=2, Reserved=0)", machine.Output);
            }
        }

        [Fact]
        public void WrongArgument_PrintsHelpAndReturns1()
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(1, machine.Run("--dispaly"));
                Assert.Contains("usage: ThunderboltUpdater.exe --display", machine.Output);
            }
        }

        [Fact]
        public void Exit_PowersTheControllerOff()
        {
            using (Machine machine = new Machine())
            {
                machine.Run("-d");
                // One -d run is expected to write exactly two lines to standard error: 1 and then
                // 0 into the memory switch that ForcePower uses for the sample's HP ZBook with
                // board 80D4.
                Assert.Equal(new[] { "EtdDrvrSupp: memory 0xFDAE0728 <- 0x1", "EtdDrvrSupp: memory 0xFDAE0728 <- 0x0" },
                    machine.Errors.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void GetCommand_TakesTheCommandTheFileAndTheReboot()
        {
            using (new Machine())
            {
                // The expected rules, case by case: no argument fails; display takes no file;
                // update takes an optional reboot switch, short or long, before at most one file;
                // an unknown option fails.
                Assert.Equal("False", Parse());
                Assert.Equal("True display", Parse("-d"));
                Assert.Equal("False", Parse("--display", "x.bin"));
                Assert.Equal("True update", Parse("--update"));
                Assert.Equal("True update reboot", Parse("-u", "--reboot"));
                Assert.Equal("True update x.bin", Parse("-u", "x.bin"));
                Assert.Equal("True update reboot x.bin", Parse("--update", "-r", "x.bin"));
                Assert.Equal("False", Parse("-u", "x.bin", "y.bin"));
                Assert.Equal("False", Parse("-u", "-r", "x.bin", "y.bin"));
                Assert.Equal("False", Parse("-x"));
            }
        }

        private static string Parse(params string[] args)
        {
            TbtRunCommand command = new TbtRunCommand();
            // This keeps the runtime from running the instance's finalizer, if it has one, later
            // during some other test.
            GC.SuppressFinalize(command);
            if (!command.GetCommand(args))
            {
                return "False";
            }
            // GetCommand only says whether the arguments were accepted, so the parsed state is
            // read from private fields. Example: "-u x.bin" gives "True" + " update" + " " +
            // "x.bin"; with no file the name adds nothing, and Trim drops the trailing space to
            // give "True update".
            Func<string, object> field = name => typeof(TbtRunCommand).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
            return ("True" + ((bool)field("m_isDisplay") ? " display" : "") + ((bool)field("m_isUpdate") ? " update" : "") +
                ((bool)field("m_reboot") ? " reboot" : "") + " " + field("m_filename")).Trim();
        }

        [Fact]
        public void Update_ErrorPathsReturn1()
        {
            using (Machine machine = new Machine())
            {
                // A missing image: the update fails and no restart follows.
                Assert.Equal(1, machine.Run("-u", "-r", "missing.bin"));
                Assert.Contains("Firmware image not found: 'missing.bin'", machine.Output);
                Assert.DoesNotContain("reboot", machine.Output);

                // More than one device with the dock enabled.
                machine.Edit("wmi.xml", "</namespace>\n</wmi>", "<TbtController Id=\"dock1\" Type=\"device\" Updatable=\"true\" Nvm=\"nvm/dock.nvm\"/></namespace></wmi>");
                // The edit appends a second device, dock1, to the file's last namespace. Loading
                // still succeeds, and UpdateFirmware is then expected to set error code 1.
                TbtFwtUpdaterCLI cli = Loaded(dock: true);
                cli.UpdateFirmware();
                Assert.Equal(1, cli.GetErrorCode());

                // A flash that fails.
                cli = Loaded(dock: false);
                using (File.Open(machine.PathOf("nvm/host.nvm"), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    cli.UpdateFirmware();
                }
                Assert.Equal(1, cli.GetErrorCode());
                Assert.EndsWith("Firmware update failed\n", File.ReadAllText(machine.PathOf("updater.log")));
            }
        }

        private static TbtFwtUpdaterCLI Loaded(bool dock)
        {
            TbtFwtUpdaterCLI cli = new TbtFwtUpdaterCLI();
            GC.SuppressFinalize(cli);
            // The two options are set opposite ways, so each call asks for either devices or
            // hosts.
            cli.SetLoadDeviceOption(dock);
            cli.SetLoadHostsOption(!dock);
            cli.LoadControllers();
            // Loading must succeed here, so a later error code of 1 can only come from
            // UpdateFirmware.
            Assert.Equal(0, cli.GetErrorCode());
            return cli;
        }
    }
}
