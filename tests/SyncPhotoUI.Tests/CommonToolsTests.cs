using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SyncPhotoUI.Utilities;
using Xunit;

namespace SyncPhotoUI.Tests
{
    /// <summary>The plain rules of CommonTools: picking pictures from a folder, album names, sizes, pacing.</summary>
    public class CommonToolsTests
    {
        /// <summary>root: a.jpg b.PNG c.jpeg d.txt; root/s1: e.gif f.doc; root/s1/s2: g.bmp</summary>
        private static string MakeFolder()
        {
            string root = Path.Combine(TestHome.Root, "import-" + Guid.NewGuid().ToString("N"));
            string deep = Path.Combine(root, "s1", "s2");
            Directory.CreateDirectory(deep);
            foreach (string f in new[] { "a.jpg", "b.PNG", "c.jpeg", "d.txt", Path.Combine("s1", "e.gif"), Path.Combine("s1", "f.doc"), Path.Combine("s1", "s2", "g.bmp") })
            {
                File.WriteAllText(Path.Combine(root, f), "x");
            }
            return root;
        }

        private static string Names(System.Collections.Generic.List<string> files)
        {
            return string.Join(" ", files.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>Folder import (ImportOption "folder"): search subfolders / one album per folder.</summary>
        [Theory]
        [InlineData(false, false, "a.jpg b.PNG")]
        [InlineData(false, true, "a.jpg b.PNG e.gif")]
        [InlineData(true, false, "a.jpg b.PNG e.gif g.bmp")]
        public void GetPictureFile_PicksPicturesAtTheChosenDepth(bool readChild, bool subfolder, string expected)
        {
            Assert.Equal(expected, Names(CommonTools.GetPictureFile(MakeFolder(), readChild, subfolder)));
        }

        /// <summary>Import of a folder into an album: every level, each folder's files before its subfolders'.</summary>
        [Fact]
        public void GetPictureFile_WholeFolder_WalksEveryLevel()
        {
            var files = CommonTools.GetPictureFile(MakeFolder()).Select(Path.GetFileName).ToList();

            Assert.Equal("a.jpg b.PNG e.gif g.bmp", string.Join(" ", files.OrderBy(n => n, StringComparer.Ordinal)));
            Assert.Equal(new[] { "e.gif", "g.bmp" }, files.Skip(2));
        }

        /// <summary>Album names may hold no character Windows forbids in file names, nor '.'.</summary>
        [Theory]
        [InlineData("Trip.2024", true)]
        [InlineData("Trip 2024 (été)", false)]
        public void CheckSpecialChar_RejectsFileNameCharacters(string name, bool rejected)
        {
            Assert.Equal(rejected, CommonTools.CheckSpecialChar(name));
        }

        [Theory]
        [InlineData(0L, "0")]
        [InlineData(512L, "512 B")]
        [InlineData(1536L, "1.50 KB")]
        [InlineData(1572864L, "1.50 MB")]
        [InlineData(1610612736L, "1.50 GB")]
        public void GetFileSizeString_PicksTheUnit(long bytes, string text)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(text, CommonTools.GetFileSizeString(bytes, 2));
        }

        /// <summary>Every 100 files the progress pause drops by one, never below 20.</summary>
        [Theory]
        [InlineData(100, 25, 24, 0)]
        [InlineData(100, 20, 20, 0)]
        [InlineData(99, 25, 25, 99)]
        public void ScanSleepValues_ShortensThePauseEveryHundredFiles(int count, int sleep, int newSleep, int newCount)
        {
            Assert.Equal(newSleep, CommonTools.ScanSleepValues(ref count, sleep));
            Assert.Equal(newCount, count);
        }
    }
}
