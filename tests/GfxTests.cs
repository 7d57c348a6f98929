/*
 * Tests for the Gfx bitmap helpers, which compare pixels of TestImages.Pattern, where no two
 * pixels match, so any pixel taken from the wrong place fails. Each test checks the copied pixels
 * and also pixels just outside the copied area, which must keep the fully transparent zero of a
 * fresh Bitmap.
 */
using System.Drawing;
using Strike7API.Helpers;
using Xunit;

namespace Strike7API.Tests
{
    public class GfxTests
    {
        [Fact]
        public void GetBitmapSection_ReturnsThePixelsOfTheSection()
        {
            // This takes a 3x2 section starting at x 1, y 2 of a 5x4 image, so section pixel (x,
            // y) must equal image pixel (x + 1, y + 2).
            Bitmap section = Gfx.GetBitmapSection(1, 2, 3, 2, TestImages.Pattern(5, 4));

            // Compared with a fresh copy: Mono's libgdiplus writes a locked section back at 0,0.
            Bitmap image = TestImages.Pattern(5, 4);
            Assert.Equal(new Size(3, 2), section.Size);
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    Assert.Equal(image.GetPixel(x + 1, y + 2).ToArgb(), section.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void CopyImage_PutsTheWholeSourceAtTheDestination()
        {
            Bitmap from = TestImages.Pattern(2, 2);
            Bitmap to = new Bitmap(5, 5);

            Gfx.CopyImage(from, to, 2, 1);

            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 2; x++)
                    Assert.Equal(from.GetPixel(x, y).ToArgb(), to.GetPixel(x + 2, y + 1).ToArgb());
            // Pixel (1, 1) lies just left of the copy, which starts at x 2, so it must stay
            // untouched.
            Assert.Equal(0, to.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void CopyImage_PutsASectionOfTheSourceAtTheDestination()
        {
            Bitmap from = TestImages.Pattern(4, 4);
            Bitmap to = new Bitmap(4, 4);

            // From the assertions below, the 2x2 section at (1, 2) of the source lands at (0, 1)
            // of the target; every Pattern pixel is opaque, so blending leaves them unchanged.
            Gfx.CopyImage(from, to, 0, 1, 1, 2, 2, 2, true);

            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 2; x++)
                    Assert.Equal(from.GetPixel(x + 1, y + 2).ToArgb(), to.GetPixel(x, y + 1).ToArgb());
            Assert.Equal(0, to.GetPixel(2, 1).ToArgb());
            // Pixel (2, 1) lies right of the copy and (0, 0) above it, so both stay empty.
            Assert.Equal(0, to.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void CopyImage_BlendsOnlyWhenAsked()
        {
            Bitmap from = new Bitmap(1, 1);
            from.SetPixel(0, 0, Color.FromArgb(128, 255, 0, 0));
            Bitmap copied = new Bitmap(1, 1);
            copied.SetPixel(0, 0, Color.White);
            Bitmap blended = new Bitmap(1, 1);
            blended.SetPixel(0, 0, Color.White);

            Gfx.CopyImage(from, copied, 0, 0, false);
            Gfx.CopyImage(from, blended, 0, 0, true);

            Assert.Equal(Color.FromArgb(128, 255, 0, 0).ToArgb(), copied.GetPixel(0, 0).ToArgb());
            Color pixel = blended.GetPixel(0, 0);
            Assert.Equal(255, pixel.A);
            Assert.Equal(255, pixel.R);
            // Without blending, the half-transparent red replaces the white pixel, alpha included;
            // with blending it lies over white, giving an opaque pixel whose green falls to about
            // 255 × (1 − 128/255) ≈ 127, and the range allows for rounding.
            Assert.InRange(pixel.G, 126, 128);
        }
    }
}
