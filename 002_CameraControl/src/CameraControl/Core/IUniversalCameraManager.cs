using CameraControl.Devices;
using CameraControl.Drivers;
using PortableDeviceLib;

namespace CameraControl.Core;

/// <summary>
/// Universal camera manager interface.
/// Abstracts camera enumeration, connection, and driver management.
/// Host manages connection of ALL camera vendors (Canon, Nikon, Sony, etc.).
/// </summary>
public interface IUniversalCameraManager : IDisposable
{
    /// <summary>
    /// Gets all connected cameras as a read-only list.
    /// </summary>
    IReadOnlyList<CameraInfo> GetConnectedCameras();

    /// <summary>
    /// Gets the active camera. Returns null if no camera is active.
    /// </summary>
    CameraInfo? ActiveCamera { get; }

    /// <summary>
    /// Gets the driver for the specified camera (or active camera if cameraId is null).
    /// </summary>
    ICameraDriver? GetDriver(string? cameraId = null);

    /// <summary>
    /// Selects the active camera by ID.
    /// </summary>
    bool SelectCamera(string cameraId);

    /// <summary>
    /// Initializes the manager by connecting host-side services.
    /// </summary>
    Task<bool> InitializeAsync();

    /// <summary>
    /// Starts live view capture for the specified camera.
    /// </summary>
    void StartLiveView(string? cameraId = null);

    /// <summary>
    /// Stops live view capture for the specified camera.
    /// </summary>
    void StopLiveView(string? cameraId = null);

    /// <summary>
    /// Captures a photo from the specified camera.
    /// </summary>
    Task<CaptureResult> CapturePhotoAsync(string cameraId, string outputPath, bool noAf = true, int timeoutMs = 15000);

    /// <summary>
    /// Triggers re-enumeration of all cameras. Host-owned: existing drivers
    /// are preserved (not disposed). New cameras are discovered and drivers
    /// created for them.
    /// </summary>
    Task ReenumerateCamerasAsync();

    /// <summary>
    /// HTTP live view server instance (if running).
    /// </summary>
    CameraControl.Streaming.HttpLiveViewServer HttpServer { get; }

    /// <summary>
    /// MMF live view fallback instance (if running).
    /// </summary>
    CameraControl.Streaming.MmfLiveViewFallback MmfFallback { get; }

    /// <summary>
    /// Event fired when camera connection state changes.
    /// </summary>
    event EventHandler<CameraConnectionEventArgs>? CameraStateChanged;

    /// <summary>
    /// Event fired when a new live view frame is received.
    /// </summary>
    event EventHandler<LiveViewFrameEventArgs>? LiveViewFrameReceived;
}
