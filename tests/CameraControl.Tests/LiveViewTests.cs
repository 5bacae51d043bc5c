/*
 * Runs start_liveview and stop_liveview through the shared simulated manager and checks three
 * outputs: the frame in the shared-memory fallback file, the MJPEG stream at the returned URL, and
 * the IsLiveViewRunning flag in the /cameras listing. Live view is stopped in finally, so later
 * tests in the collection start with it off.
 */
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace CameraControl.Tests;

/// <summary>start_liveview / stop_liveview: frames over HTTP at the stream URL and in the shared-memory file.</summary>
[Collection("manager")]
public class LiveViewTests
{
    private readonly SimManagerFixture _f;

    public LiveViewTests(SimManagerFixture f) => _f = f;

    /// <summary>The shared-memory file as a reader outside the process sees it: length, frame id, payload.</summary>
    private (int Length, int FrameId, byte[] Payload) ReadSharedMemoryFile()
    {
        // FileShare.ReadWrite lets the file be opened while the manager may still be writing to
        // it.
        using var fs = new FileStream(_f.Manager.MmfFallback.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var head = new byte[8];
        // Layout: a 4-byte length and a 4-byte frame id, then the payload. A header shorter than 8
        // bytes gives an empty result.
        if (fs.Read(head, 0, 8) < 8) return (0, 0, Array.Empty<byte>());
        int length = BitConverter.ToInt32(head, 0), id = BitConverter.ToInt32(head, 4);
        // A length that is not positive, or that runs past the end of the file, gives an empty
        // payload but keeps the id, so callers can still compare ids.
        if (length <= 0 || length > fs.Length - 8) return (0, id, Array.Empty<byte>());
        var payload = new byte[length];
        int read = 0;
        // One Read may return fewer bytes than asked, hence the loop. A zero read stops it early,
        // leaving the rest of the buffer zeroed while Length still reports the header value.
        while (read < length) { int n = fs.Read(payload, read, length - read); if (n <= 0) break; read += n; }
        return (length, id, payload);
    }

    private async Task<bool> LiveViewListedAsRunning(string id)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var statuses = JsonDocument.Parse(await http.GetStringAsync($"http://127.0.0.1:{SimManagerFixture.Port}/cameras")).RootElement;
        // The /cameras listing uses PascalCase keys, unlike the command answers.
        return statuses.EnumerateArray().Any(s => s.Str("Id") == id && s.GetProperty("IsLiveViewRunning").GetBoolean());
    }

    [Fact]
    public async Task Start_liveview_serves_frames_at_the_stream_url_and_in_the_shared_memory_file()
    {
        // The frame id before the start is the baseline; any other id means the manager wrote a
        // new frame.
        int idBefore = ReadSharedMemoryFile().FrameId;
        try
        {
            var r = _f.Run("{\"command\":\"start_liveview\",\"camera_id\":\"NK001\"}");

            Assert.True(r.Success(), r.Str("error"));
            string url = $"http://127.0.0.1:{SimManagerFixture.Port}/liveview/NK001";
            Assert.Equal(url, r.Str("stream_url"));
            Assert.Equal("NK001", r.Data().Str("camera_id"));

            // No HTTP client yet: the frames of the active camera go to the shared-memory file.
            var shared = Wait.Until(ReadSharedMemoryFile, m => m.FrameId != idBefore && Jpeg.Starts(m.Payload), "a new frame in the shared-memory file");
            // The length in the header must equal the number of payload bytes actually read.
            Assert.Equal(shared.Length, shared.Payload.Length);

            var (contentType, frame) = await Mjpeg.ReadFirstFrameAsync(url);
            Assert.StartsWith("multipart/x-mixed-replace", contentType);
            Assert.True(Jpeg.Starts(frame));
            // The frame must end with the JPEG end marker, showing the whole frame came through.
            Assert.Equal(new byte[] { 0xFF, 0xD9 }, frame.Skip(frame.Length - 2).ToArray());
            Assert.True(await LiveViewListedAsRunning("NK001"));
        }
        finally
        {
            _f.Run("{\"command\":\"stop_liveview\",\"camera_id\":\"NK001\"}");
        }
    }

    [Fact]
    public async Task Stop_liveview_ends_the_cameras_live_view()
    {
        // The driver is fetched first so its own flag can be checked right after the stop. The
        // {canon} placeholder resolves to the fixture's Canon id, as the comparison with
        // _f.CanonId shows.
        var driver = _f.Manager.GetDriver(_f.CanonId)!;
        Assert.True(_f.Run("{\"command\":\"start_liveview\",\"camera_id\":\"{canon}\"}").Success());
        Assert.True(await LiveViewListedAsRunning(_f.CanonId));

        var r = _f.Run("{\"command\":\"stop_liveview\",\"camera_id\":\"{canon}\"}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(_f.CanonId, r.Data().Str("camera_id"));
        Assert.False(driver.IsLiveViewRunning);
        Assert.False(await LiveViewListedAsRunning(_f.CanonId));
    }
}
