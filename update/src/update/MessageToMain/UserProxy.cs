/*
 * Reads and writes proxy settings as three length-prefixed strings in code page 1251 (URL, user
 * name and password), followed by one flag byte. FromStream must read the fields in the order
 * ToStream writes them.
 */
using System.IO;
using System.Text;

namespace update.MessageToMain
{
  internal class UserProxy 
  {
    public string Url;
    public string UserName;
    public string UserPswd;
    public bool UseProxy;

    public void FromStream(Stream stm)
    {
      Encoding enc= Encoding.GetEncoding( 1251 );
      // The reader is not disposed, so the caller's stream stays open.
      BinaryReader br= new BinaryReader( stm, enc );

      short size= br.ReadInt16();
      // A zero or negative length yields null, so an empty string written by ToStream comes back
      // as null.
      if( size > 0 )
        Url= enc.GetString( br.ReadBytes( size ) );
      else
        Url= null;

      size= br.ReadInt16();
      if( size > 0 )
        UserName= enc.GetString( br.ReadBytes( size ) );
      else
        UserName= null;

      size= br.ReadInt16();
      if( size > 0 )
        UserPswd= enc.GetString( br.ReadBytes( size ) );
      else
        UserPswd= null;

      // Any nonzero byte reads as true.
      UseProxy= br.ReadByte() != 0;
    }

    
    public void ToStream( Stream stm )
    {
      Encoding enc= Encoding.GetEncoding( 1251 );
      BinaryWriter bw= new BinaryWriter( stm, enc );

      byte[] bs;
      if( !string.IsNullOrEmpty(Url) )
      {
        bs= enc.GetBytes( Url );
        // The Int16 prefix counts encoded bytes, not chars, e.g. "abc" writes 3 and then three
        // bytes.
        bw.Write( (short)bs.Length );
        bw.Write( bs );
      }
      else
        bw.Write( (short)0 );

      if( !string.IsNullOrEmpty(UserName) )
      {
        bs= enc.GetBytes( UserName );
        bw.Write( (short)bs.Length );
        bw.Write( bs );
      }
      else
        bw.Write( (short)0 );

      if( !string.IsNullOrEmpty(UserPswd) )
      {
        bs= enc.GetBytes( UserPswd );
        bw.Write( (short)bs.Length );
        bw.Write( bs );
      }
      else
        bw.Write( (short)0 );

      bw.Write( (byte)( UseProxy ? 1 : 0 ) );
    }
  }
}
