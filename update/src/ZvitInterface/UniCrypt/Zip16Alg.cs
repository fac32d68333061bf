/*
 * Packs bytes into a two-byte header plus raw deflate data, and unpacks them again. PackBuffer
 * always writes the header 0x08 0x00. UnPackBuffer reads the header as an Int16: when it is zero
 * it copies the rest unchanged, and otherwise it inflates the rest.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ZvitInterface.UniCrypt
{
  public static class Zip16Alg
  {
    public static uint PackBuffer( byte[] DstBuf, byte[] SrcBuf, int SrcSize )
    {
      using( MemoryStream msOutput = new MemoryStream() )
      {
        byte[] data= new byte[1024];
        // True selects raw deflate with no zlib header or checksum, which must match
        // Inflater(true) in UnPackBuffer.
        Deflater dfl= new Deflater(Deflater.BEST_COMPRESSION, true);
        dfl.SetInput(SrcBuf, 0, SrcSize);
        dfl.Finish();
        while(!dfl.IsFinished)
        {
          int count= dfl.Deflate(data);
          if( count <= 0 )
            break;
          msOutput.Write(data, 0, count);
        }

        int compressedSize = (int)msOutput.Length;
        DstBuf[0] = 0x08;
        DstBuf[1] = 0x00;

        Buffer.BlockCopy(msOutput.ToArray(), 0, DstBuf, 2, compressedSize);
        
        // The result counts the header, e.g. 100 compressed bytes return 102, and DstBuf must hold
        // that many bytes.
        return (uint)(compressedSize + 2);
      }
    }

    public static uint UnPackBuffer( byte[] DstBuf, int DstSize, byte[] SrcBuf, int SrcSize )
    {
      // The header 0x08 0x00 reads as 8 on little-endian hosts, so PackBuffer output takes the
      // inflate path.
      if( BitConverter.ToInt16(SrcBuf, 0) == 0 )
      {
        Buffer.BlockCopy(SrcBuf, 2, DstBuf, 0, SrcSize - 2 );
        return (uint)SrcSize - 2;
      }

      using( MemoryStream msOutput = new MemoryStream(DstBuf.Length) )
      {
        Inflater inf= new Inflater(true);
        byte[] data= new byte[1024];
        inf.SetInput(SrcBuf, 2, SrcSize - 2);
        while(!inf.IsFinished)
        {
          int count= inf.Inflate(data);
          if( count <= 0 )
            break;
          msOutput.Write(data, 0, count);
        }
        int unpackedSize= (int)msOutput.Length;
        Buffer.BlockCopy(msOutput.ToArray(), 0, DstBuf, 0, unpackedSize);
        return (uint)unpackedSize;
      }
    }
  }
}
