/*
 * Helpers that find Apple's iTunes components on Windows. They read install folders and versions
 * from HKLM, resolve the component files inside those folders, and compare a file's Authenticode
 * signer name. Each lookup reports failure as "" or false rather than throwing, so callers test
 * for "", as CheckiTunesInstall does.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace ToolsHelper.Tool
{
    public static class CommonTools
    {
        /// <summary>The current user's roaming application data folder.</summary>
        public static string GetAPPDATAPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>True when the file carries an Authenticode signature whose signer is signerName.</summary>
        public static bool GetNameOfSigner(string filePath, string signerName)
        {
            try
            {
                // CreateFromSignedFile throws for a file that has no embedded signature or cannot
                // be read, and the catch turns that into false.
                X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                // Compares the certificate's simple name with signerName exactly, case included;
                // the signature itself is not verified here.
                return cert.GetNameInfo(X509NameType.SimpleName, false) == signerName;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>True when iTunes or Apple Mobile Device Support is installed.</summary>
        public static bool CheckiTunesInstall()
        {
            return ReadLocalMachine("SOFTWARE\\Apple Computer, Inc.\\iTunes", "Version") != ""
                || ReadLocalMachine("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "InstallDir") != "";
        }

        /// <summary>
        /// The installed AppleMobileDevice.dll (or the device service), iTunesMobileDevice.dll and
        /// CoreFoundation.dll; "" for one that is not found.
        /// </summary>
        public static void GetDigitalSignatureDllPath(out string appleMobileDeviceDll, out string iTunesMobileDeviceDll, out string coreFoundationDll)
        {
            string deviceDir = ReadLocalMachine("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "InstallDir");
            string supportDir = ReadLocalMachine("SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
            appleMobileDeviceDll = ExistingFile(deviceDir, "AppleMobileDevice.dll");
            if (appleMobileDeviceDll == "")
            {
                // Used as a fallback when the folder has no AppleMobileDevice.dll; the result is
                // still "" when neither file exists.
                appleMobileDeviceDll = ExistingFile(deviceDir, "AppleMobileDeviceService.exe");
            }
            iTunesMobileDeviceDll = ReadLocalMachine("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "iTunesMobileDeviceDLL");
            // The registry value is used only when it names an existing file. File.Exists is false
            // for "", so a missing value also falls back to the device support folder.
            if (!File.Exists(iTunesMobileDeviceDll))
            {
                iTunesMobileDeviceDll = ExistingFile(deviceDir, "iTunesMobileDevice.dll");
            }
            coreFoundationDll = ExistingFile(supportDir, "CoreFoundation.dll");
        }

        private static string ExistingFile(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            string path = Path.Combine(folder, fileName);
            return File.Exists(path) ? path : "";
        }

        internal static string ReadLocalMachine(string keyPath, string name)
        {
            try
            {
                // OpenSubKey gives null for a missing key. In a 32-bit process on 64-bit Windows,
                // it reads the redirected 32-bit view of HKLM.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        // A value that is not a string comes back in its string form; for example,
                        // a DWORD of 5 becomes "5".
                        return Convert.ToString(key.GetValue(name)) ?? "";
                    }
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
