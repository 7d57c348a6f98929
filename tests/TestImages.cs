using System.Drawing;
using Xunit;

// The tests share one process, one Strike7API singleton and one device log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Strike7API.Tests
{
    /// <summary>
    /// Bitmaps for the tests.
    /// </summary>
    internal static class TestImages
    {
        /// <summary>
        /// A 32bpp ARGB bitmap whose pixels all differ: pixel (x, y) is ARGB (255, x, y, 10x + y).
        /// </summary>
        public static Bitmap Pattern(int width, int height)
        {
            Bitmap image = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    image.SetPixel(x, y, Color.FromArgb(255, x, y, 10 * x + y));
            return image;
        }

        /// <summary>
        /// A pixel as the device log writes it: 8 hex digits, ARGB.
        /// </summary>
        public static string Hex(Color colour)
        {
            return colour.ToArgb().ToString("X8");
        }
    }
}
