/*
 * Holds the outcome of configuring a printer, written by System.Text.Json under the snake_case
 * keys its attributes give, such as ticket_saved.
 */
using System.Text.Json.Serialization;

namespace RentaVel;

/// <summary>
/// Outcome of the configure command.
/// </summary>
public class ConfigureResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("printer_name")]
    public string PrinterName { get; set; }

    [JsonPropertyName("ticket_saved")]
    public bool TicketSaved { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; }
}
