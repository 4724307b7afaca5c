/*
 * Switches controller power on the mobile models by changing bit 0 of a 32-bit value at a physical
 * address. Both methods map the address, read, modify, write and unmap it. Nothing happens when
 * mapping fails.
 */
using System;

namespace ThunderboltUpdater
{
    public class TbtMobiles
    {
        public TbtMobiles()
        {
        }

        ~TbtMobiles()
        {
        }

        /// <summary>
        /// Writes only when bit 0 is clear, so a controller that is already on is left as it is.
        /// The default address is the one TbtPower passes for three of its board IDs.
        /// </summary>
        public static void TbtPowerOn(UInt64 address = 0xFDAE0728)
        {
            UInt64 memPointer = 0;
            UInt64 memValue = 0;

            if (EtdDriverDllApi.MGSupportMapMemory(address, 1, ref memPointer, 0, 0)) // Power on
            {
                memValue = EtdDriverDllApi.EtdDrvrReadMemory(memPointer, 4);

                if ((memValue & 0x1) != 0x1)
                {
                    memValue = memValue | 0x1;
                    EtdDriverDllApi.EtdDrvrWriteMemory(memPointer, memValue, 4);
                }
                EtdDriverDllApi.MGSupportUnmapMemory(memPointer, 1, 0, 0);
            }
        }

        /// <summary>
        /// Clears bit 0 without checking it first. The mask also zeroes any bits above the low 32
        /// of the value read.
        /// </summary>
        public static void TbtPowerOff(UInt64 address = 0xFDAE0728)
        {
            UInt64 memPointer = 0;
            UInt64 memValue = 0;

            if (EtdDriverDllApi.MGSupportMapMemory(address, 1, ref memPointer, 0, 0))
            {
                memValue = EtdDriverDllApi.EtdDrvrReadMemory(memPointer, 4);
                memValue = memValue & 0xfffffffe;
                EtdDriverDllApi.EtdDrvrWriteMemory(memPointer, memValue, 4);
                EtdDriverDllApi.MGSupportUnmapMemory(memPointer, 1, 0, 0);
            }
        }
    }
}
