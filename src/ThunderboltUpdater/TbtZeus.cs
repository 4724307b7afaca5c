/*
 * Switches controller power on the model matched as ZEUS by changing bit 0 of a register reached
 * through I/O ports. TbtPowerOn and TbtPowerOff both call TbtForcePowerZeus, which saves one port
 * value, selects a bank, changes the bit and restores the saved state.
 */
namespace ThunderboltUpdater
{
    public class TbtZeus
    {
        public TbtZeus()
        {   }

        ~TbtZeus()
        {   }

        public static void TbtPowerOn()
        {
            TbtForcePowerZeus(true);
        }

        public static void TbtPowerOff()
        {
            TbtForcePowerZeus(false);
        }

        /// <summary>
        /// The steps run in a fixed order. Port 0x8FF is set to 0, port 0x804 has its bit 0
        /// cleared, and bank 6 is selected. The byte at 0x800 + 0xb5 = 0x8B5 is read, its bit 0 is
        /// set or cleared, and it is written back. Then 0x8FF returns to 0 and 0x804 gets its saved
        /// byte. Without the last two writes, the bank selection and bit 0 of 0x804 would stay
        /// changed.
        /// </summary>
        public static void TbtForcePowerZeus(bool power)
        {
            byte ecbIndexBank6 = 6;
            byte ecbAddr = 0xb5;

            EtdDriverDllApi.OutPortB(0x8FF, 0);
            byte tmpETI = EtdDriverDllApi.InPortB(0x804);
            EtdDriverDllApi.OutPortB(0x804, (byte)(tmpETI & 0xfe));

            EtdDriverDllApi.OutPortB(0x8FF, ecbIndexBank6);

            byte tmpEcVal = EtdDriverDllApi.InPortB(0x800 + ecbAddr);
            if (power)      // TBT power On
            {
                tmpEcVal |= 0x01;
            }
            else  //TBT power off
            {
                tmpEcVal &= 0xfe;
            }

            EtdDriverDllApi.OutPortB(0x800 + ecbAddr, tmpEcVal);
            EtdDriverDllApi.OutPortB(0x8FF, 0);
            EtdDriverDllApi.OutPortB(0x804, tmpETI);
        }
    }
}
