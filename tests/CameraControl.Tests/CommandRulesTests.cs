/*
 * Deserializes JSON straight into CommandMessage with case-insensitive property matching to check
 * which alias field each Effective property picks. It then checks, through the shared simulated
 * manager, that a command name matches in any case and is echoed as sent. The first class needs no
 * running manager. The second is in the "manager" collection, so it shares one SimManagerFixture
 * with the other collection tests and does not run in parallel with them.
 */
using System.Text.Json;
using DalleVik;
using Xunit;

namespace CameraControl.Tests;

/// <summary>How a command line is read: the field aliases of CommandMessage and the command name matching.</summary>
public class CommandRulesTests
{
    /// <summary>
    /// Case-insensitive matching is what lets the all-caps COMMAND key resolve. The null-forgiving
    /// operator relies on every test string being a JSON object.
    /// </summary>
    private static CommandMessage Parse(string json) =>
        JsonSerializer.Deserialize<CommandMessage>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

    /// <summary>
    /// Cases: a non-blank cmd wins over command, and a whitespace-only cmd falls back to command.
    /// The result is trimmed, and with neither field it is an empty string rather than null.
    /// </summary>
    [Theory]
    [InlineData("{\"cmd\":\"status\",\"command\":\"exit\"}", "status")]
    [InlineData("{\"cmd\":\"  \",\"command\":\"exit\"}", "exit")]
    [InlineData("{\"command\":\"  capture \"}", "capture")]
    [InlineData("{\"COMMAND\":\"status\"}", "status")]
    [InlineData("{\"camera_id\":\"x\"}", "")]
    public void Effective_command_prefers_cmd_over_command_and_is_trimmed(string json, string expected)
    {
        Assert.Equal(expected, Parse(json).EffectiveCommand);
    }

    /// <summary>
    /// Unlike the command, a missing camera id gives null, and a whitespace-only camera_id counts
    /// as absent.
    /// </summary>
    [Theory]
    [InlineData("{\"camera_id\":\"A\",\"id\":\"B\"}", "A")]
    [InlineData("{\"camera_id\":\" \",\"id\":\"B\"}", "B")]
    [InlineData("{\"id\":\"B\"}", "B")]
    [InlineData("{}", null)]
    public void Effective_camera_id_prefers_camera_id_over_id(string json, string? expected)
    {
        Assert.Equal(expected, Parse(json).EffectiveCameraId);
    }

    [Theory]
    [InlineData("{\"output_path\":\"/o\",\"path\":\"/p\",\"folder\":\"/f\"}", "/o")]
    [InlineData("{\"output_path\":\"\",\"path\":\"/p\",\"folder\":\"/f\"}", "/p")]
    [InlineData("{\"path\":\" \",\"folder\":\"/f\"}", "/f")]
    [InlineData("{}", null)]
    public void Effective_path_prefers_output_path_then_path_then_folder(string json, string? expected)
    {
        Assert.Equal(expected, Parse(json).EffectivePath);
    }
}

[Collection("manager")]
public class CommandMatchingTests
{
    private readonly SimManagerFixture _f;

    public CommandMatchingTests(SimManagerFixture f) => _f = f;

    [Fact]
    public void Command_names_match_in_any_case_and_are_echoed_as_sent()
    {
        // Both fields are sent, and the trimmed cmd wins, so the unknown "fly" in command is
        // ignored. The answer echoes the trimmed cmd spelling under both keys.
        var r = _f.Run("{\"cmd\":\"  Get_Stream_URL \",\"command\":\"fly\",\"id\":\"NK001\",\"request_id\":\"q1\"}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal("Get_Stream_URL", r.Str("cmd"));
        Assert.Equal("Get_Stream_URL", r.Str("command"));
        Assert.Equal("q1", r.Str("request_id"));
        Assert.EndsWith("/liveview/NK001", r.Str("stream_url"));
    }
}
