using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// DES with a machine-bound key (the disk id) for the registration counters. The key is cut or
    /// padded with '0' to 8 bytes, so a null or short key still works.
    /// </summary>
    public static class CustomDESEncode
    {
        private static string _key;
        public static string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>Encrypts the text and gives it as Base64.</summary>
        public static string DesEncrypt(string plain)
        {
            byte[] keyBytes = new byte[8];
            byte[] raw = Encoding.UTF8.GetBytes((_key ?? "").PadRight(8, '0'));
            Array.Copy(raw, keyBytes, 8);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(keyBytes, keyBytes), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
