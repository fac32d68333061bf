/*
 * Exchanges data with a main window in another process. Commands are packed into a buffer and sent
 * with WM_COPYDATA to a window handle read from named shared memory. Proxy settings come back
 * through a second shared memory block whose first four bytes hold the payload length. Failures
 * while saving or loading the proxy are swallowed, so callers get no error signal.
 */
using System;
using System.ComponentModel;
using System.IO;
using MELVILIA.Common;
using System.Runtime.InteropServices;

namespace update
{
    internal static class MessageToMainProc
    {

        /// <summary>
        /// The proxy is serialized with ToStream and sent as CmdSaveUserProxy. The send result is
        /// ignored and any exception is swallowed.
        /// </summary>
        public static void SaveUserProxy(MessageToMain.UserProxy proxy)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    proxy.ToStream(stream);
                    byte[] buff = stream.ToArray();
                    SendMessage(MessageToMain.CopyDataCommand.CmdSaveUserProxy, buff);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The proxy is set to a new default instance first, so on any failure or a zero length the
        /// caller still gets defaults.
        /// </summary>
        public static void LoadUserProxy(out MessageToMain.UserProxy proxy)
        {
            proxy = new MessageToMain.UserProxy();
            try
            {
                // Only four bytes are read first, to learn the payload length. A failed read
                // yields null, and the conversion then throws into the catch below.
                int buffLen = BitConverter.ToInt32(ReadSharedMemory(4, UpdGlobals.SH_GET_USER_PROXY_CONFIG_INSTANCE), 0);
                if (buffLen > 0)
                {
                    // The length prefix is read again with the data, so a length of 100 reads 104
                    // bytes and the stream skips the first 4.
                    byte[] buff = ReadSharedMemory(buffLen + 4, UpdGlobals.SH_GET_USER_PROXY_CONFIG_INSTANCE);
                    using (var stream = new MemoryStream(buff, 4, buff.Length-4))
                    {
                        proxy.FromStream(stream);
                    }
                }
            }
            catch
            { }
        }

        public static void ShowCloseWnd()
        {
            SendMessage(MessageToMain.CopyDataCommand.CmdShowCloseWnd, new byte[1]);
        }

        /// <summary>
        /// Buffer layout is the command id in bytes 0–3, the parameter length in bytes 4–7, then
        /// the parameter. A 1-byte parameter gives a 9-byte buffer. Returns false only when the
        /// window handle could not be read.
        /// </summary>
        static bool SendMessage(MessageToMain.CopyDataCommand msgType, byte[] paramBuff)
        {
            bool isOk = false;
            // The handle is stored as 8 bytes and read as Int64.
            var mainWinHndBuff = ReadSharedMemory(8, UpdGlobals.SH_WIN_HANDLE_NAME_INSTANCE);
            if (mainWinHndBuff != null)
            {
                var hndWindow = new IntPtr(BitConverter.ToInt64(mainWinHndBuff, 0));
                var copyData = new WinApi.COPYDATASTRUCT();
                byte[] buff = new byte[paramBuff.Length + 8];

                copyData.lpData = Marshal.AllocHGlobal(buff.Length);

                Array.Copy(BitConverter.GetBytes((uint)msgType), 0, buff, 0, 4);//Тип сообщения
                Array.Copy(BitConverter.GetBytes((uint)paramBuff.Length), 0, buff, 4, 4); //Длина заголовка
                Array.Copy(paramBuff, 0, buff, 8, paramBuff.Length);//Заголовок

                Marshal.Copy(buff, 0, copyData.lpData, buff.Length);
                copyData.cbData = buff.Length;
                copyData.dwData = IntPtr.Zero;
                IntPtr copyDataStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));
                Marshal.StructureToPtr(copyData, copyDataStructPtr, false);

                // SendMessage blocks until the receiver has handled WM_COPYDATA, so both unmanaged
                // blocks can be freed right after.
                WinApi.SendMessage(hndWindow, WinApi.WM_COPYDATA, IntPtr.Zero, copyDataStructPtr);
                Marshal.FreeHGlobal(copyDataStructPtr);
                Marshal.FreeHGlobal(copyData.lpData);
                isOk = true;
            }
            return isOk;
        }
 
        /// <summary>
        /// Returns null for size 0 or when the read throws. A Win32Exception while opening becomes
        /// an UpdateException holding the native code in hex, for example 2 gives "0x2".
        /// </summary>
        private static byte[] ReadSharedMemory(int buffSize, string shMemName)
        {
            if (buffSize == 0)
                return null;
            try
            {
                using (var mem = new SharedMemory(shMemName, (uint)buffSize))
                {
                    byte[] buff = null;
                    try
                    {
                        mem.Read(buffSize, out buff);
                    }
                    catch
                    { }
                    return buff;
                }
            }
            catch (Win32Exception e)
            {
                throw new UpdateException(String.Format("0x{0:X}", e.NativeErrorCode));
            }
        }

    }

}
