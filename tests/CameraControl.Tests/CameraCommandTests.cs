/*
 * Sends JSON command lines through the fixture's Run and checks both the reply envelope (success,
 * command, request_id, error) and its data against the simulated Canon, Nikon NK001 and Sony SN001
 * cameras. All tests share one SimManagerFixture in the "manager" collection, which xUnit never
 * runs in parallel, so state such as the active camera carries over between tests; tests that
 * depend on it set it first. The "{canon}" placeholder stands for the Canon id, resolved through
 * _f.Id or passed as is to Run.
 */
using System.Net.Http;
using System.Text.Json;
using CameraSdk.Simulation;
using Xunit;

namespace CameraControl.Tests;

/// <summary>status, camera lists, connect / select / disconnect / reconnect, stream URL and focus.</summary>
[Collection("manager")]
public class CameraCommandTests
{
    /// <summary>
    /// Shared with the other test classes of the collection, so a change made here, such as a
    /// camera plugged in or selected, is seen by later tests unless undone.
    /// </summary>
    private readonly SimManagerFixture _f;

    public CameraCommandTests(SimManagerFixture f) => _f = f;

    private static string Url(string id) => $"http://127.0.0.1:{SimManagerFixture.Port}/liveview/{id}";

    /// <summary>
    /// Both aliases must work, echo the alias given in "command" and return request_id unchanged.
    /// </summary>
    [Theory]
    [InlineData("status")]
    [InlineData("get_status")]
    public void Status_reports_cameras_active_camera_and_servers(string command)
    {
        var r = _f.Run($"{{\"command\":\"{command}\",\"request_id\":\"req-7\"}}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(command, r.Str("command"));
        Assert.Equal("req-7", r.Str("request_id"));
        var data = r.Data();
        var cameras = data.GetProperty("cameras").EnumerateArray().ToList();
        // Each of the three simulated cameras must appear exactly once, connected, with its own
        // stream URL.
        foreach (var id in new[] { _f.CanonId, SimManagerFixture.NikonId, SimManagerFixture.SonyId })
        {
            var cam = Assert.Single(cameras, c => c.Str("id") == id);
            Assert.True(cam.GetProperty("connected").GetBoolean());
            Assert.Equal(Url(id), cam.Str("stream_url"));
        }
        // The count must match the listed entries, and the active camera must be one of them.
        Assert.Equal(cameras.Count, data.GetProperty("all_cameras_count").GetInt32());
        Assert.Contains(cameras, c => c.Str("id") == data.GetProperty("active_camera").Str("id"));
        var http = data.GetProperty("http_server");
        Assert.True(http.GetProperty("running").GetBoolean());
        Assert.Equal(SimManagerFixture.Port, http.GetProperty("port").GetInt32());
        Assert.Equal(_f.Manager.MmfFallback.FilePath, data.GetProperty("mmf_fallback").Str("frame_file"));
    }

    [Theory]
    [InlineData("list_cameras")]
    [InlineData("cameras")]
    public void Camera_list_names_each_attached_camera(string command)
    {
        var r = _f.Run($"{{\"command\":\"{command}\"}}");

        Assert.True(r.Success(), r.Str("error"));
        var list = r.Data().EnumerateArray().ToList();
        // For Nikon the id equals the serial and the name is "model (maker)".
        var nikon = Assert.Single(list, c => c.Str("serial") == "NK001");
        Assert.Equal("NK001", nikon.Str("id"));
        Assert.Equal("Nikon", nikon.Str("manufacturer"));
        Assert.Equal("Sim N1", nikon.Str("model"));
        Assert.Equal("Sim N1 (Nikon)", nikon.Str("name"));
        Assert.Equal("connected", nikon.Str("status"));
        Assert.Equal(Url("NK001"), nikon.Str("liveview_url"));
        // The Canon id comes from the fixture instead of being assumed equal to its serial.
        var canon = Assert.Single(list, c => c.Str("serial") == SimManagerFixture.CanonSerial);
        Assert.Equal(_f.CanonId, canon.Str("id"));
        Assert.Equal("Canon", canon.Str("manufacturer"));
        Assert.Equal("Sony", Assert.Single(list, c => c.Str("serial") == "SN001").Str("manufacturer"));
    }

    [Fact]
    public void Connect_picks_by_index_then_by_camera_id_and_falls_back_to_the_first()
    {
        // Ids are read first so the index expectations follow the manager's own order.
        var ids = _f.Run("{\"command\":\"list_cameras\"}").Data().EnumerateArray().Select(c => c.Str("id")).ToList();

        var byIndex = _f.Run("{\"command\":\"connect\",\"index\":1}");
        Assert.True(byIndex.Success(), byIndex.Str("error"));
        Assert.Equal(ids[1], byIndex.Data().Str("id"));
        Assert.Equal(ids[1], _f.Manager.ActiveCamera!.Id);

        // When both are given, camera_id wins over index.
        var byId = _f.Run("{\"command\":\"connect\",\"index\":1,\"camera_id\":\"SN001\"}");
        Assert.Equal("SN001", byId.Data().Str("id"));

        // An index past the end still succeeds and falls back to the first camera; an unknown
        // camera_id fails and names that id in the error.
        var outOfRange = _f.Run("{\"command\":\"connect\",\"index\":99}");
        Assert.True(outOfRange.Success());
        Assert.Equal(ids[0], outOfRange.Data().Str("id"));

        var unknown = _f.Run("{\"command\":\"connect\",\"camera_id\":\"XX999\"}");
        Assert.False(unknown.Success());
        Assert.Contains("XX999", unknown.Str("error"));
    }

    /// <summary>
    /// Four ways to name the camera: camera_id, id, model name in value, or index 0, where "first"
    /// means the first connected camera.
    /// </summary>
    [Theory]
    [InlineData("\"camera_id\":\"SN001\"", "SN001")]
    [InlineData("\"id\":\"NK001\"", "NK001")]
    [InlineData("\"value\":\"Sim C1\"", "{canon}")]
    [InlineData("\"index\":0", "first")]
    public void Select_camera_makes_it_the_active_camera(string fields, string expected)
    {
        string expectedId = expected == "first" ? _f.Manager.GetConnectedCameras()[0].Id : _f.Id(expected);
        // Start from another camera so the change is visible.
        _f.Manager.SelectCamera(expectedId == "NK001" ? "SN001" : "NK001");

        var r = _f.Run($"{{\"command\":\"select_camera\",{fields}}}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(expectedId, r.Data().Str("active_camera_id"));
        Assert.Equal(expectedId, _f.Run("{\"command\":\"status\"}").Data().GetProperty("active_camera").Str("id"));
    }

    [Fact]
    public async Task Disconnect_stops_the_cameras_live_view()
    {
        // The driver is taken before the disconnect so its live-view state can still be checked
        // afterwards.
        var driver = _f.Manager.GetDriver("SN001")!;
        Assert.True(_f.Run("{\"command\":\"start_liveview\",\"camera_id\":\"SN001\"}").Success());
        Assert.True(driver.IsLiveViewRunning);

        var r = _f.Run("{\"command\":\"disconnect\",\"camera_id\":\"SN001\"}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.True(r.Data().GetProperty("success").GetBoolean());
        Assert.False(driver.IsLiveViewRunning);
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var statuses = JsonDocument.Parse(await http.GetStringAsync($"http://127.0.0.1:{SimManagerFixture.Port}/cameras")).RootElement;
        // The HTTP /cameras list, with property names Id and IsLiveViewRunning, must not show
        // SN001 streaming any more.
        Assert.DoesNotContain(statuses.EnumerateArray(), s => s.Str("Id") == "SN001" && s.GetProperty("IsLiveViewRunning").GetBoolean());
    }

    [Fact]
    public void Reconnect_finds_a_camera_plugged_in_after_start()
    {
        // NK777 must be absent at the start so the reconnect is what finds it.
        Assert.DoesNotContain(_f.Manager.GetConnectedCameras(), c => c.Id == "NK777");
        SimulatedCameras.Plug("Nikon", "Sim N2", "NK777");
        try
        {
            var r = _f.Run("{\"command\":\"reconnect\"}");

            Assert.True(r.Success(), r.Str("error"));
            var found = Assert.Single(r.Data().EnumerateArray(), c => c.Str("id") == "NK777");
            Assert.Equal("Sim N2", found.Str("model"));
            Assert.True(found.GetProperty("isConnected").GetBoolean());
        }
        finally
        {
            // Unplug notices reach the manager asynchronously (Detach raises Unplugged on a
            // thread-pool task), so the test waits until NK777 is gone before later tests run.
            SimulatedCameras.Unplug("NK777");
            Wait.Until(() => _f.Manager.GetConnectedCameras(), l => l.All(c => c.Id != "NK777"), "the plugged camera to go away");
        }
    }

    [Fact]
    public void Stream_url_names_the_given_camera_or_else_the_active_one()
    {
        var given = _f.Run("{\"command\":\"get_stream_url\",\"camera_id\":\"NK001\"}");
        Assert.True(given.Success());
        Assert.Equal(Url("NK001"), given.Str("stream_url"));
        Assert.Equal("NK001", given.Data().Str("camera_id"));

        // Without camera_id the URL follows the active camera, here SN001.
        Assert.True(_f.Manager.SelectCamera("SN001"));
        Assert.Equal(Url("SN001"), _f.Run("{\"command\":\"get_stream_url\"}").Str("stream_url"));
    }

    /// <summary>
    /// Focus aliases with a numeric level, a string value or no step at all; only success and the
    /// echoed command are checked.
    /// </summary>
    [Theory]
    [InlineData("focus_near", "\"camera_id\":\"{canon}\",\"level\":2")]
    [InlineData("near", "\"camera_id\":\"NK001\",\"value\":\"3\"")]
    [InlineData("focus_far", "\"camera_id\":\"NK001\"")]
    [InlineData("far", "\"camera_id\":\"{canon}\"")]
    [InlineData("autofocus", "\"camera_id\":\"SN001\"")]
    [InlineData("af", "\"camera_id\":\"{canon}\"")]
    public void Focus_commands_drive_the_camera(string command, string fields)
    {
        var r = _f.Run($"{{\"command\":\"{command}\",{fields}}}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(command, r.Str("command"));
    }
}
