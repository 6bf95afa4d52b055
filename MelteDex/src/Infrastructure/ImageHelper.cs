/*
 * Turns image file paths into WPF bitmaps for bindings. ImageHelper's converter loads a grayscale
 * copy by drawing the file through a GDI+ ColorMatrix and reloading the result as PNG.
 * ImageHelperOld's converter loads the file in full colour through the same ReadFromFile.
 * ConvertFromWF turns a GDI+ Image into a frozen BitmapSource by way of a GDI bitmap handle.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using System.Globalization;

namespace MelteDex.Infrastructure
{
    public class ImageHelper : IValueConverter
    {

        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates, which the caller must
        /// release.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// With color true, the file is decoded by WPF; otherwise GDI+ draws a grayscale copy.
        /// </summary>
        public static BitmapImage ReadFromFile(String path, Boolean shouldCache, Boolean color)
        {
            BitmapImage image = null;
            if (color)
            {
                image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path);
                shouldCache = true;
                // OnLoad decodes the whole file during EndInit, so the file is not held open
                // afterwards. Freeze lets the image be used from other threads.
                if (shouldCache)
                    image.CacheOption = BitmapCacheOption.OnLoad;
                else
                    image.CacheOption = BitmapCacheOption.None;
                image.EndInit();
                image.Freeze();
                return image;
            } 
            else
            {
                // Image.FromFile keeps the file open for as long as this Image lives, so it is
                // disposed once drawn.
                Image bitmap = Image.FromFile(path);
                Bitmap ret = new Bitmap(bitmap.Width, bitmap.Height);

                Graphics g = Graphics.FromImage(ret);

                // Create the grayscale ColorMatrix
                ColorMatrix colorMatrix = new ColorMatrix(new float[][] {
                    new float[] {.3F, .3F, .3F, 0, 0},
                    new float[] {.59F, .59F, .59F, 0, 0},
                    new float[] {.11F, .11F, .11F, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, .25f}
                });

                // Create some image attributes

                ImageAttributes attributes = new ImageAttributes();

                attributes.SetColorMatrix(colorMatrix);

                g.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);

                g.Dispose();
                bitmap.Dispose();
                attributes.Dispose();

                // The GDI+ bitmap reaches WPF as PNG bytes. OnLoad copies the pixels during
                // EndInit, so the stream can be disposed when the using block ends.
                BitmapImage img = new BitmapImage();
                using (MemoryStream stream = new MemoryStream())
                {
                    ret.Save(stream, ImageFormat.Png);
                    stream.Position = 0;

                    img.BeginInit();
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = null;
                    img.StreamSource = stream;
                    img.EndInit();
                }
                ret.Dispose();
                return img;
            }
            
        }

        /// <summary>
        /// The input is copied into a new Bitmap to get an HBITMAP, and the handle is deleted once
        /// WPF has its own copy. The passed image is disposed, so callers must not use it
        /// afterwards.
        /// </summary>
        public static BitmapSource ConvertFromWF(Image image)
        {
            BitmapSource ret;
            using (var bmp = new Bitmap(image))
            {
                var hBitmap = bmp.GetHbitmap();
                ret = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                ret.Freeze();
            }
            image.Dispose();

            return ret;
        }

        /// <summary>
        /// Returns null for a non-string or empty value or a missing file; otherwise it returns a
        /// grayscale image.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            BitmapSource image = null;
            if (!string.IsNullOrEmpty(value as string))
            {
                string path = value.ToString();
                if (System.IO.File.Exists(path))
                {
                    Boolean shouldCache = true;
                    if (parameter != null)
                    {
                        // An unparsable parameter leaves shouldCache false, since TryParse writes
                        // false when it fails.
                        Boolean.TryParse(parameter.ToString(), out shouldCache);
                    }
                    image = ReadFromFile(path, shouldCache, false);

                }
            }
            return image;
        }
        /// <summary>
        /// One-way only; a binding that writes back would throw.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Same converter contract as ImageHelper, but ReadFromFile passes color true, so images load
    /// in full colour.
    /// </summary>
    public class ImageHelperOld : IValueConverter
    {

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapImage ReadFromFile(String path, Boolean shouldCache)
        {
            return ImageHelper.ReadFromFile(path, shouldCache, true);
        }

        public static BitmapSource ConvertFromWF(Image image)
        {
            return ImageHelper.ConvertFromWF(image);
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            BitmapSource image = null;
            if (!string.IsNullOrEmpty(value as string))
            {
                string path = value.ToString();
                if (System.IO.File.Exists(path))
                {
                    Boolean shouldCache = true;
                    if (parameter != null)
                    {
                        Boolean.TryParse(parameter.ToString(), out shouldCache);
                    }
                    image = ReadFromFile(path, shouldCache);

                }
            }
            return image;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
