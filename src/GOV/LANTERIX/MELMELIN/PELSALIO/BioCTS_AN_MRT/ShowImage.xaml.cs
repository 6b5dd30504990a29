using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Images;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{

    public partial class ShowImage
    {

        /// <summary>
        /// Expects an image whose Data is not null; Data.Length is read with no check.
        /// </summary>
        public ShowImage(IImage formattedImage)
        {
            InitializeComponent();
            CurrentImageData = formattedImage;
            LoadData();
        }

        private IImage CurrentImageData { get; set; }

        private void LoadData()
        {
            TxtFileSize.Text = string.Format("{0} bytes", CurrentImageData.Data.Length);
            // A missing width or height shows "Unknown" here and is passed to LoadImage as 0.
            uint? width = CurrentImageData.GetFeature(eImageFeature.Width);
            TxtWidth.Text = width.HasValue ? string.Format("{0} pixels", width.Value) : "Unknown";
            uint? height = CurrentImageData.GetFeature(eImageFeature.Height);
            TxtHeight.Text = height.HasValue ? string.Format("{0} pixels", height.Value) : "Unknown";
            TxtCga.Text = string.Format("{0}", CurrentImageData.Format);
            //load the image
            System.Windows.Media.Imaging.BitmapImage im = LoadImage(CurrentImageData.Data, CurrentImageData.Format, (int) width.GetValueOrDefault(), (int) height.GetValueOrDefault());
            if (im == null)
            {
                SetImageViewToDefault();
            }
            else
            {
                ImgRepresentationImage.Source = im;
            }
            // With the default 600 window height and the 170 info box this gives 430.
            ImgRepresentationImage.Height = Height - grpImageInfo.Height; //must be set AFTER the width and height are set to correctly position the image
        }

        /// <summary>
        /// Sets the default file thumbnail for an unsupported image
        /// </summary>
        private void SetImageViewToDefault()
        {
            ImgRepresentationImage.Source = (System.Windows.Media.ImageSource) new System.Windows.Media.ImageSourceConverter().ConvertFromString("pack://application:,,,/Images/nopreview.png");
        }

        /// <summary>
        /// Saves the image data to a chosen location on disk.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSaveImage_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string defExt, filter;
                if (CurrentImageData.Format != eImageFormat.Unknown)
                {
                    defExt = string.Format("*.{0}", CurrentImageData.Format);
                    filter = string.Format(@"{0} File (*.{0})|*.{0}|All Files (*.*)|*.*", CurrentImageData.Format);
                }
                else
                {
                    defExt = "*.*";
                    filter = "All Files (*.*)|*.*";
                }
                // The filter is built from the format enum name, so a format X offers "X File
                // (*.X)" plus All Files.
                SaveFileDialog saveFileDialog = Library.FileIO.SaveFileDialog(defExt, filter);
                saveFileDialog.ShowDialog();
                // An empty FileName is treated as a cancelled dialog, and nothing is written.
                if (saveFileDialog.FileName == string.Empty)
                {
                    return;
                }
                // FileMode.Create replaces any file already at the chosen path.
                using (FileStream outFs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    // Writes the embedded bytes exactly as stored, with no re-encoding.
                    outFs.Write(CurrentImageData.Data, 0, CurrentImageData.Data.Length);
                    outFs.Close();
                }
            }
            catch (Exception)
            {
                Library.UI.WarnUser("Image Not Saved", "An unforseen error has prevented the image from being saved.");
            }
        }

        ///<summary>
        /// Closes the current window
        ///</summary>
        ///<param name="sender"></param>
        ///<param name="e"></param>
        /// 
        private void OnCloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Attempts to load the image data as a RAW image object
        /// </summary>
        /// <param name="imageData"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static object AttemptRaw(byte[] imageData, int width, int height)
        {
            // The stride is the width rounded up to a multiple of four, as PadLines pads each row.
            int stride = (width + 3) / 4 * 4;
            byte[] lines = PadLines(imageData, height, width);
            Bitmap bitmap;
            try
            {
                // A zero width or height, which is what an unknown size becomes, makes this
                // constructor throw, and the method returns null. The Bitmap owns its pixels, and
                // the padded rows are copied in, so no pointer into a managed array is kept.
                bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                Marshal.Copy(lines, 0, bitmapData.Scan0, stride * height);
                bitmap.UnlockBits(bitmapData);
                ColorPalette colorPalette = bitmap.Palette;
                Color[] entries = colorPalette.Entries;
                // Builds a grey ramp. With 256 entries, index i maps to grey level i; with 16
                // entries, index 15 maps to 15*256/16 = 240.
                for (int colorIndex = 0; colorIndex < entries.Length; colorIndex++)
                {
                    int colorValue = (colorIndex*256)/entries.Length;
                    entries[colorIndex] = Color.FromArgb(colorValue, colorValue, colorValue);
                }

                // The palette is reassigned because Bitmap.Palette returns a copy, so editing the
                // entries alone has no effect.
                bitmap.Palette = colorPalette;
            }
            catch (Exception)
            {
                return null;
            }

            return bitmap;
        }

        /// <summary>
        /// Tests to see if the image format is supported in the .NET framework
        /// </summary>
        /// <param name="cga"></param>
        /// <returns></returns>
        private static bool CgaIsSupportedByDotNet(eImageFormat cga)
        {
            // These formats skip decoding and show the placeholder image instead.
            return cga != eImageFormat.Unknown && cga != eImageFormat.Wsq
                && cga != eImageFormat.Jp2 && cga != eImageFormat.Jp2L;
        }

        /// <summary>
        /// Loads the image into a BitmapImage from the .NET Framework
        /// </summary>
        /// <param name="imageData"></param>
        /// <param name="cga"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static BitmapImage LoadImage(byte[] imageData, eImageFormat cga, int width, int height)
        {
            if (!CgaIsSupportedByDotNet(cga))
            {
                return null;
            }
            // Raw pixel data has no header to decode, so it is wrapped as an 8-bit greyscale
            // Bitmap and re-encoded as PNG for WPF.
            if (cga == eImageFormat.Raw)
            {
                // A null from AttemptRaw, or too few bytes for width*height, throws inside this
                // block, and the catch returns null.
                try
                {
                    var image = new BitmapImage();
                    using (var raw = (Bitmap)AttemptRaw(imageData, width, height))
                    using (var mem = new MemoryStream())
                    {
                        raw.Save(mem, ImageFormat.Png);

                        // Save leaves the stream at its end, so it is rewound before the decoder
                        // reads it.
                        mem.Position = 0;
                        image.BeginInit();
                        image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                        // OnLoad decodes everything during EndInit, so the image stays valid after
                        // the using block disposes the stream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = null;
                        image.StreamSource = mem;
                        image.EndInit();
                    }
                    // Freezing makes the image read-only and usable from any thread.
                    image.Freeze();
                    return image;
                }
                catch (Exception)
                {

                    return null;
                }
            }
            //Render Image using System.Windows Library
            try
            {
                // Null or empty data returns null, so the caller shows the placeholder image.
                if (imageData == null || imageData.Length == 0) return null;

                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Defines how image rows are padded, disregard how this code works.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        private static byte[] PadLines(byte[] bytes, int rows, int columns)
        {
            // Copies each row into a row padded to a multiple of four bytes. Source data must hold
            // at least rows*columns bytes, or BlockCopy throws.
            int stride = (columns + 3) / 4 * 4;
            byte[] newBytes = new byte[stride * rows];
            for (int i = 0; i < rows; i++)
            {
                Buffer.BlockCopy(bytes, columns * i, newBytes, stride * i, columns);
            }
            return newBytes;
        }
    }
}
