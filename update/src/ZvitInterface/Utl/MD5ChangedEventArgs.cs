/*
 * Event arguments that carry a private copy of data, given as bytes or a string; the changed event
 * also carries the hash string passed in.
 */
using System;

namespace ZvitInterface.Utl
{
  public class MD5ChangingEventArgs : EventArgs
  {
    public readonly byte[] NewData;

    public MD5ChangingEventArgs(byte[] data)
    {
      // Copying means later writes to the caller's array don't show in NewData.
      byte[] newData = new byte[data.Length];
      for (int ctr = 0; ctr < data.Length; ctr++)
      {
        newData[ctr] = data[ctr];
      }
      NewData = newData;
    }

    public MD5ChangingEventArgs(string data)
    {
      // Each char is cast to its low 8 bits, so 'A' gives 0x41, but chars above U+00FF lose their
      // high byte.
      byte[] newData = new byte[data.Length];
      for (int ctr = 0; ctr < data.Length; ctr++)
      {
        newData[ctr] = (byte)data[ctr];
      }
      NewData = newData;
    }
  }

  public class MD5ChangedEventArgs : EventArgs
  {
    public readonly byte[] NewData;
    public readonly string FingerPrint;

    public MD5ChangedEventArgs(byte[] data, string HashedValue)
    {
      byte[] newData = new byte[data.Length];
      for (int ctr = 0; ctr < data.Length; ctr++)
      {
        newData[ctr] = data[ctr];
      }
      NewData = newData;
      FingerPrint = HashedValue;
    }

    public MD5ChangedEventArgs(string data, string HashedValue)
    {
      byte[] newData = new byte[data.Length];
      for (int ctr = 0; ctr < data.Length; ctr++)
      {
        newData[ctr] = (byte)data[ctr];
      }
      NewData = newData;
      FingerPrint = HashedValue;
    }
  }
}
