using MELVILIA.Common;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace scontrol
{
    /// <summary>
    /// Changes the logon account of an installed Windows service through the Service Control
    /// Manager. Every other setting of the service is left as it is.
    /// </summary>
    static class SvcConfig
    {

        /// <summary>
        /// Returns true only when ChangeServiceConfig succeeds. Returns false when the manager or
        /// the service cannot be opened, and nothing is changed in that case.
        /// </summary>
        public static unsafe bool SetServiceAccountName( string serviceName,
            string accountName)
        {
            // These are the least access rights the calls need: connecting to the manager, then
            // reading and changing one service's configuration.
            const int SC_MANAGER_CONNECT = 0x0001;
            const int READ_CONTROL = 0x20000;
            const int SERVICE_CHANGE_CONFIG = 0x0002;

            IntPtr handle;
            IntPtr handle2;
            bool flag = false;

            // Open OSCM
            handle = Advapi32.OpenSCManager(null,
                null, SC_MANAGER_CONNECT);
            if (handle == IntPtr.Zero)
            {
                return flag;
            }
            // Open Service
            handle2 = Advapi32.OpenService(handle, serviceName,
                READ_CONTROL | SERVICE_CHANGE_CONFIG);
            // The manager handle is closed on both paths, so a missing service or a denied open
            // leaks no handle.
            if (handle2 != IntPtr.Zero)
            {
                // The strings are pinned so that raw char pointers can be passed to the native
                // call. They stay valid only inside these blocks.
                fixed (char* str2 = accountName)
                {
                    // SERVICE_NO_CHANGE keeps the service type, start type and error control. The
                    // null arguments leave the binary path, group, tag and dependencies unchanged.
                    fixed(char* str = "")
                           flag = Advapi32.ChangeServiceConfig(handle2,
                        Advapi32.SERVICE_NO_CHANGE, Advapi32.SERVICE_NO_CHANGE,
                        Advapi32.SERVICE_NO_CHANGE, null, null, null, null,
                        str2, str, null);
                    Marshal.GetLastWin32Error();
                }
                // The service handle is closed before the manager handle that it was opened
                // through.
                Advapi32.CloseServiceHandle(handle2);
            }
            Advapi32.CloseServiceHandle(handle);

            return flag;
        }


    }
}
