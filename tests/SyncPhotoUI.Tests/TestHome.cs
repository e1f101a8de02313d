using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ToolsHelper.RegisterInfo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncPhotoUI.Tests
{
    /// <summary>
    /// Points the app data folder (Mono: $XDG_CONFIG_HOME) at a fresh temp folder before any test
    /// writes there, and names the program as App.OnStartup does.
    /// </summary>
    internal static class TestHome
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SyncPhotoUITests-" + Guid.NewGuid().ToString("N"));

        static TestHome()
        {
            Directory.CreateDirectory(Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
            SoftwareInfo.ProgramAppName = "PhotoTrans";
        }

        /// <summary>A folder under the app data folder, created if missing.</summary>
        public static string Folder(string name)
        {
            string folder = Path.Combine(Root, ".config", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>AES-256-ECB/PKCS7 with the key's UTF-8 bytes cut or zero-padded to 32, as Base64.</summary>
        public static string Aes256(string key, string plain)
        {
            byte[] k = new byte[32];
            byte[] kb = Encoding.UTF8.GetBytes(key);
            Array.Copy(kb, k, Math.Min(32, kb.Length));
            using (Aes aes = Aes.Create())
            {
                aes.Key = k;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] data = Encoding.ASCII.GetBytes(plain);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
