/*
 * Reads and writes camera settings through the shared simulated manager. It reads the Sony body's
 * full settings, the Canon's capabilities and the choice lists of properties, and checks each
 * setter command by reading the value back with get_camera_settings. The setters change the Nikon
 * and Canon bodies in the shared fixture, so other tests in the manager collection cannot rely on
 * their settings. The Sony body is left alone so its starting values can be asserted exactly.
 */
using Xunit;

namespace CameraControl.Tests;

/// <summary>get_camera_settings, get_capabilities, get_choices / get_property_options, set_property and the set_* commands.</summary>
[Collection("manager")]
public class SettingsTests
{
    private readonly SimManagerFixture _f;

    public SettingsTests(SimManagerFixture f) => _f = f;

    [Fact]
    public void Camera_settings_show_the_cameras_values_under_both_key_spellings()
    {
        // The Sony body is never changed by these tests; these are the values it starts with.
        var r = _f.Run("{\"command\":\"get_camera_settings\",\"camera_id\":\"SN001\"}");

        Assert.True(r.Success(), r.Str("error"));
        var d = r.Data();
        // Several settings appear under two keys, such as shutter_speed and shutterspeed or
        // white_balance and wb, and both keys must carry the same value.
        Assert.Equal("100", d.Str("iso"));
        Assert.Equal("5.6", d.Str("aperture"));
        Assert.Equal("1/125", d.Str("shutter_speed"));
        Assert.Equal("1/125", d.Str("shutterspeed"));
        Assert.Equal("Auto", d.Str("white_balance"));
        Assert.Equal("Auto", d.Str("wb"));
        Assert.Equal("M", d.Str("exposure_mode"));
        Assert.Equal("M", d.Str("mode"));
        Assert.Equal("Matrix", d.Str("metering_mode"));
        Assert.Equal("Fine", d.Str("image_quality"));
        Assert.Equal("AF-S", d.Str("af_mode"));
        Assert.Equal("87%", d.Str("battery"));
        Assert.Equal("Sim S1", d.Str("model"));
        // Settings this body does not have show their display defaults.
        Assert.Equal("Standard", d.Str("picture_style"));
        Assert.Equal("3:2", d.Str("aspect"));
    }

    [Fact]
    public void Capabilities_describe_the_camera_and_its_settable_properties()
    {
        var r = _f.Run("{\"command\":\"get_capabilities\",\"camera_id\":\"{canon}\"}");

        Assert.True(r.Success(), r.Str("error"));
        var d = r.Data();
        Assert.True(d.GetProperty("connected").GetBoolean());
        Assert.Equal("Canon", d.Str("manufacturer"));
        Assert.Equal("Sim C1", d.Str("model"));
        Assert.True(d.GetProperty("liveview_supported").GetBoolean());
        var iso = d.GetProperty("properties").GetProperty("iso");
        Assert.True(iso.GetProperty("supported").GetBoolean());
        Assert.True(iso.GetProperty("writable").GetBoolean());
        // Here choices is a count: nine, the length of the Canon ISO list checked in the next
        // test.
        Assert.Equal(9, iso.GetProperty("choices").GetInt32());
    }

    /// <summary>
    /// get_property_options is accepted in place of get_choices, and a property may be named by an
    /// alias such as wb. The property name may also arrive in the value field.
    /// </summary>
    [Theory]
    [InlineData("get_choices", "\"camera_id\":\"{canon}\",\"property\":\"iso\"", "Auto,100,200,400,800,1600,3200,6400,12800")]
    [InlineData("get_property_options", "\"camera_id\":\"SN001\",\"property\":\"wb\"", "Auto,Daylight,Cloudy,Shade,Incandescent,Fluorescent,Flash")]
    [InlineData("get_choices", "\"camera_id\":\"NK001\",\"value\":\"metering_mode\"", "Matrix,Center-weighted,Spot")]
    public void Choices_list_the_values_a_property_accepts(string command, string fields, string expected)
    {
        // Doubled braces give literal braces in the interpolated string.
        var r = _f.Run($"{{\"command\":\"{command}\",{fields}}}");

        Assert.True(r.Success(), r.Str("error"));
        Assert.Equal(expected.Split(','), r.Data().EnumerateArray().Select(v => v.GetString()).ToArray());
    }

    /// <summary>
    /// Each row gives the command, the camera, an optional property field with its own trailing
    /// comma, the value, and the key under which get_camera_settings reports it. set_property takes
    /// the name from property or prop; the other commands carry it in their own name.
    /// </summary>
    [Theory]
    [InlineData("set_property", "NK001", "\"property\":\"iso\",", "800", "iso")]
    [InlineData("set_property", "NK001", "\"prop\":\"iso\",", "400", "iso")]
    [InlineData("set_iso", "{canon}", "", "1600", "iso")]
    [InlineData("set_aperture", "NK001", "", "8.0", "aperture")]
    [InlineData("set_shutterspeed", "NK001", "", "1/500", "shutter_speed")]
    [InlineData("set_shutter", "{canon}", "", "1/250", "shutterspeed")]
    [InlineData("set_whitebalance", "NK001", "", "Daylight", "white_balance")]
    [InlineData("set_wb", "{canon}", "", "Shade", "wb")]
    [InlineData("set_ae_mode", "NK001", "", "S", "exposure_mode")]
    [InlineData("set_mode", "NK001", "", "A", "mode")]
    [InlineData("set_metering_mode", "NK001", "", "Spot", "metering_mode")]
    [InlineData("set_exposure_comp", "NK001", "", "+1", "exposure_compensation")]
    [InlineData("set_image_quality", "NK001", "", "JPEG Basic", "image_quality")]
    [InlineData("set_af_mode", "NK001", "", "AF-C", "af_mode")]
    [InlineData("set_drive_mode", "{canon}", "", "High speed continuous", "drive_mode")]
    [InlineData("set_picture_style", "{canon}", "", "Landscape", "picture_style")]
    [InlineData("set_aspect", "{canon}", "", "1:1", "aspect")]
    // Any other set_<name> is passed on as a write of <name>.
    [InlineData("set_f-number", "NK001", "", "11", "aperture")]
    public void Set_commands_change_the_setting_read_back_by_get_camera_settings(string command, string camera, string propertyField, string value, string settingsKey)
    {
        // For the first row the line sent is
        // {"command":"set_property","camera_id":"NK001","property":"iso","value":"800"}. With an
        // empty propertyField, the comma after camera_id is enough to keep the JSON valid.
        var r = _f.Run($"{{\"command\":\"{command}\",\"camera_id\":\"{camera}\",{propertyField}\"value\":\"{value}\"}}");

        Assert.True(r.Success(), r.Str("error"));
        // The answer echoes the written value, and the read-back then shows the camera now holds
        // it. The set_f-number row is read back under aperture.
        Assert.Equal(value, r.Data().Str("value"));
        var settings = _f.Run($"{{\"command\":\"get_camera_settings\",\"camera_id\":\"{camera}\"}}");
        Assert.Equal(value, settings.Data().Str(settingsKey));
    }
}
