using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Strike7API.Helpers
{
    /// <summary>
    /// A collection of helpful methods to work with System.Drawing images and bitmaps.
    /// </summary>
    public static class Gfx
    {
        /// <summary>
        /// Obtain a Bitmap section of an image and return the resulting Bitmap.
        /// </summary>
        /// <param name="x">X-axis to start the from.</param>
        /// <param name="y">Y-axis to start the section from.</param>
        /// <param name="width">Width of the section.</param>
        /// <param name="height">Height of the section.</param>
        /// <param name="image">Image to cut the section from.</param>
        /// <returns>Returns the Bitmap object containing the section.</returns>
        public static Bitmap GetBitmapSection(int x, int y, int width, int height, Bitmap image)
        {
            // Lock the Bitmap data for reading
            BitmapData bitmapData = image.LockBits(new Rectangle(x, y, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            
            // Make a copy of the data in a new Bitmap
            Bitmap shared = new Bitmap(width, height, bitmapData.Stride, bitmapData.PixelFormat, bitmapData.Scan0);
            // The Bitmap(Image) constructor copies the pixels into memory it owns, so the result
            // stays valid after UnlockBits; `shared` only wraps the locked buffer.
            Bitmap bmp = new Bitmap(shared);
            // `shared` points into the locked bits, so it is disposed before unlocking.
            shared.Dispose();

            // Unlock the original Bitmap
            image.UnlockBits(bitmapData);

            // Return the new copy.
            return bmp;
        }

        /// <summary>
        /// Simple method to copy a Bitmap onto another Bitmap.
        /// The resulting image will be the same size It is assumed that the images parameter is larger than the from image.
        /// This method will alphablend the from image by default.
        /// </summary>
        /// <param name="from">Bitmap object to grab image pixels from.</param>
        /// <param name="to">Bitmap object to copy the image to.</param>
        /// <param name="destinationX">X-axis of the to image to copy to.</param>
        /// <param name="desitnationY">Y-axis of the to image to copy to.</param>
        public static void CopyImage(Bitmap from, Bitmap to, int destinationX, int desitnationY)
        {
            // Blending is requested as true.
            CopyImage(from, to, destinationX, desitnationY, true);
        }

        /// <summary>
        /// Simple method to copy a Bitmap onto another Bitmap.
        /// The resulting image will be the same size It is assumed that the images parameter is larger than the from image.
        /// </summary>
        /// <param name="from">Bitmap object to grab image pixels from.</param>
        /// <param name="to">Bitmap object to copy the image to.</param>
        /// <param name="destinationX">X-axis of the to image to copy to.</param>
        /// <param name="desitnationY">Y-axis of the to image to copy to.</param>
        /// <param name="alphaBlend">Indicates whether the images should be alpha blend. (default is true)</param>
        public static void CopyImage(Bitmap from, Bitmap to, int destinationX, int desitnationY, bool alphaBlend)
        {
            // Copies the whole source image.
            CopyImage(from, to, destinationX, desitnationY, 0, 0, from.Width, from.Height, alphaBlend);
        }

        /// <summary>
        /// Simple method to copy a Bitmap onto another Bitmap.
        /// The resulting image will be the same size It is assumed that the images parameter is larger than the from image.
        /// </summary>
        /// <param name="from">Bitmap object to grab image pixels from.</param>
        /// <param name="to">Bitmap object to copy the image to.</param>
        /// <param name="destinationX">X-axis of the to image to copy to.</param>
        /// <param name="desitnationY">Y-axis of the to image to copy to.</param>
        /// <param name="fromX">X-axis of the from image to start grabbing from.</param>
        /// <param name="fromY">Y-axis of the from image to start grabbing from.</param>
        /// <param name="width">Width of the grabbed section.</param>
        /// <param name="height">Height of the grabbed section.</param>
        /// <param name="alphaBlend">Indicates whether the images should be alpha blend. (default is true)</param>
        public static void CopyImage(Bitmap from, Bitmap to, int destinationX, int desitnationY, int fromX, int fromY, int width, int height, bool alphaBlend)
        {
            // The Graphics object draws onto the destination bitmap in place.
            Graphics canvas = Graphics.FromImage(to);
            // Blending draws the source over the destination; without it the source's pixels,
            // alpha included, replace the destination's.
            canvas.CompositingMode = alphaBlend ? CompositingMode.SourceOver : CompositingMode.SourceCopy;
            // The source and target areas share one size, so nothing is scaled.
            canvas.DrawImage(from, new Rectangle(destinationX, desitnationY, width, height), fromX, fromY, width, height, GraphicsUnit.Pixel);
            // Not disposed if DrawImage throws.
            canvas.Dispose();
        }
    }
}
