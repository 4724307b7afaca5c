/*
 * Enables or disables a privilege of the current process's token through advapi32.dll, as Windows
 * requires before a program may, for example, shut the computer down. Shutdown derives from it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ThunderboltUpdater
{
    class TokenAdjuster
    {
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;

        /// <summary>
        /// TOKEN_PRIVILEGES holding a single privilege: its count, LUID and attributes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, ref long luid);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TokPriv1Luid newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// Returns false when the token cannot be opened, the privilege name is unknown or the
        /// adjustment fails.
        /// </summary>
        public static bool EnablePrivilege(string privilege, bool enable)
        {
            IntPtr token = IntPtr.Zero;
            TokPriv1Luid tokenPrivileges = new TokPriv1Luid { Count = 1, Attr = enable ? SE_PRIVILEGE_ENABLED : 0 };

            return OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token)
                && LookupPrivilegeValue(null, privilege, ref tokenPrivileges.Luid)
                && AdjustTokenPrivileges(token, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
