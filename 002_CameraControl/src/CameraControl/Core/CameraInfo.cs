/*
 * Describes a camera for sending over IPC, with camelCase JSON names set through System.Text.Json
 * attributes. When a value is unavailable, the defaults stand in: battery 100, mode Unknown and
 * exposure settings Auto. FromDevice builds one from an ICameraDevice plus an id supplied by the
 * caller. It reads each setting defensively and uses ResolveManufacturer to turn the reported
 * maker into a short, consistent name.
 */
using System.Text.Json.Serialization;
using CameraControl.Devices;

namespace CameraControl.Core;

/// <summary>
/// Represents the camera parameters exposed through IPC.
/// </summary>
public class CameraInfo
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("model")]
    public string Model { get; set; } = string.Empty;

    [JsonPropertyName("manufacturer")]
    public string Manufacturer { get; set; } = string.Empty;

    [JsonPropertyName("serialNumber")]
    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 100. FromDevice also reports a device battery of zero or below as 100.
    /// </summary>
    [JsonPropertyName("battery")]
    public int Battery { get; set; } = 100;

    [JsonPropertyName("isConnected")]
    public bool IsConnected { get; set; }

    [JsonPropertyName("isBusy")]
    public bool IsBusy { get; set; }

    [JsonPropertyName("currentMode")]
    public string CurrentMode { get; set; } = "Unknown";

    [JsonPropertyName("iso")]
    public string Iso { get; set; } = "Auto";

    [JsonPropertyName("shutterSpeed")]
    public string ShutterSpeed { get; set; } = "Auto";

    [JsonPropertyName("aperture")]
    public string Aperture { get; set; } = "Auto";

    /// <summary>
    /// The class has two public constructors, so System.Text.Json deserialization uses this
    /// parameterless one.
    /// </summary>
    public CameraInfo()
    {
    }

    public CameraInfo(string id, string model, string manufacturer, string serialNumber)
    {
        Id = id;
        Model = model;
        Manufacturer = manufacturer;
        SerialNumber = serialNumber;
    }

    /// <summary>
    /// Maps a camera device plus its session-scoped identifier into an IPC-friendly camera descriptor.
    /// </summary>
    public static CameraInfo FromDevice(ICameraDevice device, string cameraId)
    {
        // A null device still yields a descriptor carrying the given id. It is marked disconnected
        // with model and maker set to Unknown, and every other field keeps its default.
        if (device == null)
        {
            return new CameraInfo
            {
                Id = cameraId,
                Model = "Unknown",
                Manufacturer = "Unknown",
                IsConnected = false
            };
        }

        string mfg = ResolveManufacturer(device);
        // Model prefers the name without serial, then the full device name, then the literal
        // Generic Camera. Null, empty or whitespace names count as missing.
        string model = !string.IsNullOrWhiteSpace(device.DeviceNameWithoutSerial)
            ? device.DeviceNameWithoutSerial!
            : (!string.IsNullOrWhiteSpace(device.DeviceName) ? device.DeviceName! : "Generic Camera");

        // Each setting is read inside its own try/catch. A throwing property getter then leaves
        // only that field at its default (Unknown for mode, Auto for the rest) instead of failing
        // the whole mapping.
        string mode = "Unknown";
        try
        {
            if (device.Mode != null && !string.IsNullOrWhiteSpace(device.Mode.Value))
            {
                mode = device.Mode.Value!;
            }
        }
        catch
        {
            // Ignore mapping errors
        }

        string iso = "Auto";
        try
        {
            if (device.IsoNumber != null && !string.IsNullOrWhiteSpace(device.IsoNumber.Value))
            {
                iso = device.IsoNumber.Value!;
            }
        }
        catch
        {
            // Ignore mapping errors
        }

        string shutter = "Auto";
        try
        {
            if (device.ShutterSpeed != null && !string.IsNullOrWhiteSpace(device.ShutterSpeed.Value))
            {
                shutter = device.ShutterSpeed.Value!;
            }
        }
        catch
        {
            // Ignore mapping errors
        }

        string aperture = "Auto";
        try
        {
            if (device.FNumber != null && !string.IsNullOrWhiteSpace(device.FNumber.Value))
            {
                aperture = device.FNumber.Value!;
            }
        }
        catch
        {
            // Ignore mapping errors
        }

        // A null serial number becomes an empty string, and a battery reading of 0 or less is
        // reported as 100.
        return new CameraInfo
        {
            Id = cameraId,
            Model = model,
            Manufacturer = mfg,
            SerialNumber = device.SerialNumber ?? string.Empty,
            Battery = device.Battery > 0 ? device.Battery : 100,
            IsConnected = device.IsConnected,
            IsBusy = device.IsBusy,
            CurrentMode = mode,
            Iso = iso,
            ShutterSpeed = shutter,
            Aperture = aperture
        };
    }

    /// <summary>
    /// If the reported maker contains one of three known names (case-insensitive), only that name
    /// is returned. The checks run in a fixed order, so a string containing several names maps to
    /// the first one checked. Any other non-blank value comes back trimmed, e.g. "  XYZ Corp "
    /// gives "XYZ Corp".
    /// </summary>
    private static string ResolveManufacturer(ICameraDevice device)
    {
        if (!string.IsNullOrWhiteSpace(device.Manufacturer))
        {
            var trimmedManufacturer = device.Manufacturer.Trim();
            if (trimmedManufacturer.IndexOf("Canon", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Canon";
            }

            if (trimmedManufacturer.IndexOf("Nikon", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Nikon";
            }

            if (trimmedManufacturer.IndexOf("Sony", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Sony";
            }

            return trimmedManufacturer;
        }

        // A blank maker falls back to searching the device's runtime type name for the same three
        // names in the same order. If none matches, the result is Unknown.
        var typeName = device.GetType().FullName ?? string.Empty;
        if (typeName.IndexOf("Canon", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return "Canon";
        }

        if (typeName.IndexOf("Nikon", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return "Nikon";
        }

        if (typeName.IndexOf("Sony", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return "Sony";
        }

        return "Unknown";
    }
}
