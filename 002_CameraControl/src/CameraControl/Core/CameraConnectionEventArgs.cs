/*
 * Immutable event payload that pairs a camera descriptor with a string naming the kind of
 * connection event.
 */
namespace CameraControl.Core;

public class CameraConnectionEventArgs : EventArgs
{
    public CameraInfo Camera { get; }

    public string EventType { get; }

    public CameraConnectionEventArgs(CameraInfo camera, string eventType)
    {
        Camera = camera;
        EventType = eventType;
    }
}
