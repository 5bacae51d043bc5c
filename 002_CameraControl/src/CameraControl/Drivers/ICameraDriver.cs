using CameraControl.Core;
using CameraControl.Streaming;
using CameraControl.Devices;

namespace CameraControl.Drivers;

/// <summary>
/// Camera driver interface - each vendor (Canon, Nikon, Sony, etc.) implements this.
/// Host manages connection; driver handles vendor-specific SDK calls.
/// </summary>
public interface ICameraDriver : IDisposable
{
    /// <summary>
    /// Gets the camera identifier.
    /// </summary>
    string CameraId { get; }

    /// <summary>
    /// Gets the manufacturer name (e.g., "Canon", "Nikon", "Sony").
    /// </summary>
    string Manufacturer { get; }

    /// <summary>
    /// Gets the camera model name.
    /// </summary>
    string Model { get; }

    /// <summary>
    /// Gets the underlying SDK camera device.
    /// </summary>
    ICameraDevice Device { get; }

    /// <summary>
    /// Gets whether the camera is currently connected.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets whether the camera is currently busy (capturing, etc.)
    /// </summary>
    bool IsBusy { get; }

    /// <summary>
    /// Gets whether live view is currently running.
    /// </summary>
    bool IsLiveViewRunning { get; }

    /// <summary>
    /// Gets current information about the camera.
    /// </summary>
    CameraInfo GetCameraInfo();

    /// <summary>
    /// Starts live view capture.
    /// </summary>
    void StartLiveView();

    /// <summary>
    /// Stops live view capture.
    /// </summary>
    void StopLiveView();

    /// <summary>
    /// Gets the latest live view frame as a copy (for direct response serving).
    /// Returns a copy of the cached buffer, safe to return to callers.
    /// </summary>
    byte[]? GetLiveViewFrame();

    /// <summary>
    /// Gets the latest live view frame as a pooled buffer (for streaming path).
    /// Caller must Dispose() the returned PooledFrame when done to return buffer to pool.
    /// Returns null if no frame is available.
    /// </summary>
    CameraControl.Streaming.PooledFrame? GetLiveViewFramePooled();

    /// <summary>
    /// Captures a still photo. Returns path to captured image.
    /// </summary>
    Task<CaptureResult> CapturePhotoAsync(string outputPath, bool noAf = true, int timeoutMs = 15000);

    /// <summary>
    /// Sets a camera property (exposure, ISO, white balance, etc.)
    /// </summary>
    bool SetProperty(string propertyName, string value);

    /// <summary>
    /// Gets a camera property value.
    /// </summary>
    string? GetProperty(string propertyName);

    /// <summary>
    /// Gets supported choices for a property.
    /// </summary>
    IReadOnlyList<string> GetPropertyChoices(string propertyName);

    /// <summary>
    /// Moves focus near by specified steps.
    /// </summary>
    bool FocusNear(int level = 1);

    /// <summary>
    /// Moves focus far by specified steps.
    /// </summary>
    bool FocusFar(int level = 1);

    /// <summary>
    /// Triggers autofocus.
    /// </summary>
    bool AutoFocus();

    /// <summary>
    /// Sends keep-alive heartbeat to maintain connection.
    /// </summary>
    bool KeepAlive();

    /// <summary>
    /// Gets basic camera capabilities.
    /// </summary>
    Dictionary<string, object> GetCapabilities();
}
