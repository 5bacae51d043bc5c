/*
 * Holds one printer's status as a name, a text and a set of flags, serialized with snake_case JSON
 * names through System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace RentaVel;

/// <summary>
/// All flags default to false and StatusText to "Ready", so a JSON object that omits a field leaves
/// that default in place when deserialized.
/// </summary>
public class PrinterStatusDetail
{
    /// <summary>
    /// PrinterName starts as an empty string rather than null.
    /// </summary>
    [JsonPropertyName("printer_name")]
    public string PrinterName { get; set; } = string.Empty;

    [JsonPropertyName("status_text")]
    public string StatusText { get; set; } = "Ready";

    [JsonPropertyName("is_online")]
    public bool IsOnline { get; set; }

    [JsonPropertyName("has_error")]
    public bool HasError { get; set; }

    [JsonPropertyName("is_ready")]
    public bool IsReady { get; set; }

    [JsonPropertyName("has_paper_problem")]
    public bool HasPaperProblem { get; set; }

    [JsonPropertyName("is_out_of_paper")]
    public bool IsOutOfPaper { get; set; }

    [JsonPropertyName("is_paper_jammed")]
    public bool IsPaperJammed { get; set; }

    [JsonPropertyName("has_toner")]
    public bool HasToner { get; set; }

    [JsonPropertyName("is_toner_low")]
    public bool IsTonerLow { get; set; }

    [JsonPropertyName("is_door_opened")]
    public bool IsDoorOpened { get; set; }

    [JsonPropertyName("is_in_error")]
    public bool IsInError { get; set; }

    [JsonPropertyName("is_not_available")]
    public bool IsNotAvailable { get; set; }

    /// <summary>
    /// IsOffline is a separate field from IsOnline; nothing in this class keeps the two consistent,
    /// so both can be true or both false.
    /// </summary>
    [JsonPropertyName("is_offline")]
    public bool IsOffline { get; set; }

    [JsonPropertyName("is_out_of_memory")]
    public bool IsOutOfMemory { get; set; }

    [JsonPropertyName("is_output_bin_full")]
    public bool IsOutputBinFull { get; set; }

    [JsonPropertyName("is_paused")]
    public bool IsPaused { get; set; }

    [JsonPropertyName("need_user_intervention")]
    public bool NeedUserIntervention { get; set; }
}
