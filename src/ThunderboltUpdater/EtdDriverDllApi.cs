/*
 * Declares the native entry points of EtdDrvrSupp.dll used for low-level hardware access: driver
 * setup and teardown, byte, word and dword I/O port reads and writes, physical memory mapping,
 * reads and writes through a mapped address, and PCI configuration reads. The power switching code
 * in this program maps a physical address, reads a 4-byte value through the returned pointer,
 * writes it back changed, and then unmaps it. It passes 0 for the error buffer and its size.
 */
using System;
using System.Runtime.InteropServices;

namespace ThunderboltUpdater
{
    public class EtdDriverDllApi
    {
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "EtdDriverInitialize", CharSet = CharSet.Ansi)]
        public static extern int EtdDriverInitialize();
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "EtdDriverCleanup", CharSet = CharSet.Ansi)]
        public static extern void EtdDriverCleanup();

        /// <summary>
        /// Port reads return the raw value at the given I/O port; TbtZeus uses the byte form to
        /// save register contents and later restore them.
        /// </summary>
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "InPortB", CharSet = CharSet.Ansi)]
        public static extern byte InPortB(int port);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "InPortW", CharSet = CharSet.Ansi)]
        public static extern short InPortW(int port);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "InPortD", CharSet = CharSet.Ansi)]
        public static extern int InPortD(int port);

        /// <summary>
        /// Each write form sends one value of its width to the given I/O port and returns a bool
        /// result.
        /// </summary>
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "OutPortB", CharSet = CharSet.Ansi)]
        public static extern bool OutPortB(int port, byte data);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "OutPortW", CharSet = CharSet.Ansi)]
        public static extern bool OutPortW(int port, Int16 data);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "OutPortD", CharSet = CharSet.Ansi)]
        public static extern bool OutPortD(int port, int data);

        /// <summary>
        /// Maps Length bytes at PhysicalAddress and stores the usable address in ppMappedMemory;
        /// the bool result gates every read and write in TbtMobiles and TbtZuri.
        /// </summary>
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "MGSupportMapMemory", CharSet = CharSet.Ansi)]
        public static extern bool MGSupportMapMemory(ulong PhysicalAddress, UInt32 Length, ref ulong ppMappedMemory, Int64 pszError, ulong ErrorSize);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "MGSupportUnmapMemory", CharSet = CharSet.Ansi)]
        public static extern bool MGSupportUnmapMemory(UInt64 pMappedMemory, UInt32 length, Int64 pszError, ulong ErrorSize);

        /// <summary>
        /// Writes byteLength bytes of data to an address obtained from MGSupportMapMemory; every
        /// caller here passes 4.
        /// </summary>
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "EtdDrvrWriteMemory", CharSet = CharSet.Ansi)]
        public static extern bool EtdDrvrWriteMemory(UInt64 memAddress, UInt64 data, UInt32 byteLength);
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "EtdDrvrReadMemory", CharSet = CharSet.Ansi)]
        internal static extern UInt64 EtdDrvrReadMemory(UInt64 memAddress, UInt32 byteLength);
        /// <summary>
        /// Takes bus, slot, offset and size and returns the value read as a UInt64.
        /// </summary>
        [DllImport("EtdDrvrSupp.dll", EntryPoint = "ReadPciConfig", CharSet = CharSet.Ansi)]
        internal static extern UInt64 ReadPciConfig(int bus, int slot, int offset, int size);
    }
}
