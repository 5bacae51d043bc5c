using CameraControl.Core;
using Xunit;

namespace CameraControl.Tests;

/// <summary>Taking the largest embedded JPEG out of a TIFF-like RAW file.</summary>
public class RawFileHandlerTests
{
    /// <summary>Start marker, filler without 0xFF, end marker; an optional smaller JPEG nested inside (as an EXIF thumbnail).</summary>
    private static byte[] FakeJpeg(int size, byte seed, byte[]? nested = null)
    {
        var body = new byte[size - 6 - (nested?.Length ?? 0)];
        for (int i = 0; i < body.Length; i++) body[i] = (byte)((i * 7 + seed) % 0xF0);
        var ms = new MemoryStream();
        ms.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 }, 0, 4);
        ms.Write(body, 0, body.Length / 2);
        if (nested != null) ms.Write(nested, 0, nested.Length);
        ms.Write(body, body.Length / 2, body.Length - body.Length / 2);
        ms.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
        return ms.ToArray();
    }

    /// <summary>A little-endian TIFF header, a small thumbnail, then the preview at the given offset.</summary>
    private static byte[] FakeRaw(byte[] preview, int previewOffset)
    {
        var raw = new byte[previewOffset + preview.Length + 2048];
        new byte[] { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 }.CopyTo(raw, 0);
        FakeJpeg(4000, 3).CopyTo(raw, 512);
        preview.CopyTo(raw, previewOffset);
        return raw;
    }

    [Fact]
    public void The_largest_embedded_jpeg_is_extracted_whole_and_thumbnails_alone_give_nothing()
    {
        var preview = FakeJpeg(30000, 11, nested: FakeJpeg(3000, 5));
        var raw = FakeRaw(preview, 8192);

        Assert.True(RawFileHandler.IsTiffOrRaw(raw));
        Assert.Equal(preview, RawFileHandler.ExtractLargestEmbeddedJpeg(raw));
        Assert.Null(RawFileHandler.ExtractLargestEmbeddedJpeg(FakeRaw(FakeJpeg(9000, 1), 8192)));
    }

    [Fact]
    public void A_raw_capture_file_is_kept_under_the_raw_extension_and_replaced_by_its_preview()
    {
        using var folder = new TempFolder();
        // The preview straddles the reader's 1 MB chunk boundary.
        var preview = FakeJpeg(40000, 17, nested: FakeJpeg(5000, 9));
        var raw = FakeRaw(preview, 1024 * 1024 - 15000);
        string capture = folder.File("capture.jpg");
        File.WriteAllBytes(capture, raw);
        string plain = folder.File("plain.jpg");
        File.WriteAllBytes(plain, preview);

        string result = RawFileHandler.EnsureJpegForPhotobooth(capture, ".nef");

        Assert.Equal(capture, result);
        Assert.Equal(preview, File.ReadAllBytes(result));
        Assert.Equal(raw, File.ReadAllBytes(folder.File("capture.nef")));
        // A file that already is a JPEG is used as it is.
        Assert.Equal(plain, RawFileHandler.EnsureJpegForPhotobooth(plain, ".nef"));
        Assert.False(File.Exists(folder.File("plain.nef")));
    }
}
