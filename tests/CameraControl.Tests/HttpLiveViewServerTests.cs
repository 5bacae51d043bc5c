/*
 * Starts an HttpLiveViewServer on a fixed local port, pushes hand-made frames for named cameras
 * and reads them back as an MJPEG client. It checks routing per camera, replay of the last frame
 * on connect, delivery of the next frame to a client that connected first, and the /health JSON.
 */
using System.Net.Http;
using System.Text.Json;
using CameraControl.Streaming;
using Xunit;

namespace CameraControl.Tests;

/// <summary>The MJPEG server on 127.0.0.1 on its own, fed frames by hand.</summary>
public class HttpLiveViewServerTests
{
    private const int Port = 58453;

    /// <summary>
    /// Ten bytes with JPEG start and end markers; the mark byte makes the frames of different
    /// cameras tell apart.
    /// </summary>
    private static byte[] Frame(byte mark) => new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, mark, mark, 0x10, 0x20, 0xFF, 0xD9 };

    [Fact]
    public async Task A_client_gets_the_latest_frame_of_its_camera_then_the_next_ones()
    {
        using var server = new HttpLiveViewServer(Port);
        Assert.True(server.Start());
        server.BroadcastFrame("cam-a", Frame(1), 1);
        server.BroadcastFrame("cam-b", Frame(2), 2);

        // cam-a's frame was sent before any client connected, so the server must keep it, and the
        // later cam-b broadcast must not reach this client.
        var (contentType, first) = await Mjpeg.ReadFirstFrameAsync($"http://127.0.0.1:{Port}/liveview/cam-a");

        Assert.StartsWith("multipart/x-mixed-replace", contentType);
        Assert.Equal(Frame(1), first);

        // A client that connects before any frame of its camera gets the next one broadcast.
        var waiting = Mjpeg.ReadFirstFrameAsync($"http://127.0.0.1:{Port}/liveview/cam-c");
        // A broadcast made before the client subscribes would not reach it, so the test waits for
        // the subscriber count first.
        Wait.Until(() => server.ActiveClientCount, n => n > 0, "the client to subscribe");
        server.BroadcastFrame("cam-c", Frame(3), 3);
        Assert.Equal(Frame(3), (await waiting).Frame);

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var health = JsonDocument.Parse(await http.GetStringAsync($"http://127.0.0.1:{Port}/health")).RootElement;
        Assert.Equal("ok", health.Str("status"));
        Assert.Equal(Port, health.GetProperty("port").GetInt32());
    }
}
