// Stands in for BitmapFactory of the WriteableBitmapEx NuGet library, which is not served for
// net10.0-windows here. Only the member the Helpers library calls is written.
namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A writable copy of the image in the premultiplied BGRA format (Pbgra32).
        /// </summary>
        public static WriteableBitmap ConvertToPbgra32Format(BitmapSource source)
        {
            if (source.Format == PixelFormats.Pbgra32)
            {
                return new WriteableBitmap(source);
            }

            return new WriteableBitmap(new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0));
        }
    }
}
