/*
 * Runs capture commands through the shared fixture and checks the files they produce: a fresh JPEG
 * named inside a given folder, exactly the file given as output_path, and, with NK001 set to NEF
 * (RAW), a JPEG taken out of the RAW file. For the RAW case it then searches the temp directory's
 * subfolders for the .nef copy that holds the same JPEG bytes and expects the TIFF header
 * RenderCapture writes. The quality setting is restored afterwards because the fixture's cameras
 * are shared.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace CameraControl.Tests;

/// <summary>capture to a folder, to a path, and from a camera set to RAW (its embedded JPEG comes out).</summary>
[Collection("manager")]
public class CaptureTests
{
    private readonly SimManagerFixture _f;

    public CaptureTests(SimManagerFixture f) => _f = f;

    /// <summary>
    /// Eight hex characters of a new Guid give each test its own empty folder under the fixture's
    /// folder.
    /// </summary>
    private string NewFolder()
    {
        string dir = _f.Folder.File(Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void Capture_into_a_folder_names_a_new_jpeg_there_and_reports_it()
    {
        string folder = NewFolder();
        var events = new List<JsonElement>();

        // Each event is serialized and parsed again so events of any type can be inspected as
        // JsonElement.
        var r = _f.Run($"{{\"command\":\"capture\",\"camera_id\":\"SN001\",\"path\":{JsonSerializer.Serialize(folder)}}}",
            e => events.Add(JsonDocument.Parse(JsonSerializer.Serialize(e)).RootElement));

        Assert.True(r.Success(), r.Str("error"));
        string path = r.Str("path");
        Assert.Equal(folder, Path.GetDirectoryName(path));
        // The name must be IMG_, eight digits, six digits, six lowercase hex characters and .jpg,
        // e.g. IMG_12345678_123456_0a1b2c.jpg.
        Assert.Matches(new Regex(@"^IMG_\d{8}_\d{6}_[0-9a-f]{6}\.jpg$"), Path.GetFileName(path));
        Assert.True(Jpeg.IsFile(path));
        Assert.Equal("SN001", r.Data().Str("camera_id"));
        Assert.Equal(path, r.Data().Str("path"));
        // Exactly one capture_completed event is expected, carrying the same path as the reply.
        var done = Assert.Single(events, e => e.Str("event") == "capture_completed");
        Assert.Equal(path, done.Str("path"));
    }

    [Fact]
    public void Capture_to_a_file_path_writes_exactly_that_file()
    {
        string target = Path.Combine(NewFolder(), "given-name.jpg");

        // Here the key is output_path and the value names a file, not a folder.
        var r = _f.Run($"{{\"command\":\"capture\",\"camera_id\":\"{{canon}}\",\"output_path\":{JsonSerializer.Serialize(target)}}}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(target, r.Str("path"));
        Assert.True(Jpeg.IsFile(target));
        Assert.Equal(_f.CanonId, r.Data().Str("camera_id"));
    }

    [Fact]
    public void Capture_from_a_camera_set_to_raw_gives_the_embedded_jpeg_and_keeps_the_raw_file()
    {
        // Two seconds of slack so a RAW file whose write time lags the clock reading is still
        // accepted.
        var started = DateTime.UtcNow.AddSeconds(-2);
        string target = Path.Combine(NewFolder(), "from-raw.jpg");
        try
        {
            Assert.True(_f.Run("{\"command\":\"set_image_quality\",\"camera_id\":\"NK001\",\"value\":\"NEF (RAW)\"}").Success());
            Assert.Equal("NEF (RAW)", _f.Run("{\"command\":\"get_camera_settings\",\"camera_id\":\"NK001\"}").Data().Str("image_quality"));

            var r = _f.Run($"{{\"command\":\"capture\",\"camera_id\":\"NK001\",\"path\":{JsonSerializer.Serialize(target)}}}");

            Assert.True(r.Success(), r.Str("error"));
            byte[] jpeg = File.ReadAllBytes(target);
            Assert.True(Jpeg.Starts(jpeg), "the capture should be the JPEG taken out of the RAW file");
            // RawFileHandler keeps the camera's file under the RAW extension in the driver's capture folder.
            var rawCopies = RawCopiesHolding(jpeg, started);
            try
            {
                var raw = File.ReadAllBytes(Assert.Single(rawCopies));
                // "II*\0" is the little-endian TIFF header RenderCapture puts before the JPEG.
                Assert.Equal(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, raw.Take(4).ToArray());
            }
            finally
            {
                // The copies are deleted so the temp directory does not collect RAW files.
                foreach (var f in rawCopies) File.Delete(f);
            }
        }
        finally
        {
            // Restored in finally so later captures on NK001 produce JPEG again even if an
            // assertion failed.
            _f.Run("{\"command\":\"set_image_quality\",\"camera_id\":\"NK001\",\"value\":\"JPEG Fine\"}");
        }
    }

    /// <summary>.nef files written since the start, one folder below the temp directory, that contain these JPEG bytes.</summary>
    private static List<string> RawCopiesHolding(byte[] jpeg, DateTime since)
    {
        // Only direct subfolders of the temp path are searched, neither the temp path itself nor
        // deeper levels.
        var found = new List<string>();
        foreach (var dir in Directory.EnumerateDirectories(Path.GetTempPath()))
        {
            IEnumerable<string> files;
            // ToList forces the listing inside the try, so unreadable folders are skipped instead
            // of failing the scan.
            try { files = Directory.EnumerateFiles(dir, "*.nef").ToList(); } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { continue; }
            foreach (var file in files)
            {
                if (File.GetLastWriteTimeUtc(file) < since) continue;
                var data = File.ReadAllBytes(file);
                if (IndexOf(data, jpeg) >= 0) found.Add(file);
            }
        }
        return found;
    }

    /// <summary>
    /// Plain byte search returning the first offset or -1, e.g. needle {2,3} in {1,2,3} gives 1; an
    /// empty needle gives 0.
    /// </summary>
    private static int IndexOf(byte[] hay, byte[] needle)
    {
        for (int i = 0; i + needle.Length <= hay.Length; i++)
        {
            int j = 0;
            while (j < needle.Length && hay[i + j] == needle[j]) j++;
            if (j == needle.Length) return i;
        }
        return -1;
    }
}
