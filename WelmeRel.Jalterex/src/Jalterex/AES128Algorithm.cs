using System.IO;
using System.Security.Cryptography;

namespace WelmeRel.Jalterex
{
  /// <summary>
  /// provides a set of static methods to decrypt AES-128 ciphered data
  /// </summary>
  public static class AES128Algorithm
  {
    /// <summary>
    /// Decrypts AES data in CBC mode using the given key and IV; the key and IV lengths must suit
    /// the algorithm or setting them throws.
    /// </summary>
    public static byte[] DecryptStringFromBytes(byte[] arrCipherText, byte[] arrKey, byte[] arrIV)
    {
      using (RijndaelManaged algorithm = new RijndaelManaged())
      {
        // setup the decryption algorithm;
        algorithm.Key = arrKey;
        algorithm.IV = arrIV;
        algorithm.Mode = CipherMode.CBC;
        // With no padding the cipher text length must be a whole number of blocks, and the output
        // keeps any padding bytes the sender added.
        algorithm.Padding = PaddingMode.None;
        ICryptoTransform decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);

        // decrypt
        using (MemoryStream msEncrypt = new MemoryStream(arrCipherText))
        using (MemoryStream msDecrypt = new MemoryStream())
        using (CryptoStream csDecrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read))
        {
          // Read the decrypted bytes from the decrypting stream
          // and place them in a MemoryStream
          byte[] arrBuffer = new byte[4096];
          // Reads in 4096 byte chunks until the stream returns zero, so input of any length is
          // drained fully.
          int iCount = csDecrypt.Read(arrBuffer, 0, arrBuffer.Length);
          while (iCount > 0)
          {
            msDecrypt.Write(arrBuffer, 0, iCount);
            iCount = csDecrypt.Read(arrBuffer, 0, arrBuffer.Length);
          }

          csDecrypt.Flush();
          return msDecrypt.ToArray();
        }
      }
    }
  }
}
