using System;
using System.IO;
using System.IO.Compression;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// Zips the collected log files (System.IO.Compression).
    /// </summary>
    public static class ZipClass
    {
        /// <summary>
        /// All files under the folder, subfolders included.
        /// </summary>
        public static string[] GetFiles(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        }

        /// <summary>
        /// Writes the files into a new zip; entry names are relative to the files' common folder.
        /// Level 0 stores, 1-5 compress fast, 6 and up compress best. System.IO.Compression has
        /// no password or comment, so both must be null.
        /// </summary>
        public static void MakeZipFile(string[] files, string zipPath, int level, string password, string comment)
        {
            if (password != null || comment != null)
            {
                throw new NotSupportedException("A zip password or comment is not supported.");
            }
            CompressionLevel compression = level == 0 ? CompressionLevel.NoCompression
                : (level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal);
            string baseFolder = GetCommonFolder(files);
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string entryName = Path.GetFullPath(file).Substring(baseFolder.Length).TrimStart('\\', '/');
                    archive.CreateEntryFromFile(file, entryName.Replace('\\', '/'), compression);
                }
            }
        }

        private static string GetCommonFolder(string[] files)
        {
            string common = null;
            foreach (string file in files)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                if (common == null)
                {
                    common = folder;
                    continue;
                }
                while (common.Length > 0 && !(folder + Path.DirectorySeparatorChar).StartsWith(
                    common.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    common = Path.GetDirectoryName(common) ?? string.Empty;
                }
            }
            return common ?? string.Empty;
        }
    }
}
