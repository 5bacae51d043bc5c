// Stands in for the Blit extension of the WriteableBitmapEx NuGet library, which is not served for
// net10.0-windows here. Only the overload the Helpers library calls is written.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Draws sourceRect of source, scaled (nearest neighbour) to destRect, onto bmp with alpha
        /// blending. Both bitmaps must be Pbgra32 (see BitmapFactory.ConvertToPbgra32Format); the
        /// part of destRect outside bmp is clipped.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int dw = bmp.PixelWidth, dh = bmp.PixelHeight, sw = source.PixelWidth, sh = source.PixelHeight;
            int x0 = (int)destRect.X, y0 = (int)destRect.Y, w = (int)destRect.Width, h = (int)destRect.Height;
            if (w <= 0 || h <= 0)
            {
                return;
            }

            var dst = new int[dw * dh];
            var src = new int[sw * sh];
            bmp.CopyPixels(dst, dw * 4, 0);
            source.CopyPixels(src, sw * 4, 0);

            double scaleX = sourceRect.Width / w, scaleY = sourceRect.Height / h;
            for (int y = Math.Max(0, y0); y < Math.Min(dh, y0 + h); y++)
            {
                int sy = (int)(sourceRect.Y + (y - y0) * scaleY);
                if (sy < 0 || sy >= sh)
                {
                    continue;
                }

                for (int x = Math.Max(0, x0); x < Math.Min(dw, x0 + w); x++)
                {
                    int sx = (int)(sourceRect.X + (x - x0) * scaleX);
                    if (sx < 0 || sx >= sw)
                    {
                        continue;
                    }

                    int s = src[sy * sw + sx];
                    int alpha = (s >> 24) & 0xFF;
                    if (alpha == 255)
                    {
                        dst[y * dw + x] = s;
                    }
                    else if (alpha > 0)
                    {
                        // Premultiplied "source over": each channel is src + dst * (1 - srcAlpha).
                        int d = dst[y * dw + x], inverse = 255 - alpha, result = 0;
                        for (int shift = 0; shift < 32; shift += 8)
                        {
                            int channel = ((s >> shift) & 0xFF) + ((d >> shift) & 0xFF) * inverse / 255;
                            result |= Math.Min(255, channel) << shift;
                        }
                        dst[y * dw + x] = result;
                    }
                }
            }

            bmp.WritePixels(new Int32Rect(0, 0, dw, dh), dst, dw * 4, 0);
        }
    }
}
