using System;
using System.IO;
using System.Text;
using ZvitInterface.UniCrypt;

namespace update
{
    /// <summary>
    /// Packed buffers and file entries of the .upd packages. A packed buffer is the Int32 unpacked
    /// length followed by Zip16Alg output; a file entry is the Int32 name length, the name in code
    /// page 1251, the Int32 packed length and the packed buffer.
    /// </summary>
    static class FilePacker
    {
        /// <summary>
        /// Reads one file entry and writes it under dstDir. Returns false at the end of the stream.
        /// </summary>
        public static bool UnPackFile(Stream src, string dstDir, out string packedName, out Int32 srcBufferlen, out string unpackedFilePath)
        {
            packedName = null;
            srcBufferlen = 0;
            unpackedFilePath = null;
            if (src.Position >= src.Length)
                return false;

            BinaryReader reader = new BinaryReader(src);
            packedName = Encoding.GetEncoding(1251).GetString(ReadBlock(reader));
            byte[] packed = ReadBlock(reader);
            srcBufferlen = packed.Length;

            // Names use the Windows separator; here it becomes the one of this system.
            unpackedFilePath = Path.Combine(dstDir, packedName.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(unpackedFilePath));
            using (MemoryStream data = UnPackBuffer(new MemoryStream(packed)))
            {
                File.WriteAllBytes(unpackedFilePath, data.ToArray());
            }
            return true;
        }

        public static MemoryStream UnPackBuffer(Stream src)
        {
            BinaryReader reader = new BinaryReader(src);
            int unpackedLen = reader.ReadInt32();
            byte[] packed = reader.ReadBytes((int)(src.Length - src.Position));
            if (unpackedLen < 0 || packed.Length < 2)
                throw new InvalidDataException(Properties.Resources.WrongFormat);

            byte[] data = new byte[unpackedLen];
            uint len = Zip16Alg.UnPackBuffer(data, data.Length, packed, packed.Length);
            return new MemoryStream(data, 0, (int)len);
        }

        public static byte[] PackBAS(byte[] data)
        {
            // Deflate may grow incompressible data by a few bytes per block.
            byte[] packed = new byte[data.Length + data.Length / 16 + 64];
            uint len = Zip16Alg.PackBuffer(packed, data, data.Length);

            byte[] result = new byte[4 + len];
            BitConverter.GetBytes(data.Length).CopyTo(result, 0);
            Buffer.BlockCopy(packed, 0, result, 4, (int)len);
            return result;
        }

        private static byte[] ReadBlock(BinaryReader reader)
        {
            return reader.ReadBytes(FormUnpack.ReadBlockLength(reader));
        }
    }
}
