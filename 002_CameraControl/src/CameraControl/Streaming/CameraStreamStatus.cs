namespace CameraControl.Streaming
{
    /// <summary>
    /// Represents the connection and stream status of a camera exposed to remote bridges.
    /// </summary>
    public class CameraStreamStatus
    {
        /// <summary>
        /// Camera serial number (unique identifier).
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Camera model name.
        /// </summary>
        public string Model { get; set; } = "";

        /// <summary>
        /// Camera manufacturer string.
        /// </summary>
        public string Manufacturer { get; set; } = "";

        /// <summary>
        /// Local HTTP URL for retrieving this camera's MJPEG streaming frames.
        /// </summary>
        public string StreamUrl { get; set; } = "";

        /// <summary>
        /// Whether the camera is connected to the open host process.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Whether the preview/live view is currently active and receiving frames.
        /// </summary>
        public bool IsLiveViewRunning { get; set; }
    }
}
