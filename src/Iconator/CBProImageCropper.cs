using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace Iconator
{
    /// <summary>
    /// Auto-crops the all-black boundaries off a CBPRO or CB1 boot image
    /// </summary>
    public static class CBProImageCropper
    {
        /// <summary>
        /// Crops the image stored in bmpInPath and saves to bmpOutPath
        /// </summary>
        public static void AutoCropImage(string bmpInPath, string bmpOutPath)
        {
            int width, height;
            GetAutoCropDimensions(bmpInPath, out width, out height);

            // Zero in either dimension means the image is all black, and the file is left as it
            // is.
            if (width > 0 && height > 0)
            {
                // Add a pixel to be safe
                width += 1;
                height += 1;
                // Width must be even
                if (width % 2 == 1)
                    width += 1;

                Bitmap clone = null;
                using (var origImg = (Bitmap)Bitmap.FromFile(bmpInPath))
                {
                    // Clip the size in case it's too big
                    width = Math.Min(width, origImg.Width);
                    height = Math.Min(height, origImg.Height);
                    // When no cropping is needed nothing is written, so bmpOutPath is not created.
                    if (width == origImg.Width && height == origImg.Height)
                        return;

                    // Rows are taken from the bottom, because the top rows are the ones trimmed;
                    // for example height 480 cropped to 300 starts at y 180.
                    clone = origImg.Clone(
                        new Rectangle(0, origImg.Height - height, width, height),
                        origImg.PixelFormat);
                }

                using (clone)
                    clone.Save(bmpOutPath, ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// Gets the size of the image once its all-black right columns and top rows are trimmed
        /// </summary>
        public static void GetAutoCropDimensions(string bmpPath, out int width, out int height)
        {
            // Drawing into a 24-bit copy gives GetPixel a uniform format whatever the source
            // format is.
            using (var bmp = To24Bit(bmpPath))
            {
                width = bmp.Width;
                height = bmp.Height;

                // Trim right edge
                while (width > 0)
                {
                    if (IsColumnBlank(bmp, width - 1))
                        width--;
                    else
                        break;
                }

                // Trim top rows
                while (height > 0)
                {
                    // height counts the rows kept, so bmp.Height - height is the topmost row still
                    // kept.
                    if (IsRowBlank(bmp, bmp.Height - height))
                        height--;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified column is fully black
        /// </summary>
        private static bool IsColumnBlank(Bitmap bmp, int col)
        {
            for (int y = 0; y < bmp.Height; y++)
            {
                if (!IsBlank(bmp.GetPixel(col, y)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified row is fully black
        /// </summary>
        private static bool IsRowBlank(Bitmap bmp, int row)
        {
            for (int x = 0; x < bmp.Width; x++)
            {
                if (!IsBlank(bmp.GetPixel(x, row)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified color is black
        /// </summary>
        private static bool IsBlank(Color c)
        {
            return c.R == 0 && c.G == 0 && c.B == 0;
        }

        /// <summary>
        /// Convert the specified image into a 24-bit Bitmap
        /// </summary>
        private static Bitmap To24Bit(string bmpPath)
        {
            using (var iconBmp = (Bitmap)Bitmap.FromFile(bmpPath))
            {
                var result = new Bitmap(iconBmp.Width, iconBmp.Height, PixelFormat.Format24bppRgb);
                using (var g = Graphics.FromImage(result))
                {
                    g.DrawImage(iconBmp,
                        0, 0, iconBmp.Width, iconBmp.Height);
                }
                return result;
            }
        }
    }
}
