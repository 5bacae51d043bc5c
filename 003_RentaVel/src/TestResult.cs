using System.Text.Json.Serialization;

namespace RentaVel;

/// <summary>
/// Outcome of the test command: the calibration image and, with a printer, its spool result.
/// </summary>
public class TestResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("printer_name")]
    public string PrinterName { get; set; }

    [JsonPropertyName("test_file")]
    public string TestFile { get; set; }

    [JsonPropertyName("spooled_ms")]
    public long SpooledMs { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; }
}
