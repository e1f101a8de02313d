/*
 * Converts between GDI+ bitmaps and WPF BitmapSource images: it decodes icon bytes into 25×25
 * thumbnails, reads a photo stream into memory and optionally rotates it, and resizes, rotates or
 * dumps raw pixels. Conversion to WPF goes through TransFormBitmapSource, which disposes the
 * Bitmap it is given, or through its NoDispose twin, which leaves that to the caller. Failures are
 * swallowed or logged and come back as null results.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace SyncPhotoUI.Utilities
{
    public static class ImageHelper
    {
        /// <summary>
        /// Frees the GDI bitmap handles created by Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32")]
        internal static extern int DeleteObject(IntPtr o); 

        /// <summary>
        /// 将一个byte[]转成BitMapSource
        /// </summary>
        /// <param name="IconByte"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource GetIconBitMapSource(byte[] IconByte)
        {
            System.Windows.Media.Imaging.BitmapSource bitsource = null;
            try
            {
                // Null or empty bytes give the packaged default image instead of a decoded one.
                if (IconByte != null && IconByte.Length>0)
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(IconByte);
                    System.Drawing.Bitmap streambmp = new System.Drawing.Bitmap(stream);
                    // A Bitmap made from a stream needs that stream kept open, so it is copied to
                    // one that does not, which lets the stream be closed.
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(streambmp);
                    streambmp.Dispose();
                    System.Drawing.Bitmap orgbmp = bmp;
                    // Always scaled to 25×25, after which the decoded full-size copy is disposed.
                    bmp = KiResizeImage(bmp, 25, 25, 0);
                    orgbmp.Dispose();
                    stream.Close();
                    // TransFormBitmapSource disposes bmp itself, so the Dispose that follows is a
                    // second call.
                    bitsource = TransFormBitmapSource(bmp);
                    bmp.Dispose();
                }
                else
                {
                    bitsource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resource/image/ScanImage/default_app.png"));
                }
            }
            catch (Exception)
            {

            }
            // Any exception in the block leaves the result null.
            return bitsource;
        }

        /// <summary>        
        /// 等比例缩放        
        /// </summary>        
        /// <param name="bmp">原始Bitmap</param>    
        /// <param name="newW">新的宽度</param>        
        /// <param name="newH">新的高度</param>        
        /// <param name="Mode">保留着，暂时未用</param>        
        /// <returns></returns>        
        public static Bitmap KiResizeImage(Bitmap bmp, int newW, int newH, int Mode)        
        {            
            try            
            {                
                // The whole source rectangle is drawn into exactly newW by newH, so the result has
                // that size whatever the source's shape; the caller owns and disposes it.
                Bitmap b = new Bitmap(newW, newH);                
                Graphics g = Graphics.FromImage(b);                
                // 插值算法的质量                
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;                
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);                g.Dispose();                
                // Any failure, such as a null source, returns null.
                return b;            
            }            catch
            {                return null;            }       
        }
        //将图像中的数据封装到byte[]
        public static byte[] GetByteData(Bitmap bmp)
        {
            // Locks in the bitmap's own pixel format, so the bytes come in that layout.
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            // Stride includes the row padding: a 3-pixel-wide 24-bit row is 9 bytes rounded up to
            // a stride of 12, so a 3×2 image yields 24 bytes.
            byte[] buffer = new byte[bmpData.Stride * bmpData.Height];
            Marshal.Copy(bmpData.Scan0, buffer, 0, buffer.Length);
            bmp.UnlockBits(bmpData);
            return buffer;
        }

        /// <summary>
        /// transform Stream to
        /// </summary>
        /// <param name="fs">data stream</param>
        /// <param name="Orientation">Orientation</param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource ReadIosPhotoImage(Stream fs,int Orientation,int RotationOrientation)
        {
            System.Windows.Media.ImageSource result = null;
            // Size of each read chunk; every pass allocates a fresh buffer of this size.
            int buffersize = 3670182;
            MemoryStream tmpmemoryStream = new MemoryStream();
            try
            {
                // Needs a stream that supports Position and Length; the loop ends at the end of
                // the stream or when Read returns 0.
                while (!(fs.Position == fs.Length))
                {                    
                        byte[] readbuffer = new byte[buffersize];
                        int readcount = fs.Read(readbuffer, 0, readbuffer.Length);
                        if (readcount <= 0) break;
                        fs.Seek((int)fs.Position, SeekOrigin.Begin);
                        tmpmemoryStream.Write(readbuffer, 0, readcount);
                        tmpmemoryStream.Seek((int)tmpmemoryStream.Position, SeekOrigin.Begin);
                        readbuffer = null;
                }
                fs.Close();
            }
            catch (Exception)
            {
                // Any read failure is turned into a null result below.
                tmpmemoryStream = null;
            }
            if (tmpmemoryStream != null && tmpmemoryStream.Length > 0)
            {
                // The copy leaves the position at the end; the decoders read from the position.
                tmpmemoryStream.Position = 0;
                if (Orientation != 0)
                {
                    System.Drawing.Image img = System.Drawing.Image.FromStream(tmpmemoryStream, true);
                    if (img != null)
                    {
                        // When RotationOrientation is 0 the angle is tripled: 90 becomes 270, and
                        // 180 becomes 540, which RotateImage reduces to 180.
                        if (RotationOrientation == 0)
                        {
                            Orientation = Orientation * 3;
                        }                        
                        System.Drawing.Bitmap bitmap = RotateImage(img,Orientation);                        
                        img.Dispose();
                        result = TransFormBitmapSource(bitmap);
                    }
                }
                else
                {
                    // Orientation 0 decodes the photo without rotation.
                    System.Drawing.Bitmap bitmap = new Bitmap(tmpmemoryStream);
                    result = TransFormBitmapSource(bitmap);
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        public static System.Drawing.Bitmap RotateImage(System.Drawing.Image b, int angle)
        {
            // C# remainder keeps the sign: 450 becomes 90, while -90 stays -90.
            angle = angle % 360;

            //弧度转换
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);

            //原图的宽和高
            int w = b.Width;
            int h = b.Height;
            // The canvas is the rotated image's bounding box: 100×50 at 45° gives |70.7±35.4|, so
            // 106×106, and at 90° it gives 50×100.
            int W = (int)(Math.Max(Math.Abs(w * cos - h * sin), Math.Abs(w * cos + h * sin)));
            int H = (int)(Math.Max(Math.Abs(w * sin - h * cos), Math.Abs(w * sin + h * cos)));

            //目标位图
            Bitmap dsImage = new Bitmap(W, H);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(dsImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //计算偏移量
            System.Drawing.Point Offset = new System.Drawing.Point((W - w) / 2, (H - h) / 2);

            //构造图像显示区域：让图像的中心与窗口的中心点一致
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(Offset.X, Offset.Y, w, h);
            System.Drawing.Point center = new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

            g.TranslateTransform(center.X, center.Y);
            // Turning by 360 - angle is the same turn as by -angle.
            g.RotateTransform(360 - angle);

            //恢复图像在水平和垂直方向的平移
            g.TranslateTransform(-center.X, -center.Y);
            g.DrawImage(b, rect);

            //重至绘图的所有变换
            g.ResetTransform();

            g.Save();
            g.Dispose();

            // The caller owns the new bitmap; the source image b is not disposed here.
            return dsImage;
        }

        /// <summary>
        /// 将Bitmap转成BitmapSource
        /// </summary>
        /// <param name="BitMapImg"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource TransFormBitmapSource(System.Drawing.Bitmap BitMapImg)
        {
            System.Windows.Media.Imaging.BitmapSource result = null;
            try
            {
                // GetHbitmap creates a GDI handle that the caller must free, so DeleteObject
                // releases it once the BitmapSource has been made.
                IntPtr ip = BitMapImg.GetHbitmap();
                result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                // The input bitmap is disposed here, so callers must not use it afterwards; on an
                // exception the error is logged and null is returned.
                BitMapImg.Dispose();
                DeleteObject(ip);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }
            return result;
        }        

        /// <summary>
        /// Same conversion as TransFormBitmapSource, but the caller keeps the bitmap and must
        /// dispose it.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource TransFormBitmapSourceNoDispose(System.Drawing.Bitmap BitMapImg)
        {
            System.Windows.Media.Imaging.BitmapSource result = null;
            try
            {
                IntPtr ip = BitMapImg.GetHbitmap();
                result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(ip);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

    }
}
