/*
 * Provides two helpers over the Win32 service API: one changes a service's logon account, and the
 * other reads its account and executable path. Each opens the service database, then the service,
 * makes its call, and closes the service handle before the database handle. Any failed step
 * returns false rather than throwing. GetServiceConfig sizes its buffer with a first call that is
 * expected to fail, then reads the data with a second call.
 */
using System;
using System.Runtime.InteropServices;

namespace scontrol
{
    static class SvcConfig
    {
        // Змінити обліковий запис.
        public static bool SetServiceAccountName(string serviceName, string accountName)
        {
            // SC_MANAGER_CONNECT is the only database right that OpenService requires.
            var scmHandle = MELVILIA.Common.Advapi32.OpenSCManager(null, null, MELVILIA.Common.Advapi32.SC_MANAGER_CONNECT);
            
            if (scmHandle == IntPtr.Zero)
            {
                return false;
            }

            bool ret = false;

            // https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-openservicew
            // SERVICE_CHANGE_CONFIG and SERVICE_READ_CONTROL.

            var hService = MELVILIA.Common.Advapi32.OpenService(scmHandle, serviceName, MELVILIA.Common.Advapi32.SERVICE_GENERIC_WRITE);

            // If OpenService fails, ret stays false, but the database handle is still closed
            // below.
            if (hService != IntPtr.Zero)
            {
                unsafe
                {
                    // fixed pins both strings and yields null-terminated pointers. The password is
                    // a pointer to an empty string, not null, so the password is set to empty
                    // rather than left unchanged.
                    fixed (char* pAccountName = accountName, pPassword = "")
                    {
                        // unchecked((int)0xFFFFFFFF) equals -1 and fits the int parameters. ret
                        // takes the call's own success flag.
                        ret = MELVILIA.Common.Advapi32.ChangeServiceConfig(
                        hService,
                        unchecked((int)0xFFFFFFFF),                // No change in service type.
                        unchecked((int)0xFFFFFFFF),                // No change in service start type.
                        unchecked((int)0xFFFFFFFF),                // No change in error control.
                        null,               // No change in binary file name.
                        null,               // No change in load ordering group. 
                        null,               // No change in tag identifier.
                        null,               // No change in dependencies.
                        pAccountName,       // Change service account name.
                        pPassword,          // Change password.
                        null);              // No change in display name.
                    }
                }

                MELVILIA.Common.Advapi32.CloseServiceHandle(hService);
            }

            // The database handle is closed in every path where it was opened.
            MELVILIA.Common.Advapi32.CloseServiceHandle(scmHandle);
            return ret;
        }

        // Отримати обліковий запис та шлях до виконуваного файлу служби.
        public static unsafe bool GetServiceConfig(string serviceName, out string accountName, out string binaryPath)
        {
            var scmHandle = MELVILIA.Common.Advapi32.OpenSCManager(null, null, MELVILIA.Common.Advapi32.SC_MANAGER_CONNECT);

            if (scmHandle == IntPtr.Zero)
            {
                accountName = null;
                binaryPath = null;

                return false;
            }

            // Stays false unless both QueryServiceConfig calls succeed.
            bool ret = false;

            // https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-openservicew
            // SERVICE_QUERY_CONFIG

            var hService = MELVILIA.Common.Advapi32.OpenService(scmHandle, serviceName, MELVILIA.Common.Advapi32.SERVICE_GENERIC_READ);

            // The outs are cleared before any branch, so every failure path returns null for both.
            accountName = null;
            binaryPath = null;

            if (hService != IntPtr.Zero)
            {
                // Дослідимо потрібний буфер (122 - ERROR_INSUFFICIENT_BUFFER).
                int bufSize;
                // If the first call fails with any error other than 122, no buffer is allocated
                // and the method returns false.
                if (!MELVILIA.Common.Advapi32.QueryServiceConfig(hService, IntPtr.Zero, 0, out bufSize) && 
                    (Marshal.GetLastWin32Error() == 122))
                {
                    // Отримаємо необхідні дані.
                    IntPtr buffer = Marshal.AllocHGlobal(bufSize);
                    // bufSize is reused as the out argument and gets overwritten with the byte
                    // count reported by the call.
                    if (MELVILIA.Common.Advapi32.QueryServiceConfig(hService, buffer, bufSize, out bufSize))
                    {
                        // Зберемо дані у структуру.
                        MELVILIA.Common.Advapi32.QUERY_SERVICE_CONFIG qscStr = new MELVILIA.Common.Advapi32.QUERY_SERVICE_CONFIG();
                        // Copies the fixed fields into qscStr; its char* fields still point into
                        // buffer, so they are only valid until FreeHGlobal.
                        Marshal.PtrToStructure(buffer, qscStr);

                        // І вже отрмуємо потрібні нам дані.
                        if (qscStr.lpServiceStartName != null)
                        {
                            // new string(char*) copies characters up to the null terminator, so
                            // the value survives the buffer being freed.
                            accountName = new string(qscStr.lpServiceStartName);
                        }

                        if (qscStr.lpBinaryPathName != null)
                        {
                            // Every double quote is removed, so "\"C:\\App\\svc.exe\" -k" becomes
                            // "C:\\App\\svc.exe -k", with any arguments kept.
                            binaryPath = new string(qscStr.lpBinaryPathName).Replace("\"", "");
                        }

                        // Success does not guarantee either out value is non-null, because a null
                        // pointer in the structure leaves it null.
                        ret = true;
                    }

                    // Freed only after both strings have been copied out of it.
                    Marshal.FreeHGlobal(buffer);
                }

                MELVILIA.Common.Advapi32.CloseServiceHandle(hService);
            }

            MELVILIA.Common.Advapi32.CloseServiceHandle(scmHandle);
            return ret;
        }
    }
}
