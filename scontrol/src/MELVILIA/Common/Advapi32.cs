/*
 * Declares the Win32 Service Control Manager functions and access-right constants that the service
 * helpers call through P/Invoke. The service handles returned by OpenSCManager and OpenService are
 * raw IntPtr values, so the caller must release each one with CloseServiceHandle.
 * QueryServiceConfig writes into a caller-allocated buffer, which Marshal.PtrToStructure then
 * reads into QUERY_SERVICE_CONFIG, whose char* fields point back into that same buffer. The
 * security-descriptor pair takes a SafeHandle instead, and RegOpenKeyEx returns its key handle as
 * an int.
 */
using System;
using System.Runtime.InteropServices;

namespace MELVILIA.Common
{
    public static class Advapi32
    {
        #region const

        /// <summary>
        /// STANDARD_RIGHTS_READ and STANDARD_RIGHTS_WRITE share one value, the Windows READ_CONTROL
        /// bit, so both generic masks below include permission to read the object's security
        /// descriptor.
        /// </summary>
        public const int STANDARD_RIGHTS_READ = 0x00020000;
        public const int STANDARD_RIGHTS_WRITE = 0x00020000;
        /// <summary>
        /// 0x000F0000 is the union of the four standard rights that every object access mask may
        /// carry.
        /// </summary>
        public const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;

        /// <summary>
        /// The SC_MANAGER_* bits are access rights on the service database handle; SvcConfig passes
        /// only SC_MANAGER_CONNECT, which is enough to call OpenService.
        /// </summary>
        public const int SC_MANAGER_CONNECT = 0x00000001;
        public const int SC_MANAGER_CREATE_SERVICE = 0x00000002;
        public const int SC_MANAGER_ENUMERATE_SERVICE = 0x00000004;
        public const int SC_MANAGER_LOCK = 0x00000008;
        public const int SC_MANAGER_QUERY_LOCK_STATUS = 0x00000010;
        public const int SC_MANAGER_MODIFY_BOOT_CONFIG = 0x00000020;

        /// <summary>
        /// The SERVICE_* bits are access rights requested on a single service handle and may be
        /// OR-ed together.
        /// </summary>
        public const int SERVICE_QUERY_CONFIG = 0x00000001;
        public const int SERVICE_CHANGE_CONFIG = 0x00000002;
        public const int SERVICE_QUERY_STATUS = 0x00000004;
        public const int SERVICE_ENUMERATE_DEPENDENTS = 0x00000008;
        public const int SERVICE_START = 0x00000010;
        public const int SERVICE_STOP = 0x00000020;
        public const int SERVICE_PAUSE_CONTINUE = 0x00000040;
        public const int SERVICE_INTERROGATE = 0x00000080;
        public const int SERVICE_USER_DEFINED_CONTROL = 0x00000100;

        /// <summary>
        /// Worked value: 0x00020000 | 0x1 | 0x4 | 0x8 | 0x80 = 0x0002008D, which covers query
        /// config, query status, enumerate dependents, interrogate and READ_CONTROL.
        /// </summary>
        public const int SERVICE_GENERIC_READ = STANDARD_RIGHTS_READ | SERVICE_QUERY_CONFIG | SERVICE_QUERY_STATUS |
                SERVICE_ENUMERATE_DEPENDENTS | SERVICE_INTERROGATE;
        /// <summary>
        /// Worked value: 0x00020000 | 0x2 = 0x00020002, which is READ_CONTROL plus
        /// SERVICE_CHANGE_CONFIG, the right ChangeServiceConfig needs.
        /// </summary>
        public const int SERVICE_GENERIC_WRITE = STANDARD_RIGHTS_WRITE | SERVICE_CHANGE_CONFIG;
        #endregion // const

        #region struct

        /// <summary>
        /// It is declared as a class with sequential layout so that Marshal.PtrToStructure(IntPtr,
        /// object) can fill an existing instance. Field order must match the native
        /// QUERY_SERVICE_CONFIGW, and each char* field is pointer-sized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class QUERY_SERVICE_CONFIG
        {
            public int dwServiceType;
            public int dwStartType;
            public int dwErrorControl;
            public unsafe char* lpBinaryPathName;
            public unsafe char* lpLoadOrderGroup;
            public int dwTagId;
            public unsafe char* lpDependencies;
            public unsafe char* lpServiceStartName;
            public unsafe char* lpDisplayName;
        }

        #endregion // struct

        #region DllImport

        /// <summary>
        /// Returns IntPtr.Zero on failure, with the error available through
        /// Marshal.GetLastWin32Error because SetLastError is true. Null names select the local
        /// machine and its active database.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManager(
                                 string machineName,
                                 string databaseName,
                                 int access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenService(
                                 IntPtr databaseHandle,
                                 string serviceName,
                                 int access);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CloseServiceHandle(IntPtr handle);


        /// <summary>
        /// When called with IntPtr.Zero and a size of 0, this returns false and puts the required
        /// byte count in bytesNeeded; SvcConfig uses exactly that two-call sequence.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool QueryServiceConfig(
            IntPtr serviceHandle,
            IntPtr query_service_config_ptr,
            int bufferSize,
            out int bytesNeeded);


        /// <summary>
        /// Any string pointer must be null-terminated and stay pinned for the whole call. A null
        /// pointer leaves that setting unchanged, and 0xFFFFFFFF does the same for the numeric
        /// fields.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern unsafe bool ChangeServiceConfig(
             IntPtr hService,
             int dwServiceType,
             int dwStartType,
             int dwErrorControl,
             char* lpBinaryPathName,
             char* lpLoadOrderGroup,
             int* lpdwTagId,
             char* lpDependencies,
             char* lpServiceStartName,
             char* lpPassword,
             char* lpDisplayName);


        /// <summary>
        /// Fills lpSecDesrBuf with a self-relative security descriptor; if bufSize is too small the
        /// call fails and bufSizeNeeded reports the needed size.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool QueryServiceObjectSecurity(
            SafeHandle serviceHandle,
            System.Security.AccessControl.SecurityInfos secInfo,
            byte[] lpSecDesrBuf,
            uint bufSize,
            out uint bufSizeNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetServiceObjectSecurity(
            SafeHandle serviceHandle,
            System.Security.AccessControl.SecurityInfos secInfos,
            byte[] lpSecDesrBuf);

        /// <summary>
        /// The function's result code is returned directly as an int rather than through the
        /// last-error value, and the opened key comes back in phkResult.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int ulOptions, int samDesired, out int phkResult);

        #endregion // DllImport
    }
}
