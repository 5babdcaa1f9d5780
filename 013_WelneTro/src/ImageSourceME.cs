/*
 * Markup extension for XAML that loads the image file named by Key, relative to the application's
 * base directory, and returns a frozen BitmapImage, or null if any step fails.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;

namespace WelneTro
{
    [ContentProperty("Key")]
    [MarkupExtensionReturnType(typeof(BitmapSource))]
    public class ImageSourceME : MarkupExtension
    {
        static string s_AppPath;
        static ImageSourceME()
        {
            s_AppPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        public ImageSourceME()
        { }
        public ImageSourceME(string key)
        {
            this.Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                // Path.Combine returns Key unchanged when Key is an absolute path, so Key may be
                // either relative to the application folder or a full path.
                image.UriSource = new Uri(Path.Combine(s_AppPath, this.Key));
                image.EndInit();
                image.Freeze();
            }
            catch
            {
                image = null;
            }
            return image;
        }
    }
}
