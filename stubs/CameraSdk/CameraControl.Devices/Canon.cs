// Stand-in for the camera device library's Canon class (namespace CameraControl.Devices.Canon):
// CanonEos, named by the project's dependency check only (Canon bodies go through EDSDKLib here).
using CameraControl.Devices.Classes;

namespace CameraControl.Devices.Canon
{
    public class CanonEos : BaseCameraDevice
    {
        public override PropertyValue<long> CompressionSetting { get; } = new PropertyValue<long>("JPEG", "JPEG");

        protected override string RawExtension => "CR2";
    }
}
