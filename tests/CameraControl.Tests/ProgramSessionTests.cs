/*
 * Runs the real program as a child process over stdin and stdout, with simulated cameras listed in
 * a text file that ProgramSession rewrites whole on each plug or unplug. ProgramSession is a class
 * fixture, so one program serves every ProgramSessionTests test, and its state carries over
 * between them: cameras added or removed and the output folder set. Tests that wait for events
 * record LineCount before acting and search only from there, so events from earlier tests are not
 * matched. ProgramLifecycleTests instead start a short-lived program of their own in each test.
 */
using System.Text.Json;
using Xunit;

namespace CameraControl.Tests;

/// <summary>
/// One running program (stdin/stdout) over simulated cameras listed in a file, so tests can plug and
/// unplug cameras while it runs.
/// </summary>
public sealed class ProgramSession : IDisposable
{
    /// <summary>
    /// Each entry is brand|model|serial, the format written to the cameras file. Plug and Unplug
    /// lock the list so the list and the file change together.
    /// </summary>
    private readonly List<string> _attached = new()
    {
        "Canon|Sim C1|CN001", "Nikon|Sim N1|NK001", "Sony|Sim S1|SN001", "Nikon|Sim N2|NK002",
    };

    public ProgramSession()
    {
        Folder = new TempFolder();
        CamerasFile = Folder.File("cameras.txt");
        WriteCameras();
        // The cameras file path is passed with an @ prefix.
        Program = new ProgramProcess(Folder.Path, "@" + CamerasFile);
        // The command loop starts after discovery, so the first answer means startup is over.
        var status = Program.Send("{\"command\":\"status\"}", 90000);
        // A failed startup fails fixture creation, and with it every test of the class.
        if (!status.Success()) throw new InvalidOperationException("status failed: " + status);
    }

    public TempFolder Folder { get; }
    public string CamerasFile { get; }
    public ProgramProcess Program { get; }

    public void Plug(string line) { lock (_attached) { _attached.Add(line); WriteCameras(); } }

    /// <summary>
    /// Matches on the whole last field, so unplugging NK00 would not remove NK001.
    /// </summary>
    public void Unplug(string serial) { lock (_attached) { _attached.RemoveAll(l => l.EndsWith("|" + serial)); WriteCameras(); } }

    /// <summary>Replaced in one step: the program polls the file and must never see it half written.</summary>
    private void WriteCameras()
    {
        string tmp = CamerasFile + ".new";
        // The new content is written completely to a side file first. File.Replace then swaps it
        // in with one call; the first write, when no file exists yet, is a plain move.
        File.WriteAllText(tmp, string.Join("\n", _attached) + "\n");
        if (File.Exists(CamerasFile)) File.Replace(tmp, CamerasFile, null);
        else File.Move(tmp, CamerasFile);
    }

    public void Dispose()
    {
        // The program is ended before the folder is deleted, since its cameras file lives there.
        Program.Dispose();
        Folder.Dispose();
    }
}

/// <summary>The jobs that live in the program's stdin loop: events, the session output folder, answers to bad lines.</summary>
public class ProgramSessionTests : IClassFixture<ProgramSession>
{
    /// <summary>
    /// The port the program is expected to put into its stream URLs.
    /// </summary>
    private const int ExePort = 58432;
    private readonly ProgramSession _s;

    public ProgramSessionTests(ProgramSession s) => _s = s;

    private ProgramProcess P => _s.Program;

    [Fact]
    public void Camera_connected_is_sent_for_each_camera_found_at_start_and_when_one_is_plugged_in()
    {
        foreach (var serial in new[] { "CN001", "NK001", "SN001" })
        {
            var e = P.WaitForLine(l => ProgramProcess.IsEvent(l, "camera_connected") && l.GetProperty("camera").Str("serial") == serial, 0, "camera_connected for " + serial);
            var camera = e.GetProperty("camera");
            Assert.Equal(e.Str("camera_id"), camera.Str("id"));
            Assert.True(camera.GetProperty("connected").GetBoolean());
            Assert.Equal($"http://127.0.0.1:{ExePort}/liveview/{camera.Str("id")}", camera.Str("stream_url"));
        }

        // Baseline, so only lines written after the plug are searched.
        int from = P.LineCount;
        _s.Plug("Sony|Sim S2|SN002");
        P.Send("{\"command\":\"list_cameras\"}");
        var plugged = P.WaitForLine(l => ProgramProcess.IsEvent(l, "camera_connected", "SN002"), from, "camera_connected for the plugged camera");
        Assert.Equal("Sim S2", plugged.GetProperty("camera").Str("model"));
    }

    [Fact]
    public void Camera_disconnected_is_sent_when_a_camera_is_unplugged()
    {
        int from = P.LineCount;

        // NK002 is used by no other test of the class, so removing it leaves the cameras the other
        // tests rely on.
        _s.Unplug("NK002");

        P.WaitForLine(l => ProgramProcess.IsEvent(l, "camera_disconnected", "NK002"), from, "camera_disconnected for NK002");
        var list = P.Send("{\"command\":\"list_cameras\"}");
        // The unplugged camera must also be gone from list_cameras, not only announced.
        Assert.DoesNotContain(list.Data().EnumerateArray(), c => c.Str("id") == "NK002");
    }

