// Stand-in for PortableDeviceLib (Windows Portable Devices access): PortableDeviceCollection, its
// devices and StillImageDevice, with only what CameraControl calls. The collection lists the
// attached simulated cameras of CameraSdk.Simulation.SimulatedCameras (see that file for the
// CAMERA_SIM setting) under USB device paths with the makers' vendor ids and the serial in the path.
using System;
using System.Collections.Generic;
using System.Linq;
using CameraSdk.Simulation;

namespace PortableDeviceLib
{
    public class PortableDeviceCollection
    {
        public static PortableDeviceCollection Instance { get; private set; }

        public bool AutoConnectToPortableDevice { get; set; } = true;
        public List<PortableDevice> Devices { get; private set; } = new List<PortableDevice>();

        public static void CreateInstance(string appName, float appMajorVersionNumber, float appMinorVersionNumber)
        {
            var collection = new PortableDeviceCollection();
            collection.RefreshDevices();
            Instance = collection;
        }

        public void RefreshDevices()
        {
            Devices = SimulatedCameras.List().Select(c => new PortableDevice(c)).ToList();
        }
    }

    public class PortableDevice
    {
        private readonly SimCamera _cam;

        public PortableDevice(SimCamera cam)
        {
            _cam = cam;
            string vid = cam.Maker == "Canon" ? "04a9&pid_32fd" : cam.Maker == "Nikon" ? "04b0&pid_0442" : cam.Maker == "Sony" ? "054c&pid_0bd4" : "0000&pid_0000";
            DeviceId = $@"\\?\usb#vid_{vid}#{cam.Serial}#{{6ac27878-a6fa-4155-ba85-f98f491d4f33}}";
            Model = cam.Model;
            Manufacturer = cam.Maker + " Corporation";
        }

        public string DeviceId { get; }
        public string Model { get; }
        public string Manufacturer { get; }

        public void ConnectToDevice(string appName, float appMajorVersionNumber, float appMinorVersionNumber)
        {
            if (!_cam.IsAttached) throw new InvalidOperationException("Device is no longer attached: " + DeviceId);
        }
    }

    /// <summary>Raw PTP access. The simulated bodies expose none, so every operation is refused.</summary>
    public class StillImageDevice
    {
        public byte[] ExecuteReadData(int code, int param1) => throw NotSimulated(code);

        public byte[] ExecuteReadDataEx(int code, List<uint> parameters) => throw NotSimulated(code);

        public void ExecuteWriteData(int code, byte[] data, int param1, int param2 = -1) => throw NotSimulated(code);

        public uint ExecuteWithNoData(long code, long param1) => throw NotSimulated(code);

        private static NotSupportedException NotSimulated(long code) => new NotSupportedException($"Raw PTP operation 0x{code:X4} is not simulated");
    }
}
