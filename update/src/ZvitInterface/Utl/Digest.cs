/*
 * Holds a 128-bit digest as four words seeded with the MD5 initial values, and renders it as 32
 * hex characters or as 16 bytes. MD5Helper supplies the byte swap and rotate used on such words.
 */
using System;

namespace ZvitInterface.Utl
{

  /// <summary>
  /// contains a 16byte message Digest e.g. result of MD5 calculation
  /// provides ToString methode to get the canonical 32 char hex string
  /// </summary>
  public sealed class Digest
  {
    public uint A, B, C, D;

    public Digest()
    {
      A= 0x67452301;
      B= 0xefcdab89;
      C= 0x98badcfe;
      D= 0x10325476;
    }

    public override string ToString()
    {
      // Each word is byte-swapped before X8 formatting, so A = 0x67452301 prints as 01234567, its
      // bytes in low-first order.
      return MD5Helper.ReverseByte(A).ToString("X8") +
            MD5Helper.ReverseByte(B).ToString("X8") +
            MD5Helper.ReverseByte(C).ToString("X8") +
           MD5Helper.ReverseByte(D).ToString("X8");
    }

    public byte[] GetBytes()
    {
      byte[] Res= new byte[16];
      Array.Copy(BitConverter.GetBytes(A), 0, Res, 0, 4);
      Array.Copy(BitConverter.GetBytes(B), 0, Res, 4, 4);
      Array.Copy(BitConverter.GetBytes(C), 0, Res, 8, 4);
      Array.Copy(BitConverter.GetBytes(D), 0, Res, 12, 4);
      
      return Res;
    }
  }

  public sealed class MD5Helper
  {
    private MD5Helper()
    {
    }

    public static uint RotateLeft(uint uiNumber, ushort shift)
    {
      // A shift of 0 gives a right shift by 32, which C# masks to 0, so the value comes back
      // unchanged.
      return (uiNumber >> 32 - shift) | (uiNumber << shift);
    }

    public static uint ReverseByte(uint uiNumber)
    {
      return (((uiNumber & 0x000000FF) << 24) |
       ((uiNumber >> 24) & 0x000000FF) |
       ((uiNumber & 0x00FF0000) >> 8) |
       ((uiNumber & 0x0000FF00) << 8));
    }
  }

}
