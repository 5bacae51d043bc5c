/*
 * Describes one printer as a flat record that System.Text.Json writes with the snake_case keys
 * named by each JsonPropertyName attribute, so renaming a C# property leaves the JSON unchanged.
 * Text fields left unset stay null and are written as JSON null under default options. The flags
 * default to false.
 */
using System.Text.Json.Serialization;

namespace RentaVel;

/// <summary>
/// One entry of the list command, serialized to snake_case JSON like PrinterStatusDetail.
/// </summary>
public class PrinterSummary
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("full_name")]
    public string FullName { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("is_default")]
    public bool IsDefault { get; set; }

    [JsonPropertyName("driver_name")]
    public string DriverName { get; set; }

    [JsonPropertyName("port_name")]
    public string PortName { get; set; }

    [JsonPropertyName("is_network")]
    public bool IsNetwork { get; set; }

    [JsonPropertyName("is_online")]
    public bool IsOnline { get; set; }

    [JsonPropertyName("is_ready")]
    public bool IsReady { get; set; }

    [JsonPropertyName("has_error")]
    public bool HasError { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }
}
