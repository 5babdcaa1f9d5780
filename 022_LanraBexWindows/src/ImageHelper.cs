using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanraBex.Windows
{
    /// <summary>
    /// 文件对话框用到的图片处理：系统图标、图片尺寸、压缩和缩略图
    /// </summary>
    public static class ImageHelper
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private static readonly string[] s_imageExtensions = { ".bmp", ".jpg", ".jpeg", ".png", ".gif", ".tif", ".tiff", ".ico" };

        /// <summary>
        /// 从 shell32.dll 取系统图标（大、小各一个），取不到时为 null
        /// </summary>
        public static void GetDirectoryIcon(out ImageSource largeIcon, out ImageSource smallIcon, IconTypeIndex index)
        {
            largeIcon = null;
            smallIcon = null;
            IntPtr[] large = new IntPtr[1];
            IntPtr[] small = new IntPtr[1];
            try
            {
                string shell32 = Path.Combine(Environment.SystemDirectory, "shell32.dll");
                if (ExtractIconEx(shell32, (int)index, large, small, 1) > 0)
                {
                    largeIcon = IconToImageSource(large[0]);
                    smallIcon = IconToImageSource(small[0]);
                }
            }
            catch (Exception)
            {
                // 没有 shell32 时不显示图标
            }
            finally
            {
                if (large[0] != IntPtr.Zero)
                {
                    DestroyIcon(large[0]);
                }
                if (small[0] != IntPtr.Zero)
                {
                    DestroyIcon(small[0]);
                }
            }
        }

        private static ImageSource IconToImageSource(IntPtr hIcon)
        {
            if (hIcon == IntPtr.Zero)
            {
                return null;
            }
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }

        /// <summary>
        /// 按扩展名判断是否为图片文件
        /// </summary>
        public static bool IsImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string extension = Path.GetExtension(path).ToLower();
            return Array.IndexOf(s_imageExtensions, extension) >= 0;
        }

        /// <summary>
        /// 读取图片的像素宽高，读不出时为 0
        /// </summary>
        public static void GetImageWidthAndHeight(string path, out int width, out int height)
        {
            width = 0;
            height = 0;
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    BitmapDecoder decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    BitmapFrame frame = decoder.Frames[0];
                    width = frame.PixelWidth;
                    height = frame.PixelHeight;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 把图片缩放到 width x height 存为 JPEG；返回是否成功，并给出原文件和新文件的字节数
        /// </summary>
        public static bool GetCompressImage(string sourcePath, string destPath, int width, int height, out int sourceLength, out int destLength)
        {
            sourceLength = 0;
            destLength = 0;
            try
            {
                sourceLength = (int)new FileInfo(sourcePath).Length;
                BitmapImage image = LoadImage(sourcePath, 0, 0);
                BitmapSource scaled = image;
                if (width > 0 && height > 0 && image.PixelWidth > 0 && image.PixelHeight > 0)
                {
                    scaled = new TransformedBitmap(image, new ScaleTransform((double)width / image.PixelWidth, (double)height / image.PixelHeight));
                }

                string directory = Path.GetDirectoryName(destPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(scaled));
                using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(fs);
                }
                destLength = (int)new FileInfo(destPath).Length;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 读取缩略图，按比例缩到不超过 maxWidth x maxHeight；图片读入内存，不占用文件
        /// </summary>
        public static ImageSource GetThumbnailImage(string path, int maxWidth, int maxHeight)
        {
            int width, height;
            GetImageWidthAndHeight(path, out width, out height);
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            int decodeWidth = 0;
            int decodeHeight = 0;
            if (width > maxWidth || height > maxHeight)
            {
                if ((double)width / maxWidth >= (double)height / maxHeight)
                {
                    decodeWidth = maxWidth;
                }
                else
                {
                    decodeHeight = maxHeight;
                }
            }
            return LoadImage(path, decodeWidth, decodeHeight);
        }

        private static BitmapImage LoadImage(string path, int decodeWidth, int decodeHeight)
        {
            BitmapImage image = new BitmapImage();
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = decodeWidth;
                image.DecodePixelHeight = decodeHeight;
                image.StreamSource = fs;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
