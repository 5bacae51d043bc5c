/*
 * Sends commands that cannot be carried out through the shared simulated manager and checks that
 * each answer is a response with success false and an exact error text.
 */
using Xunit;

namespace CameraControl.Tests;

/// <summary>Error answers from the command handler: unknown command, empty value, unknown camera id.</summary>
[Collection("manager")]
public class ErrorAnswerTests
{
    private readonly SimManagerFixture _f;

    public ErrorAnswerTests(SimManagerFixture f) => _f = f;

    /// <summary>
    /// A set_nothing line with a blank value is reported as an unknown command, not as an empty
    /// value. NK001 exists but refuses ISO 12345, so that case gets past the empty check and fails
    /// at the write.
    /// </summary>
    [Theory]
    [InlineData("{\"command\":\"fly\"}", "Unknown command: 'fly'")]
    [InlineData("{\"command\":\"set_nothing\",\"value\":\" \"}", "Unknown command: 'set_nothing'")]
    [InlineData("{\"command\":\"set_iso\",\"camera_id\":\"NK001\",\"value\":\"\"}", "Setting value cannot be empty.")]
    [InlineData("{\"command\":\"select_camera\",\"camera_id\":\"no_such_cam\"}", "Camera 'no_such_cam' not found or could not be selected.")]
    [InlineData("{\"command\":\"capture\",\"camera_id\":\"no_such_cam\"}", "Camera not found or not connected")]
    [InlineData("{\"command\":\"set_iso\",\"camera_id\":\"NK001\",\"value\":\"12345\"}", "Failed to set property 'iso' to '12345' on selected camera.")]
    public void Bad_requests_are_answered_with_success_false_and_the_reason(string json, string error)
    {
        var r = _f.Run(json);

        Assert.False(r.Success());
        Assert.Equal(error, r.Str("error"));
        Assert.Equal("response", r.Str("type"));
    }
}
