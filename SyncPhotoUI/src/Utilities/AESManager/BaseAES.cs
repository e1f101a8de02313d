/*
 * Holds one process-wide 32-byte AES key in a static field and uses it to turn strings into Base64
 * ciphertext and back. The key is derived from a pass string. The constructor that takes a string
 * may replace DefaultKey and always rebuilds the key, while EncryptData and DecryptData derive it
 * from DefaultKey only when they find it null. Both public entry points delegate to the private
 * AESEncrypt and AESDecrypt, which throw on a missing key or empty input; the wrappers catch those
 * throws and log them. Because the key and DefaultKey are static, constructing any subclass
 * changes the key for every later call.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;

namespace SyncPhotoUI.Utilities.AESManager
{
    public abstract class BaseAES
    {
        /// <summary>
        /// Shared by all instances and subclasses, and null until ConvertPassKeyToByte succeeds or
        /// AesKey is assigned. AESEncrypt and AESDecrypt accept it only when it is exactly 32 bytes
        /// long.
        /// </summary>
        private static byte[] _aesKey = null;
        /// <summary>
        /// Assigning this skips the pass-string derivation. A non-null array of any length other
        /// than 32 makes the next EncryptData or DecryptData call return an empty string, because
        /// AESEncrypt or AESDecrypt throws and the wrapper catches it.
        /// </summary>
        public static byte[] AesKey
        {
            get { return BaseAES._aesKey; }
            set { BaseAES._aesKey = value; }
        }

        /// <summary>
        /// Assigning only this field does not change a key that has already been derived.
        /// EncryptData and DecryptData rebuild from it only while the key is null.
        /// </summary>
        public static string DefaultKey = "YOUR_AES_KEY";

        public BaseAES()
        {
        }

        /// <summary>
        /// DefaultKey is replaced only by a non-empty argument, but the key is re-derived in every
        /// case. A null or empty argument therefore still refreshes the key from the current
        /// DefaultKey.
        /// </summary>
        public BaseAES(string defaultKey)
        {
            if (!string.IsNullOrEmpty(defaultKey))
            {
                DefaultKey = defaultKey;
            }
            ConvertPassKeyToByte(DefaultKey);
        }

        /// <summary>
        /// Maps a pass string to 32 key bytes. Strings longer than 32 characters keep their first
        /// 32 characters, and shorter ones are UTF-8 encoded and zero-padded. For example, a
        /// 10-character ASCII string gives 10 key bytes followed by 22 zeros. A null or empty input
        /// leaves the existing key unchanged.
        /// </summary>
        private static void ConvertPassKeyToByte(string passKey)
        {
            if (string.IsNullOrEmpty(passKey))
            {
                Debug.Write("Password Key Is Null.");
                return;
            }
            if (passKey.Length > 32)
            {
                try
                {
                    // The cut is made in characters, not bytes. A long string whose first 32
                    // characters include non-ASCII ones therefore encodes to more than 32 bytes,
                    // and AESEncrypt and AESDecrypt then reject that key as invalid.
                    _aesKey = ASCIIEncoding.UTF8.GetBytes(passKey.Substring(0, 32));
                }
                catch (Exception ex)
                {
                    _aesKey = null;
                    Debug.Write("Convert Key to byte is exception[>32]:" + ex.Message);
                }
            }
            else
            {
                _aesKey = new byte[32];
                try
                {
                    byte[] keyBuffer = ASCIIEncoding.UTF8.GetBytes(passKey);
                    // At most 32 bytes are copied. A short string whose multi-byte UTF-8 encoding
                    // exceeds 32 bytes is cut here rather than rejected.
                    for (int i = 0; i < 32; i++)
                    {
                        if( i < keyBuffer.Length )
                        {
                            _aesKey[i] = keyBuffer[i];
                        }
                        else
                        {
                            _aesKey[i] = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _aesKey = null;
                    Debug.Write("Convert Key to byte is exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="toEncrypt"></param>
        /// <returns></returns>
        private static string AESEncrypt(string toEncrypt)
        {
            string ret = "";

            // These checks throw rather than return. EncryptData catches the exceptions, logs them
            // and returns an empty string.
            if (_aesKey == null)
            {
                throw new Exception("AES Encrypt Key Is Null.");
            }
            if (_aesKey.Length != 32)
            {
                throw new Exception("AES Encrypt Key Is Invalid.");
            }

            if (string.IsNullOrEmpty(toEncrypt))
            {
                throw new Exception("AES Encrypt Content Is Null.");
            }

            // A 32-byte key selects AES-256 with the default 16-byte block. PKCS7 always adds
            // padding, so the output length is the input length rounded up to the next full block:
            // 5 plain bytes give 16 cipher bytes, and 16 give 32.
            RijndaelManaged rm = new RijndaelManaged();
            rm.Key = _aesKey;
            rm.Mode = CipherMode.ECB;
            rm.Padding = PaddingMode.PKCS7;

            try
            {
                // Input is encoded as ASCII while AESDecrypt decodes UTF-8. The two give the same
                // text for ASCII-only input.
                byte[] plainData = ASCIIEncoding.ASCII.GetBytes(toEncrypt);
                ICryptoTransform encryptor = rm.CreateEncryptor();
                byte[] cipherData = encryptor.TransformFinalBlock(plainData, 0, plainData.Length);
                ret = Convert.ToBase64String(cipherData, 0, cipherData.Length);
            }
            catch (Exception ex)
            {
                // A failure inside the transform yields null here. EncryptData passes it on
                // unchanged, so its callers can receive null as well as an empty string.
                ret = null;
                Debug.Write("AESEncrypt Is Exception:" + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        private static string AESDecrypt(string toDecrypt)
        {
            string ret = "";

            if (_aesKey == null)
            {
                throw new Exception("AES Decrypt Key Is Null.");
            }
            if (_aesKey.Length != 32)
            {
                throw new Exception("AES Decrypt Key Is Invalid.");
            }

            if (string.IsNullOrEmpty(toDecrypt))
            {
                throw new Exception("AES Decrypt Content Is Null.");
            }

            RijndaelManaged rm = new RijndaelManaged();
            rm.Key = _aesKey;
            rm.Mode = CipherMode.ECB;
            rm.Padding = PaddingMode.PKCS7;

            try
            {
                // Invalid Base64, a cipher length that is not a multiple of 16, or padding that
                // does not check out under the current key all throw inside this block and end as
                // an empty result.
                byte[] cipherData = Convert.FromBase64String(toDecrypt);
                ICryptoTransform decryptor = rm.CreateDecryptor();
                byte[] plainData = decryptor.TransformFinalBlock(cipherData, 0, cipherData.Length);
                ret = ASCIIEncoding.UTF8.GetString(plainData);
            }
            catch (Exception ex)
            {
                // Failures map to an empty string here, not to null as in AESEncrypt, so
                // DecryptData never returns null.
                ret = "";
                Debug.Write("AESDecrypt Is Exception:" + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="plainStr"></param>
        /// <returns></returns>
        public static string EncryptData(string plainStr)
        {
            // Derives the key from DefaultKey on first use. The second null check catches an empty
            // DefaultKey, and then an empty string is returned without encrypting. An empty
            // plainStr makes AESEncrypt throw; the catch below logs it and also yields an empty
            // string.
            string encryptData = string.Empty;
            try
            {
                if (_aesKey == null)
                {
                    ConvertPassKeyToByte(DefaultKey);
                }
                if (_aesKey == null)
                {
                    return encryptData;
                }

                encryptData = AESEncrypt(plainStr);
            }
            catch (Exception ex)
            {
                encryptData = string.Empty;
                Debug.Write("Encrypt Exception:" + ex.Message);
            }

            return encryptData;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="encryptStr"></param>
        /// <returns></returns>
        public static string DecryptData(string encryptStr)
        {
            // Mirrors EncryptData. Callers cannot tell a missing key, malformed input or a wrong
            // key apart, because each case returns an empty string.
            string decryptData = string.Empty;
            try
            {
                if (_aesKey == null)
                {
                    ConvertPassKeyToByte(DefaultKey);
                }
                if (_aesKey == null)
                {
                    return decryptData;
                }
                decryptData = AESDecrypt(encryptStr);
            }
            catch (Exception ex)
            {
                decryptData = string.Empty;
                Debug.Write("Decrypt Exception:" + ex.Message);
            }

            return decryptData;
        }
    }
}
