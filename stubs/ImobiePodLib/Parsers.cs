// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: time and path
// helpers, and the artwork view of a picture (its original and its thumbnail).
using System;
using System.Collections.Generic;
using System.Drawing;
using ToolsHelper.SysLog;

namespace ImobiePodLib.Parsers
{
    public static class Helpers
    {
        internal static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 2001-01-01 UTC (Apple's epoch) as local time.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint seconds)
        {
            return Epoch2001.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// ":DCIM:100APPLE:IMG_0001.JPG" becomes "DCIM\100APPLE\IMG_0001.JPG".
        /// </summary>
        public static string iPodPathToStandardPath(string iPodPath)
        {
            return (iPodPath ?? "").Replace(':', '\\').TrimStart('\\');
        }
    }
}

namespace ImobiePodLib.Parsers.Artwork
{
    /// <summary>
    /// One stored form of a picture: the original (Width and Height 0) or a thumbnail.
    /// </summary>
    public class IPodImageFormat
    {
        private readonly string _sourceFile;
        private readonly int _maxSide;
        private readonly int _exifOrientation;

        internal IPodImageFormat(int width, int height, string fileName, string sourceFile, int maxSide, int exifOrientation)
        {
            Width = width;
            Height = height;
            FileName = fileName;
            _sourceFile = sourceFile;
            _maxSide = maxSide;
            _exifOrientation = exifOrientation;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The device path in iPod form (':' separated), for the original only.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// This form as a bitmap made from the picture; null when it cannot be read.
        /// </summary>
        public Bitmap LoadFromFile()
        {
            try
            {
                return PhotoStore.LoadBitmap(_sourceFile, _maxSide, _maxSide > 0 ? _exifOrientation : 1);
            }
            catch (Exception ex)
            {
                LogMessager.Write("No bitmap from " + _sourceFile + ": " + ex.Message, LogMessager.LogMessageType.Warn);
                return null;
            }
        }
    }

    public class IPodImage
    {
        internal IPodImage(int id, long originalImageSize, IPodImageFormat original, IPodImageFormat largest)
        {
            Id = id;
            OriginalImageSize = originalImageSize;
            SourceFormats = new List<IPodImageFormat> { original, largest };
            LargestFormat = largest;
        }

        /// <summary>
        /// The photo's key (Photo.Z_key).
        /// </summary>
        public int Id { get; private set; }

        public long OriginalImageSize { get; private set; }

        public List<IPodImageFormat> SourceFormats { get; private set; }

        public IPodImageFormat LargestFormat { get; private set; }
    }

    public class ImageAlbumItem
    {
        internal ImageAlbumItem(IPodImage artwork)
        {
            Artwork = artwork;
        }

        public IPodImage Artwork { get; private set; }
    }

    /// <summary>
    /// An album as the photo database (IPod.PrDB) knows it.
    /// </summary>
    public class ImageAlbum
    {
        internal ImageAlbum(int key)
        {
            Key = key;
        }

        internal int Key { get; private set; }
    }
}
