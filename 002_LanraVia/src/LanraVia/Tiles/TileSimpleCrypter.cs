/*
 * Scrambles and restores map tile images by XOR-ing the middle of their bytes with a key derived
 * from a password. The constructor builds the key, offsets and minimum length only for version 1.
 * ScrambleImage rewrites a stream in place and RestoreImage undoes it on a byte array; this works
 * because XOR with the same key byte at the same position is its own inverse. MakePw and CheckSum
 * are standalone helpers that derive a password from a serial text and a numeric checksum string.
 */
using System.Collections.Generic;
using System.Text;

namespace LanraVia.Tiles
{


#region CRYPTER (EX DESCRYPTER)

  public class TileSimpleCrypter
  {
    private byte[] _key{get;set;}
    private int _offset1;
    private int _offset2;
    private int _minLength;
    private int _keyLength;
    
    public TileSimpleCrypter(string password, int version)
    {
      
      if (version == 1)
      {
        var contentHeaders = new List<string>();
        contentHeaders.Add(  "KEY_PART_01_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_02_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_03_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_04_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_05_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_06_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_07_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_08_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_09_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_10_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_11_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_12_PLACEHOLDER");
        contentHeaders.Add(  "KEY_PART_13_PLACEHOLDER");
        
        
        var contenthdrsbuilder = new StringBuilder();
    
        // incorporate password
        var pwarr = password.ToCharArray();
        // After each of the 13 fixed parts, the password is appended with every char shifted by
        // part index plus one, e.g. "ab" gives "bc" after part 0 and "cd" after part 1.
        for (var i = 0; i < contentHeaders.Count; i++)
        {
          contenthdrsbuilder.Append(contentHeaders[i]);

          foreach(var ch in pwarr)
          {
            var ii = (int) ch + i + 1;
            contenthdrsbuilder.Append((char) ii);
          }
        }
    
        // UTF-8 encodes shifted chars above 127 as several bytes, so _keyLength can exceed the
        // character count.
        _key = System.Text.Encoding.UTF8.GetBytes(contenthdrsbuilder.ToString());
        _keyLength = _key.Length;
        // _offset1 bytes at the start and _offset2 bytes at the end are left unchanged.
        _offset1 = 500;
        _offset2 = 50;
        _minLength = 1000;
      }
    }

    
    public void ScrambleImage(System.IO.Stream str)
    {
      int readLength = (int)str.Length;
      // Streams shorter than 1000 bytes are left as they are.
      if (readLength < _minLength)
        return;

      byte[] b1 = new byte[readLength];

      str.Position = 0;
      str.Read(b1, 0, readLength);
      
      // With 1200 bytes, indices 500 through 1149 are XOR-ed; the key index comes from the
      // absolute position, so scrambling and restoring line up.
      for (int i = _offset1; i < readLength - _offset2; i++)
        b1[i] = (byte)(b1[i] ^ _key[i % _keyLength]);

      str.Position = 0;
      str.Write(b1, 0, readLength);
      // Rewound so the caller can read the scrambled data from the start.
      str.Position = 0;
    }

    /// <summary>
    /// Changes the array in place with the same range and key positions as ScrambleImage.
    /// </summary>
    public void RestoreImage(byte[] b1)  //  restore second version
    {
      int readLength = b1.Length;
      if (readLength < _minLength)
        return;
      
      for (int i = _offset1; i < readLength-_offset2; i++)
        b1[i] = (byte)(_key[i % _keyLength] ^ b1[i]);
    }

    

    
    
    public static string MakePw(string serial)
    {
      // Serial "12-36" becomes "12236" + "12shG" + "q" = "1223612shGq".
      var s1 = serial.Replace("-", "2") + serial.Replace("-", "s").Replace("3", "h").Replace("6", "G");
      return s1 + "q";      
    }

    public static string CheckSum(string password)
    {
      long sn = 0;
      int pos = 0;
      if (!string.IsNullOrEmpty(password))
      {
        foreach (char ch in password.ToCharArray())
        {
          // Adds each char's low byte plus its position, e.g. "AB" gives 65+0 + 66+1 = 132; null
          // or empty input gives "0".
          sn = sn + (byte)ch + pos++;
        }
      }
      return sn.ToString();
    }
  }
#endregion 

  
}
