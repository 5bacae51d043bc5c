// Stand-in for the camera device library's Nikon classes (namespace CameraControl.Devices.Nikon):
// NikonBase and the model classes that UniversalCameraManager maps model names to. All models behave
// alike here: a simulated body (see BaseCameraDevice).
using CameraControl.Devices.Classes;

namespace CameraControl.Devices.Nikon
{
    public class NikonBase : BaseCameraDevice
    {
        public override PropertyValue<long> CompressionSetting { get; } =
            new PropertyValue<long>("JPEG Fine", "JPEG Basic", "JPEG Normal", "JPEG Fine", "NEF (RAW)", "NEF (RAW) + JPEG Fine");

        protected override string RawExtension => "NEF";

        /// <summary>A vendor operation without data; answers the PTP OK code while connected.</summary>
        public uint ExecuteWithNoData(int code) => IsConnected ? 0x2001u : 0x2003u;
    }

    public class NikonD3X : NikonBase { }
    public class NikonD4 : NikonBase { }
    public class NikonD40 : NikonBase { }
    public class NikonD60 : NikonBase { }
    public class NikonD80 : NikonBase { }
    public class NikonD90 : NikonBase { }
    public class NikonD300 : NikonBase { }
    public class NikonD500 : NikonBase { }
    public class NikonD600 : NikonBase { }
    public class NikonD700 : NikonBase { }
    public class NikonD800 : NikonBase { }
    public class NikonD850 : NikonBase { }
    public class NikonD3200 : NikonBase { }
    public class NikonD5100 : NikonBase { }
    public class NikonD5200 : NikonBase { }
    public class NikonD7000 : NikonBase { }
    public class NikonZ6 : NikonBase { }
    public class NikonZ7 : NikonBase { }
    public class NikonZ9 : NikonBase { }
}
