/*
 * Opens registry subkeys with an explicit registry view flag through RegOpenKeyEx. The parent's
 * native handle is taken by reflection from RegistryKey's non-public "hkey" field. The result is
 * wrapped back into a RegistryKey.
 */
using MELVILIA.Common;
using Microsoft.Win32;
using System;
using System.Reflection;

namespace update
{
    public static class RegistryExtensions
    {
        /// <summary>
        /// Returns null when the parent or its handle is missing or the API returns a nonzero code.
        /// The view option is ORed into the read or write access mask.
        /// </summary>
        public static RegistryKey OpenSubKey(this RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options)
        {
            if (parentKey == null || GetRegistryKeyHandle(parentKey) == IntPtr.Zero)
                return null;

            int samDesired =
                (writable ? Constants.KEY_WRITE : Constants.KEY_READ) | (int)options;

            int hkResult;
            if (Advapi32.RegOpenKeyEx(GetRegistryKeyHandle(parentKey), subKeyName, 0, samDesired, out hkResult) != 0)
                return null;

            // The opened handle belongs to the returned key, which closes it on dispose.
            return PointerToRegistryKey((IntPtr)hkResult, writable, true);
        }

        public static IntPtr GetRegistryKeyHandle(RegistryKey registryKey)
        {
            if (registryKey == null)
                return IntPtr.Zero;

            // If the non-public "hkey" field is absent, GetField returns null and this line throws
            // NullReferenceException.
            return ((System.Runtime.InteropServices.SafeHandle)(typeof(RegistryKey).GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(registryKey))).DangerousGetHandle();
        }

        /// <summary>
        /// ownsHandle decides whether disposing the returned key closes the native handle.
        /// </summary>
        public static RegistryKey PointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle)
        {
            return RegistryKey.FromHandle(new Microsoft.Win32.SafeHandles.SafeRegistryHandle(hKey, ownsHandle));
        }
    }
}
