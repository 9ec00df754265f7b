using System;
using System.Drawing;

namespace Print.Shared.Common.Imaging
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Black and white copy: a pixel is black when its luminance is below the middle.
        /// </summary>
        public static Bitmap ToMonochrome(this Bitmap bitmap)
        {
            return convert(bitmap, l => l < 128 ? 0 : 255);
        }

        /// <summary>
        /// Grayscale copy by luminance.
        /// </summary>
        public static Bitmap ToGrayscale(this Bitmap bitmap)
        {
            return convert(bitmap, l => l);
        }

        private static Bitmap convert(Bitmap bitmap, Func<int, int> map)
        {
            var result = new Bitmap(bitmap.Width, bitmap.Height);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var c = bitmap.GetPixel(x, y);
                    int v = map((int)(0.299 * c.R + 0.587 * c.G + 0.114 * c.B));
                    result.SetPixel(x, y, Color.FromArgb(c.A, v, v, v));
                }
            }
            return result;
        }
    }
}
