/*
 * Tests the cropper on small bitmaps written to a temp folder that belongs to each test. A lit
 * pixel must be kept with a margin and an even width. An image with nothing to cut, or with no lit
 * pixel, must produce no output file. The constructor creates the folder and Dispose deletes it
 * with all outputs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Iconator;
using Xunit;

public class CBProImageCropperTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "cropper-" + Guid.NewGuid().ToString("N"));

    public CBProImageCropperTests()
    {
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void AutoCropImage_CutsBlackRightColumnsAndTopRows_KeepingAnEvenWidth()
    {
        // Lit pixel at column 3, row 7 of 20x10: kept are columns 0-3 and rows 7-9, plus one of
        // each, and the width made even.
        var input = SaveBitmap("in.bmp", 20, 10, new Point(3, 7));
        var output = Path.Combine(_dir, "out.bmp");

        CBProImageCropper.AutoCropImage(input, output);

        using (var cropped = new Bitmap(output))
        {
            // Columns 0 to 4 give width 5, which is raised to 6. Rows 6 to 9 give height 4, so the
            // lit pixel moves from row 7 to row 1.
            Assert.Equal(new Size(6, 4), cropped.Size);
            Assert.Equal(255, cropped.GetPixel(3, 1).R);
            // Row 0 is the margin row added above the lit row, so it stays black.
            Assert.Equal(0, cropped.GetPixel(3, 0).R);
        }
    }

    [Fact]
    public void AutoCropImage_WritesNothing_WhenNothingIsCroppedOrAllIsBlack()
    {
        // The lit pixel sits in the last column and first row, so there is nothing to cut at the
        // right or top.
        var full = SaveBitmap("full.bmp", 6, 4, new Point(5, 0));
        var black = SaveBitmap("black.bmp", 6, 4);

        CBProImageCropper.AutoCropImage(full, Path.Combine(_dir, "out1.bmp"));
        CBProImageCropper.AutoCropImage(black, Path.Combine(_dir, "out2.bmp"));

        Assert.False(File.Exists(Path.Combine(_dir, "out1.bmp")));
        Assert.False(File.Exists(Path.Combine(_dir, "out2.bmp")));
    }

    string SaveBitmap(string name, int width, int height, params Point[] lit)
    {
        var path = Path.Combine(_dir, name);
        using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        {
            foreach (var p in lit)
                bitmap.SetPixel(p.X, p.Y, Color.White);
            bitmap.Save(path, ImageFormat.Bmp);
        }
        return path;
    }
}
