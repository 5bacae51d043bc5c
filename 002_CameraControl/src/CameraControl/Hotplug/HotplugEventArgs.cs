namespace CameraControl.Hotplug;

/// <summary>
/// Specifies the type of hotplug event.
/// </summary>
public enum HotplugEventType
{
    /// <summary>
    /// A new USB device has been connected.
    /// </summary>
    Arrival,

    /// <summary>
    /// A USB device has been disconnected.
    /// </summary>
    Removal
}

/// <summary>
/// Specifies the camera manufacturer hint based on USB Vendor ID.
/// </summary>
public enum CameraBrandHint
{
    /// <summary>
    /// Unknown manufacturer (VID not in known camera list).
    /// </summary>
    Unknown,

    /// <summary>
    /// Canon camera (VID 0x04A9).
    /// </summary>
    Canon,

    /// <summary>
    /// Nikon camera (VID 0x04B0).
    /// </summary>
    Nikon,

    /// <summary>
    /// Sony camera (VID 0x054C).
    /// </summary>
    Sony,
}
