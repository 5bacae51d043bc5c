// Stand-in for the camera device library's core types (namespace CameraControl.Devices): the device
// interface and base class, the device manager, StaticHelper.GetSerial and DeviceDescriptor, with only
// what CameraControl and DalleVik call. The device classes work on the simulated cameras of
// CameraSdk.Simulation.SimulatedCameras (see that file for the CAMERA_SIM setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CameraSdk.Simulation;
using log4net;
using CameraControl.Devices.Classes;

namespace CameraControl.Devices
{
    public interface ICameraDevice
    {
        string DeviceName { get; set; }
        string DeviceNameWithoutSerial { get; }
        string Manufacturer { get; set; }
        string SerialNumber { get; set; }
        int Battery { get; }
        bool IsConnected { get; }
        bool IsBusy { get; set; }
        PropertyValue<long> Mode { get; }
        PropertyValue<long> IsoNumber { get; }
        PropertyValue<long> ShutterSpeed { get; }
        PropertyValue<long> FNumber { get; }
    }

    /// <summary>
    /// A simulated body reached over MTP/PTP. Init binds it to the attached simulated camera with the
    /// descriptor's serial; properties keep the values set and offer their choices; live view gives a
    /// fresh JPEG per call; a capture raises PhotoCaptured with a handle that TransferFile writes out.
    /// </summary>
    public abstract class BaseCameraDevice : ICameraDevice
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(BaseCameraDevice));

        private readonly Dictionary<uint, byte[]> _objects = new Dictionary<uint, byte[]>();
        private uint _nextObject = 1;
        private bool _liveView;
        protected SimCamera Sim;

        public string DeviceName { get; set; }
        public string DeviceNameWithoutSerial => DeviceName;
        public string Manufacturer { get; set; }
        public string SerialNumber { get; set; }
        public int Battery => Sim?.Battery ?? 0;
        public bool IsConnected { get; private set; }
        public bool IsBusy { get; set; }
        public bool CaptureInSdRam { get; set; }

        public PropertyValue<long> Mode { get; } = new PropertyValue<long>("M", "P", "A", "S", "M");
        public PropertyValue<long> IsoNumber { get; } = new PropertyValue<long>("100", "100", "200", "400", "800", "1600", "3200", "6400");
        public PropertyValue<long> ShutterSpeed { get; } = new PropertyValue<long>("1/125", "1/30", "1/60", "1/125", "1/250", "1/500", "1/1000");
        public PropertyValue<long> FNumber { get; } = new PropertyValue<long>("5.6", "2.8", "4.0", "5.6", "8.0", "11");
        public PropertyValue<long> WhiteBalance { get; } = new PropertyValue<long>("Auto", "Auto", "Daylight", "Cloudy", "Shade", "Incandescent", "Fluorescent", "Flash");
        public PropertyValue<long> ExposureMeteringMode { get; } = new PropertyValue<long>("Matrix", "Matrix", "Center-weighted", "Spot");
        public PropertyValue<long> ExposureCompensation { get; } = new PropertyValue<long>("0", "-2", "-1", "0", "+1", "+2");
        public PropertyValue<long> FocusMode { get; } = new PropertyValue<long>("AF-S", "AF-S", "AF-C", "MF");
        public abstract PropertyValue<long> CompressionSetting { get; }

        public event EventHandler<PhotoCapturedEventArgs> PhotoCaptured;
        public event EventHandler CaptureCompleted;
        public event EventHandler CameraDisconnected;

        /// <summary>Binds to the attached simulated camera of the descriptor's serial; false when none is attached.</summary>
        public virtual bool Init(DeviceDescriptor deviceDescriptor)
        {
            var cam = SimulatedCameras.Find(deviceDescriptor?.SerialNumber);
            if (cam == null || !cam.IsAttached) return false;
            Sim = cam;
            IsConnected = true;
            cam.Unplugged += (s, e) =>
            {
                IsConnected = false;
                CameraDisconnected?.Invoke(this, EventArgs.Empty);
            };
            return true;
        }

        public void StartLiveView()
        {
            EnsureConnected();
            _liveView = true;
        }

        public void StopLiveView(bool stopInternal)
        {
            _liveView = false;
        }

        /// <summary>A JPEG drawn now (ImagePosition 0), or null while live view is off.</summary>
        public LiveViewData GetLiveViewImage(bool includeFocusInfo)
        {
            EnsureConnected();
            return _liveView ? new LiveViewData { ImageData = Sim.RenderLiveViewFrame(), ImagePosition = 0 } : null;
        }

        public void CapturePhoto() => Capture();

        public void CapturePhotoNoAf() => Capture();

        public void TransferFile(object handle, string fileName)
        {
            EnsureConnected();
            byte[] data;
            lock (_objects)
            {
                if (!(handle is uint id) || !_objects.TryGetValue(id, out data)) throw new IOException("No such object on the camera: " + handle);
                _objects.Remove(id);
            }
            File.WriteAllBytes(fileName, data);
        }

        public void Focus(int step) => EnsureConnected();

        public void AutoFocus() => EnsureConnected();

        /// <summary>Makes the image now and raises PhotoCaptured shortly after, as a body does when the file is ready.</summary>
        private void Capture()
        {
            EnsureConnected();
            IsBusy = true;
            bool raw = CompressionSetting.Value.IndexOf("RAW", StringComparison.OrdinalIgnoreCase) >= 0;
            string name = $"{(Sim.Maker == "Sony" ? "DSC" : "DSC_")}{Sim.NextShotNumber:0000}.{(raw ? RawExtension : "JPG")}";
            byte[] data = Sim.RenderCapture(raw);
            uint id;
            lock (_objects)
            {
                id = _nextObject++;
                _objects[id] = data;
            }
            Task.Run(async () =>
            {
                await Task.Delay(80);
                IsBusy = false;
                PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs { Handle = id, FileName = name });
                CaptureCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        protected abstract string RawExtension { get; }

        protected void EnsureConnected()
        {
            if (!IsConnected) throw new InvalidOperationException("Camera is not connected");
        }
    }

    /// <summary>Named by the project's dependency check only.</summary>
    public class CameraDeviceManager
    {
    }

    public class DeviceDescriptor
    {
        public string WpdId { get; set; }
        public string SerialNumber { get; set; }
    }

    public static class StaticHelper
    {
        /// <summary>The serial part of a USB device path: "\\?\usb#vid_04b0&amp;pid_0442#SERIAL#{guid}" gives "SERIAL".</summary>
        public static string GetSerial(string deviceId)
        {
            var parts = (deviceId ?? "").Split('#');
            return parts.Length > 2 ? parts[2] : null;
        }
    }
}
