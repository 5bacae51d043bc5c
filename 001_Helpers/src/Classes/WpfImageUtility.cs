using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Helpers.Classes
{
    /// <summary>
    /// Image loading, thumbnails and resizing. Images are read fully into memory, so the file is not
    /// kept open or locked afterwards.
    /// </summary>
    public static class WpfImageUtility
    {
        /// <summary>
        /// How often, and how far apart, a file still locked by its writer is retried.
        /// </summary>
        private const int UnlockRetryCount = 20;
        private const int UnlockRetryDelayInMilliseconds = 100;

        /// <summary>
        /// Loads the image once the file can be read: while another process still writes it (the
        /// file is locked), the read is retried for up to two seconds. decodePixelWidth 0 keeps the
        /// full size; freeze makes the image usable from any thread.
        /// </summary>
        public static BitmapImage ToBitmapImageWaitForUnlock(string path, int decodePixelWidth, bool freeze)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return ToBitmapImageNoWait(path, decodePixelWidth, freeze);
                }
                catch (IOException) when (attempt < UnlockRetryCount)
                {
                    Thread.Sleep(UnlockRetryDelayInMilliseconds);
                }
            }
        }

        /// <summary>
        /// Loads the image in one attempt; a locked file throws IOException.
        /// decodePixelWidth 0 keeps the full size; freeze makes the image usable from any thread.
        /// </summary>
        public static BitmapImage ToBitmapImageNoWait(string path, int decodePixelWidth, bool freeze)
        {
            var bitmap = new BitmapImage();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                if (decodePixelWidth > 0)
                {
                    bitmap.DecodePixelWidth = decodePixelWidth;
                }
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            if (freeze)
            {
                bitmap.Freeze();
            }

            return bitmap;
        }

        /// <summary>
        /// Writes a thumbnail of the image whose longer side is at most maxSize pixels (a smaller
        /// image keeps its size). It is saved as PNG when thumbFile ends in .png, as JPEG otherwise.
        /// An existing thumbFile is replaced only when overwrite is true; waitForUnlock waits for a
        /// source file that is still being written.
        /// </summary>
        public static void GenerateThumb(string sourceFile, string thumbFile, int maxSize, bool overwrite, bool waitForUnlock)
        {
            if (!overwrite && File.Exists(thumbFile))
            {
                return;
            }

            BitmapSource source = waitForUnlock
                ? ToBitmapImageWaitForUnlock(sourceFile, 0, true)
                : ToBitmapImageNoWait(sourceFile, 0, true);

            double scale = Math.Min(1.0, (double)maxSize / Math.Max(source.PixelWidth, source.PixelHeight));
            if (scale < 1.0)
            {
                source = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            }

            BitmapEncoder encoder = string.Equals(Path.GetExtension(thumbFile), ".png", StringComparison.OrdinalIgnoreCase)
                ? new PngBitmapEncoder()
                : new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));

            using (var stream = new FileStream(thumbFile, FileMode.Create, FileAccess.Write))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Pixel width and height of the image, read from its header without decoding the pixels.
        /// </summary>
        public static System.Windows.Size GetImageSize(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                return new System.Windows.Size(frame.PixelWidth, frame.PixelHeight);
            }
        }

        /// <summary>
        /// Draws the bitmap resized to width x height in the center of a transparent canvasWidth x
        /// canvasHeight bitmap. drawnArea tells where on the canvas the bitmap was drawn.
        /// </summary>
        public static Bitmap ResizeBitmapAndCenterOnTransparentBackground(Bitmap bitmap, int canvasWidth, int canvasHeight,
            int width, int height, out Rectangle drawnArea)
        {
            drawnArea = new Rectangle((canvasWidth - width) / 2, (canvasHeight - height) / 2, width, height);

            var result = new Bitmap(canvasWidth, canvasHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(System.Drawing.Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(bitmap, drawnArea);
            }

            return result;
        }
    }
}
