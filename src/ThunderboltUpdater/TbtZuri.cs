/*
 * Switches controller power on the model matched as ZURI by changing bit 0 of a 32-bit value at a
 * fixed physical address, which is mapped and unmapped around each change. Nothing is read or
 * written when mapping fails.
 */
using System;

namespace ThunderboltUpdater
{
    public class TbtZuri
    {

        public TbtZuri()
        {   }

        ~TbtZuri()
        {   }

        /// <summary>
        /// Writes back only when bit 0 is clear, so a controller that is already powered is left
        /// unchanged.
        /// </summary>
        public static void TbtPowerOn()
        {
            UInt64 memPointer = 0;
            UInt64 memValue = 0;

            if (EtdDriverDllApi.MGSupportMapMemory(0xFDAE0758, 1, ref memPointer, 0, 0)) // Power on
            {
                memValue = EtdDriverDllApi.EtdDrvrReadMemory(memPointer, 4); // Read memory

                if ((memValue & 0x1) != 0x1)
                {
                    memValue = memValue | 0x1;
                    EtdDriverDllApi.EtdDrvrWriteMemory(memPointer, memValue, 4);
                }
                EtdDriverDllApi.MGSupportUnmapMemory(memPointer, 1, 0, 0);
            }
        }

        /// <summary>
        /// Clears bit 0 without checking it first. The mask also drops any bits above the low 32 of
        /// the value read.
        /// </summary>
        public static void TbtPowerOff()
        {
            UInt64 memPointer = 0;
            UInt64 memValue = 0;

            if (EtdDriverDllApi.MGSupportMapMemory(0xFDAE0758, 1, ref memPointer, 0, 0))
            {
                memValue = EtdDriverDllApi.EtdDrvrReadMemory(memPointer, 4);
                memValue = memValue & 0xfffffffe;
                EtdDriverDllApi.EtdDrvrWriteMemory(memPointer, memValue, 4);
                EtdDriverDllApi.MGSupportUnmapMemory(memPointer, 1, 0, 0);
            }

        }

    }
}
