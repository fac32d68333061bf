/*
 * Shares a block of bytes between processes through a named, paging-file-backed Win32 file
 * mapping. The constructor attaches to an existing mapping of that name or creates one of maxSize
 * bytes. Write and Read each map a short-lived view at offset 0, copy the bytes, and unmap it
 * before returning. Lock instead maps the whole _MaxSize range read-write and hands out a stream
 * over it, which stays valid until Unlock or Dispose. While that stream is held, Write, Read and a
 * second Lock throw. All four are serialized on the instance through lock(this).
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace MELVILIA.Common
{
    public class SharedMemory : IDisposable
    {
        /// <summary>
        /// Handle of the named mapping; Dispose resets it to IntPtr.Zero after closing it.
        /// </summary>
        private IntPtr _Handle = IntPtr.Zero;
        /// <summary>
        /// Non-null from Lock until Unlock, and this is the flag Write, Read and Lock test to
        /// refuse access while a view is held.
        /// </summary>
        private UnmanagedMemoryStream _LockedStream = null;
        private IntPtr _LockedMem = IntPtr.Zero;
        /// <summary>
        /// Lock uses this as its view size, but if the mapping already existed under this name, the
        /// creator of the mapping set its real size.
        /// </summary>
        private UInt32 _MaxSize = 0;

        public SharedMemory(string name, UInt32 maxSize)
        {
            _MaxSize = maxSize;

            // Opening first lets another process that uses the same name attach to the same bytes,
            // and a new mapping is created only when opening fails.
            _Handle = WinApi.OpenFileMapping(WinApi.FileMapAccess.FileMapWrite | WinApi.FileMapAccess.FileMapRead, false, name);
            if (_Handle == IntPtr.Zero)
            {
                // INVALID_HANDLE_VALUE backs the mapping with the paging file, and the size is
                // passed as the low 32 bits with the high part 0.
                _Handle = WinApi.CreateFileMapping(WinApi.INVALID_HANDLE_VALUE, IntPtr.Zero, WinApi.FileMapProtection.PageReadWrite, 0, maxSize, name);
                if (_Handle == IntPtr.Zero)
                {
                    throw new Exception(String.Format("0x{0:X}", Marshal.GetLastWin32Error()));
                }
            }
        }

        public void Dispose()
        {
            // An outstanding Lock view is released before the handle closes, and the check keeps
            // Unlock's not-locked exception from firing here.
            if (this._LockedStream != null)
            {
                this.Unlock();
            }

            if (this._Handle != IntPtr.Zero)
            {
                WinApi.CloseHandle(_Handle);
                this._Handle = IntPtr.Zero;
            }
        }

        public unsafe void Write(byte[] data)
        {
            lock (this)
            {
                if (this._LockedStream != null)
                    throw new Exception("SharedMemory already locked!");

                // Each call maps data.Length bytes at offset 0, so writing 10 bytes replaces bytes
                // 0-9 and leaves the rest of the mapping as it was.
                IntPtr mapped = WinApi.MapViewOfFile(this._Handle, WinApi.FileMapAccess.FileMapWrite, 0, 0, data.Length);
                if (mapped == IntPtr.Zero)
                {
                    throw new Exception(String.Format("0x{0:X}", Marshal.GetLastWin32Error()));
                }

                try
                {
                    using (var s = new UnmanagedMemoryStream((byte*)mapped.ToPointer(), data.Length, data.Length, FileAccess.Write))
                    {
                        s.Write(data, 0, data.Length);
                    }
                }
                finally
                {
                    // Unmapping in finally releases the view even when the copy throws.
                    WinApi.UnmapViewOfFile(mapped);
                }
            }
        }

        public unsafe void Read(int size, out byte[] data)
        {
            lock (this)
            {
                if (this._LockedStream != null)
                    throw new Exception("SharedMemory already locked!");

                // Reads from offset 0 through a read-only view, so the caller must already know
                // how many bytes the writer stored.
                IntPtr mapped = WinApi.MapViewOfFile(this._Handle, WinApi.FileMapAccess.FileMapRead, 0, 0, size);
                if (mapped == IntPtr.Zero)
                {
                    throw new Exception(String.Format("0x{0:X}", Marshal.GetLastWin32Error()));
                }

                try
                {
                    using (var s = new UnmanagedMemoryStream((byte*)mapped.ToPointer(), size, size, FileAccess.Read))
                    {
                        data = new byte[size];
                        s.Read(data, 0, size);
                    }
                }
                finally
                {
                    WinApi.UnmapViewOfFile(mapped);
                }
            }
        }

        /// <summary>
        /// Keeps a read-write view of all _MaxSize bytes mapped until Unlock, and the returned
        /// stream points straight into that view.
        /// </summary>
        public unsafe Stream Lock()
        {
            lock (this)
            {
                if (this._LockedStream != null)
                    throw new Exception("SharedMemory already locked!");

                this._LockedMem = WinApi.MapViewOfFile(this._Handle, WinApi.FileMapAccess.FileMapWrite | WinApi.FileMapAccess.FileMapRead, 0, 0, (int)this._MaxSize);
                if (this._LockedMem == IntPtr.Zero)
                {
                    throw new Exception(String.Format("0x{0:X}", Marshal.GetLastWin32Error()));
                }

                // Length and capacity are both _MaxSize, so the stream starts at position 0 with
                // every byte readable and cannot grow past the view.
                this._LockedStream = new UnmanagedMemoryStream((byte*)this._LockedMem.ToPointer(), (int)this._MaxSize, this._MaxSize, FileAccess.ReadWrite);

                return this._LockedStream;
            }
        }

        public void Unlock()
        {
            lock (this)
            {
                if (this._LockedStream != null)
                {
                    // The stream is disposed before the view is unmapped, so it no longer refers
                    // to released memory.
                    this._LockedStream.Dispose();
                    this._LockedStream = null;

                    if (this._LockedMem != IntPtr.Zero)
                    {
                        WinApi.UnmapViewOfFile(this._LockedMem);
                        this._LockedMem = IntPtr.Zero;
                    }
                }
                else
                {
                    // Calling Unlock without a held Lock is treated as an error.
                    throw new Exception("SharedMemory not locked!");
                }
            }
        }

    }
}
