/*
 * Encrypts strings to DES bytes and back, with a given key and IV or with fixed defaults. Encrypt
 * writes the text plus a line break through a CryptoStream into memory; Decrypt reads everything
 * back and strips that one break, so a round trip with the same key and IV returns the original
 * text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Solrenix.Converter
{
    public static class Converter
    {
        #region Static Methods

        /// <summary>
        /// DES takes an 8-byte key and an 8-byte IV, so each encoded default must be exactly 8
        /// bytes long.
        /// </summary>
        private static  byte[] GetDefaultKey()
        {
            return Encoding.Default.GetBytes("KEY_HERE");
        }

        private static byte[] GetDefaultIV()
        {
            return Encoding.Default.GetBytes("IV__HERE");
        }

        public static byte[] Encrypt(string text)
        {
            return Encrypt(text, GetDefaultKey(), GetDefaultIV());
        }

        public static byte[] Encrypt(string text, byte[] Key, byte[] IV)
        {
            var cryptoProvider = new DESCryptoServiceProvider { Key = Key, IV = IV };

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.WriteLine(text);
            // Closing the writer flushes the final padded block into the MemoryStream, whose
            // ToArray still works after the stream is closed.
            sw.Close();
            cs.Close();
            byte[] buffer = ms.ToArray();
            ms.Close();
            return buffer;
        }

        public static string Decrypt(byte[] bytes)
        {
            return Decrypt(bytes, GetDefaultKey(), GetDefaultIV());
        }

        public static string Decrypt(byte[] bytes, byte[] Key, byte[] IV)
        {
            var cryptoProvider = new DESCryptoServiceProvider { Key = Key, IV = IV };

            MemoryStream ms = new MemoryStream(bytes);
            CryptoStream cs = new CryptoStream(ms, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs);
            string val = sr.ReadToEnd();
            // Removes only the break that Encrypt added: a trailing CR LF drops two characters and
            // a lone LF drops one.
            if (val.EndsWith("\n"))
                val = val.Remove(val.Length - (val.EndsWith("\r\n") ? 2 : 1));
            sr.Close();
            cs.Close();
            ms.Close();
            return val;
        }

        #endregion
    }
}
