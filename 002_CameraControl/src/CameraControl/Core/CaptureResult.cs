/*
 * Records the outcome of one capture and serializes to camelCase JSON. The two factories keep the
 * fields consistent. A success carries the file path and a null error message. A failure always
 * has an empty path and the given message, and its elapsed time defaults to 0 when the caller
 * passes none.
 */
using System.Text.Json.Serialization;

namespace CameraControl.Core;

public class CaptureResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("cameraId")]
    public string CameraId { get; set; } = string.Empty;

    [JsonPropertyName("filePath")]
    public string FilePath { get; set; } = string.Empty;

    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; set; }

    [JsonPropertyName("elapsedMs")]
    public long ElapsedMs { get; set; }

    public static CaptureResult CreateSuccess(string cameraId, string filePath, long elapsedMs)
    {
        return new CaptureResult
        {
            Success = true,
            CameraId = cameraId,
            FilePath = filePath,
            ErrorMessage = null,
            ElapsedMs = elapsedMs
        };
    }

    public static CaptureResult CreateFailure(string cameraId, string errorMessage, long elapsedMs = 0)
    {
        return new CaptureResult
        {
            Success = false,
            CameraId = cameraId,
            FilePath = string.Empty,
            ErrorMessage = errorMessage,
            ElapsedMs = elapsedMs
        };
    }
}
