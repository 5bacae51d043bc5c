// Stand-in for the camera device library's Sony class (namespace CameraControl.Devices.Sony):
// SonyMtpCamera, a simulated body (see BaseCameraDevice).
using CameraControl.Devices.Classes;

namespace CameraControl.Devices.Sony
{
    public class SonyMtpCamera : BaseCameraDevice
    {
        public override PropertyValue<long> CompressionSetting { get; } =
            new PropertyValue<long>("Fine", "Standard", "Fine", "Extra fine", "RAW", "RAW & JPEG");

        protected override string RawExtension => "ARW";
    }
}
