/*
 * Holds a print outcome as a plain settable object that System.Text.Json reads and writes under
 * the snake_case key given in each JsonPropertyName attribute.
 */
using System.Text.Json.Serialization;

namespace RentaVel;

/// <summary>
/// Outcome of the print command, and of the spool step of the test command.
/// </summary>
public class PrintResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("spooled_ms")]
    public long SpooledMs { get; set; }

    /// <summary>
    /// Nullable, like JobId and Waited, so a result can leave it unset; with default serializer
    /// options the key is then written as null.
    /// </summary>
    [JsonPropertyName("print_time_ms")]
    public long? PrintTimeMs { get; set; }

    [JsonPropertyName("job_id")]
    public int? JobId { get; set; }

    [JsonPropertyName("waited")]
    public bool? Waited { get; set; }

    [JsonPropertyName("final_status")]
    public string FinalStatus { get; set; }

    [JsonPropertyName("document_name")]
    public string DocumentName { get; set; }

    [JsonPropertyName("printer_name")]
    public string PrinterName { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; }
}
