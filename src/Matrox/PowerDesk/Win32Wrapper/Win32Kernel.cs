/*
 * Declarations for the Win32 token, privilege and window-owner calls, and one helper that creates
 * a new empty file that every account can write. CreateAccessibleFile builds a security descriptor
 * in unmanaged memory and gives it a null DACL. It passes the descriptor through
 * SECURITY_ATTRIBUTES to CreateFile with CREATE_NEW, closes the handle, and frees the memory in a
 * finally block. The token constants and structs are public for callers of OpenProcessToken,
 * LookupPrivilegeValue and AdjustTokenPrivileges, while the file-creation members are private.
 */
using System;
using System.Runtime.InteropServices;

namespace Matrox.PowerDesk.Win32Wrapper
{
    /// <summary>
    /// Contains wrappers to Win32 API calls pertaining to processes, tokens and files.
    /// </summary>
    public class Win32Kernel
    {
        /// <summary>
        /// Access flags for OpenProcessToken, combined with OR; both together give 0x0028.
        /// </summary>
        public const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        public const int TOKEN_QUERY = 0x0008;
        /// <summary>
        /// Set in LUID_AND_ATTRIBUTES.Attributes to turn the privilege on through
        /// AdjustTokenPrivileges.
        /// </summary>
        public const int SE_PRIVILEGE_ENABLED = 0x00000002;

        private const int GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// CreateFile fails if the file already exists, so an existing file keeps its own security
        /// and the helper returns false.
        /// </summary>
        private const int CREATE_NEW = 1;
        private const int FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int SECURITY_DESCRIPTOR_REVISION = 1;
        private const int SECURITY_DESCRIPTOR_MIN_LENGTH = 64;

        /// <summary>
        /// A 64-bit locally unique identifier in two 32-bit halves, filled in by
        /// LookupPrivilegeValue.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public int LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public int Attributes;
        }

        /// <summary>
        /// Holds exactly one privilege, so PrivilegeCount must be 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privilege;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// On success the token handle is written to tokenHandle, and it has to be closed with
        /// CloseHandle.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError=true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle);

        [DllImport("Advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool LookupPrivilegeValue(string systemName, string name, ref LUID luid);

        /// <summary>
        /// With SetLastError set, Marshal.GetLastWin32Error shows whether every privilege was
        /// assigned even when the call returns true.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError=true)]
        public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, int disableAllPrivileges,
            ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// Fills processId with the id of the process that owns the window; returns its thread id.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int processId);

        [DllImport("Advapi32.dll", SetLastError=true)]
        private static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, int revision);

        [DllImport("Advapi32.dll", SetLastError=true)]
        private static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool daclPresent,
            IntPtr pDacl, bool daclDefaulted);

        [DllImport("Kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern IntPtr CreateFile(string fileName, int desiredAccess, int shareMode,
            ref SECURITY_ATTRIBUTES securityAttributes, int creationDisposition, int flagsAndAttributes,
            IntPtr templateFile);

        [DllImport("Kernel32.dll", SetLastError=true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Creates a new empty file with a null DACL, so that every account (the services as well
        /// as each user) can write it later. The security only takes effect at creation time.
        /// </summary>
        public static bool CreateAccessibleFile(string path)
        {
            // Freed in the finally block on every path, including both early returns.
            IntPtr descriptor = Marshal.AllocHGlobal(SECURITY_DESCRIPTOR_MIN_LENGTH);
            try
            {
                // A present but null DACL grants all access to everyone. The second call is
                // skipped if initialization fails.
                if (!InitializeSecurityDescriptor(descriptor, SECURITY_DESCRIPTOR_REVISION) ||
                    !SetSecurityDescriptorDacl(descriptor, true, IntPtr.Zero, false))
                {
                    return false;
                }
                SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES();
                // Windows requires nLength to hold the struct's size.
                attributes.nLength = Marshal.SizeOf(attributes);
                attributes.lpSecurityDescriptor = descriptor;
                // Share mode 0 keeps other opens out only while this handle is held.
                IntPtr file = CreateFile(path, GENERIC_WRITE, 0, ref attributes, CREATE_NEW, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                // CreateFile reports failure as INVALID_HANDLE_VALUE (-1), not as zero.
                if (file == new IntPtr(-1))
                {
                    return false;
                }
                CloseHandle(file);
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(descriptor);
            }
        }
    }
}