    [Fact]
    public void Liveview_updated_is_sent_for_frames_while_live_view_runs()
    {
        int from = P.LineCount;
        try
        {
            Assert.True(P.Send("{\"command\":\"start_liveview\",\"camera_id\":\"NK001\"}").Success());

            var e = P.WaitForLine(l => ProgramProcess.IsEvent(l, "liveview_updated", "NK001"), from, "liveview_updated for NK001");
            // Frame ids in these events are positive.
            Assert.True(e.GetProperty("frame_id").GetInt64() > 0);
            Assert.Equal("NK001", e.GetProperty("liveview").Str("camera_id"));
        }
        finally
        {
            P.Send("{\"command\":\"stop_liveview\",\"camera_id\":\"NK001\"}");
        }
    }

    [Fact]
    public void Set_output_folder_sends_later_captures_without_a_path_there()
    {
        // The expected folder path. The Directory.Exists check after the command shows that
        // set_output_folder created it.
        string folder = _s.Folder.File("session-shots");

        // JsonSerializer.Serialize quotes and escapes the path, so backslashes survive inside the
        // JSON line.
        var set = P.Send($"{{\"command\":\"set_output_folder\",\"folder\":{JsonSerializer.Serialize(folder)}}}");
        Assert.True(set.Success(), set.Str("error"));
        Assert.Equal(folder, set.Data().Str("output_folder"));
        Assert.True(Directory.Exists(folder));
        // A refused folder leaves the one set before in place.
        var refused = P.Send("{\"command\":\"set_output_folder\",\"folder\":\" \"}");
        Assert.False(refused.Success());
        Assert.Equal("Folder path is required.", refused.Str("error"));

        // No path is given, so the capture must land in the folder set above. That setting stays
        // in force for later tests on the same program.
        var shot = P.Send("{\"command\":\"capture\",\"camera_id\":\"SN001\"}");

        Assert.True(shot.Success(), shot.Str("error"));
        Assert.Equal(folder, Path.GetDirectoryName(shot.Str("path")));
        Assert.True(Jpeg.IsFile(shot.Str("path")));
    }

    /// <summary>
    /// Unparsable JSON yields no request id, because none can be read. A valid object that lacks
    /// both command fields still has its request_id echoed. Both answers carry an empty command.
    /// </summary>
    [Theory]
    [InlineData("{bad json", "JSON parsing failed: ", null)]
    [InlineData("{\"camera_id\":\"NK001\",\"request_id\":\"r9\"}", "Invalid command format: missing 'cmd' or 'command' field.", "r9")]
    public void Lines_that_are_not_commands_are_answered_with_an_error(string line, string error, string? requestId)
    {
        var r = P.Send(line);

        Assert.False(r.Success());
        Assert.StartsWith(error, r.Str("error"));
        Assert.Equal(requestId, r.Str("request_id"));
        Assert.Equal("", r.Str("command"));
        // The program keeps answering afterwards.
        Assert.True(P.Send("{\"command\":\"status\"}").Success());
    }
}

/// <summary>The program's own start and end: the verification switches and exit.</summary>
public class ProgramLifecycleTests
{
    [Fact]
    public void Exit_is_acknowledged_and_ends_the_program()
    {
        using var folder = new TempFolder();
        // No camera list is passed, as for the verify runs below.
        using var program = new ProgramProcess(folder.Path, cameraSim: null);

        // The long timeout covers startup, since this is the program's first command.
        var r = program.Send("{\"command\":\"exit\",\"request_id\":\"bye\"}", 60000);

        Assert.True(r.Success());
        Assert.Equal("bye", r.Str("request_id"));
        Assert.True(r.Data().GetProperty("exiting").GetBoolean());
        // stdin is still open: the program ends on the command alone.
        Assert.True(program.WaitForExit(20000), "the program should end after exit");
        // Exit code 0 shows the program ended normally rather than being killed.
        Assert.Equal(0, program.Process.ExitCode);
    }

    [Theory]
    [InlineData("--verify-deps", "verified")]
    [InlineData("--verify-m2", "verified_m2")]
    [InlineData("--verify-m4", "verified_m4")]
    [InlineData("--verify-m5", "verified_m5")]
    public void Verify_switch_prints_one_passing_result_line_and_exits(string argument, string status)
    {
        using var folder = new TempFolder();
        // No camera attached: --verify-m5 expects a capture to fail.
        using var program = new ProgramProcess(folder.Path, cameraSim: null, argument);

        // Each verify run gets up to two minutes before it counts as not finished.
        Assert.True(program.WaitForExit(120000), argument + " did not finish");

        Assert.Equal(0, program.Process.ExitCode);
        // Only the last stdout line is read as the result.
        var result = JsonDocument.Parse(program.Lines.Last()).RootElement;
        Assert.Equal(status, result.Str("status"));
        // stderr goes into the failure message to show why the check failed.
        Assert.True(result.GetProperty("verified").GetBoolean(), argument + " failed:\n" + program.Stderr);
    }
}
