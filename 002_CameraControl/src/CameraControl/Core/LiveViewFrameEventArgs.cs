/*
 * Immutable event payload for one live-view frame: camera id, frame bytes, a numeric frame id and
 * a timestamp, all set in the constructor.
 */
namespace CameraControl.Core;

public class LiveViewFrameEventArgs : EventArgs
{
    public string CameraId { get; }

    public byte[] FrameData { get; }

    public long FrameId { get; }

    public DateTime Timestamp { get; }

    public LiveViewFrameEventArgs(string cameraId, byte[] frameData, long frameId, DateTime timestamp)
    {
        CameraId = cameraId;
        FrameData = frameData;
        FrameId = frameId;
        Timestamp = timestamp;
    }
}
