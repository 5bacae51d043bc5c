// Stand-in for Canon's EDSDK C# wrapper (namespace EDSDKLib, class EDSDK), with only what
// CameraControl's CanonDriver and Win32DeviceWatcher and DalleVik's CameraManager call. There is no
// native library behind it: every Eds* call works on the simulated Canon cameras of
// CameraSdk.Simulation.SimulatedCameras (see that file for the CAMERA_SIM setting).
//
// Numbers: the values the project's own code spells out are kept (commands 0x102 and 0x103, lens
// steps 1-3 and 0x8001-0x8003, shutter button 0 and 3, save-to-host 2, busy 0x81, not ready 0xA102,
// aspect 0x01000431, temperature 0x01000415); every other number is this stand-in's own. Property ids
// and events come in both spellings, PropID_X and kEdsPropID_X, as const.
//
// Callbacks: the handlers registered for a camera are stored with that camera and called by the
// stand-in itself, since nothing pumps a real SDK here: the object handler gets
// ObjectEvent_DirItemRequestTransfer shortly after each shutter release while saving to the host,
// the property handler gets PropertyEvent_PropertyChanged after each property write, and the state
// handler gets StateEvent_Shutdown when the camera is unplugged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CameraSdk.Simulation;

namespace EDSDKLib
{
    public class EDSDK
    {
        // ── Errors ──
        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_DEVICE_BUSY = 0x00000081;
        public const uint EDS_ERR_OBJECT_NOTREADY = 0x0000A102;
        public const uint EDS_ERR_DEVICE_NOT_FOUND = 0x0000E001;
        public const uint EDS_ERR_COMM_DISCONNECTED = 0x0000E002;
        public const uint EDS_ERR_COMM_USB_BUS_ERR = 0x0000E003;
        public const uint EDS_ERR_INVALID_HANDLE = 0x0000E004;
        public const uint EDS_ERR_INVALID_PARAMETER = 0x0000E005;

        // ── Property ids ──
        public const uint PropID_ISOSpeed = 0x1001, kEdsPropID_ISOSpeed = PropID_ISOSpeed;
        public const uint PropID_Av = 0x1002, kEdsPropID_Av = PropID_Av;
        public const uint PropID_Tv = 0x1003, kEdsPropID_Tv = PropID_Tv;
        public const uint PropID_WhiteBalance = 0x1004, kEdsPropID_WhiteBalance = PropID_WhiteBalance;
        public const uint PropID_AEMode = 0x1005, kEdsPropID_AEMode = PropID_AEMode;
        public const uint PropID_AEModeSelect = 0x1006, kEdsPropID_AEModeSelect = PropID_AEModeSelect;
        public const uint PropID_DriveMode = 0x1007, kEdsPropID_DriveMode = PropID_DriveMode;
        public const uint PropID_MeteringMode = 0x1008, kEdsPropID_MeteringMode = PropID_MeteringMode;
        public const uint PropID_AFMode = 0x1009, kEdsPropID_AFMode = PropID_AFMode;
        public const uint PropID_ExposureCompensation = 0x100A, kEdsPropID_ExposureCompensation = PropID_ExposureCompensation;
        public const uint PropID_ImageQuality = 0x100B, kEdsPropID_ImageQuality = PropID_ImageQuality;
        public const uint PropID_PictureStyle = 0x100C, kEdsPropID_PictureStyle = PropID_PictureStyle;
        public const uint PropID_BatteryLevel = 0x100D, kEdsPropID_BatteryLevel = PropID_BatteryLevel;
        public const uint PropID_AvailableShots = 0x100E, kEdsPropID_AvailableShots = PropID_AvailableShots;
        public const uint PropID_SaveTo = 0x100F, kEdsPropID_SaveTo = PropID_SaveTo;
        public const uint PropID_Evf_Mode = 0x1010, kEdsPropID_Evf_Mode = PropID_Evf_Mode;
        public const uint PropID_Evf_OutputDevice = 0x1011, kEdsPropID_Evf_OutputDevice = PropID_Evf_OutputDevice;
        public const uint PropID_Evf_WhiteBalance = 0x1012, kEdsPropID_Evf_WhiteBalance = PropID_Evf_WhiteBalance;
        public const uint PropID_Aspect = 0x01000431, kEdsPropID_Aspect = PropID_Aspect;
        public const uint PropID_TempStatus = 0x01000415, kEdsPropID_TempStatus = PropID_TempStatus;

        // ── Commands and their parameters ──
        public const uint CameraCommand_TakePicture = 0x0001, kEdsCameraCommand_TakePicture = CameraCommand_TakePicture;
        public const uint CameraCommand_ExtendShutDownTimer = 0x0002, kEdsCameraCommand_ExtendShutDownTimer = CameraCommand_ExtendShutDownTimer;
        public const uint CameraCommand_PressShutterButton = 0x0004, kEdsCameraCommand_PressShutterButton = CameraCommand_PressShutterButton;
        public const uint CameraCommand_DoEvfAf = 0x0102, kEdsCameraCommand_DoEvfAf = CameraCommand_DoEvfAf;
        public const uint CameraCommand_DriveLensEvf = 0x0103, kEdsCameraCommand_DriveLensEvf = CameraCommand_DriveLensEvf;
        public const uint EvfDriveLens_Near1 = 0x0001, EvfDriveLens_Near2 = 0x0002, EvfDriveLens_Near3 = 0x0003;
        public const uint EvfDriveLens_Far1 = 0x8001, EvfDriveLens_Far2 = 0x8002, EvfDriveLens_Far3 = 0x8003;
        public const uint EvfOutputDevice_PC = 0x0002;
        public const uint kEdsSaveTo_Host = 0x0002;

        public enum EdsShutterButton : uint
        {
            EdsCameraCommand_ShutterButton_OFF = 0,
            EdsCameraCommand_ShutterButton_Completely = 3
        }

        public enum EdsSaveTo : uint
        {
            EdsSaveTo_Host = kEdsSaveTo_Host
        }

        public enum EdsFileCreateDisposition : uint { CreateAlways = 1 }

        public enum EdsAccess : uint { ReadWrite = 2 }

        // ── Events ──
        public const uint ObjectEvent_All = 0x0200, kEdsObjectEvent_All = ObjectEvent_All;
        public const uint ObjectEvent_DirItemCreated = 0x0201, kEdsObjectEvent_DirItemCreated = ObjectEvent_DirItemCreated;
        public const uint ObjectEvent_DirItemRequestTransfer = 0x0202, kEdsObjectEvent_DirItemRequestTransfer = ObjectEvent_DirItemRequestTransfer;
        public const uint PropertyEvent_All = 0x0100, kEdsPropertyEvent_All = PropertyEvent_All;
        public const uint PropertyEvent_PropertyChanged = 0x0101, kEdsPropertyEvent_PropertyChanged = PropertyEvent_PropertyChanged;
        public const uint StateEvent_All = 0x0300, kEdsStateEvent_All = StateEvent_All;
        public const uint StateEvent_Shutdown = 0x0301, kEdsStateEvent_Shutdown = StateEvent_Shutdown;

        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);
        public delegate uint EdsPropertyEventHandler(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext);
        public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);

        public struct EdsDeviceInfo
        {
            public string szPortName;
            public string szDeviceDescription;
        }

        public struct EdsCapacity
        {
            public int NumberOfFreeClusters;
            public int BytesPerSector;
            public int Reset;
        }

        public struct EdsPropertyDesc
        {
            public int NumElements;
            public int[] PropDesc;
        }

        public struct EdsDirectoryItemInfo
        {
            public ulong Size;
            public string szFileName;
        }

        // ── Simulation state ──

        /// <summary>What a Canon body holds: property values, the registered handlers, the open session.</summary>
        private sealed class Body
        {
            public readonly SimCamera Cam;
            public readonly ConcurrentDictionary<uint, uint> Props = new ConcurrentDictionary<uint, uint>();
            public EdsObjectEventHandler ObjectHandler;
            public EdsPropertyEventHandler PropertyHandler;
            public EdsStateEventHandler StateHandler;
            public IntPtr ObjectContext, PropertyContext, StateContext;

            public Body(SimCamera cam)
            {
                Cam = cam;
                foreach (var p in Defaults) Props[p.Key] = p.Value;
                cam.Unplugged += (s, e) => StateHandler?.Invoke(StateEvent_Shutdown, 0, StateContext);
            }
        }

        private sealed class CameraList { public List<SimCamera> Cams; }
        private sealed class CameraRef { public Body Body; }
        private sealed class MemoryStreamRef { public IntPtr Data; public int Length; }
        private sealed class EvfImageRef { public MemoryStreamRef Stream; }
        private sealed class FileStreamRef { public string Path; }
        private sealed class DirItemRef { public string Name; public byte[] Data; }

        private static readonly ConcurrentDictionary<long, object> Handles = new ConcurrentDictionary<long, object>();
        private static readonly ConcurrentDictionary<SimCamera, Body> Bodies = new ConcurrentDictionary<SimCamera, Body>();
        private static long _nextHandle = 0x1000;

        /// <summary>Values a body starts with; unlisted properties read as 0.</summary>
        private static readonly Dictionary<uint, uint> Defaults = new Dictionary<uint, uint>
        {
            [PropID_ISOSpeed] = 0x48, [PropID_Av] = 0x30, [PropID_Tv] = 0x68, [PropID_AEModeSelect] = 0x03,
            [PropID_AEMode] = 0x03, [PropID_MeteringMode] = 0x03, [PropID_ImageQuality] = 0x0013FF0F,
            [PropID_PictureStyle] = 0x81, [PropID_BatteryLevel] = 87, [PropID_AvailableShots] = 999, [PropID_SaveTo] = 1,
        };

        /// <summary>The values a body accepts for a property (codes as the project's own tables name them).</summary>
        private static readonly Dictionary<uint, uint[]> Choices = new Dictionary<uint, uint[]>
        {
            [PropID_ISOSpeed] = new uint[] { 0x00, 0x48, 0x50, 0x58, 0x60, 0x68, 0x70, 0x78, 0x80 },
            [PropID_Av] = new uint[] { 0x20, 0x28, 0x30, 0x38, 0x40, 0x48, 0x50 },
            [PropID_Tv] = new uint[] { 0x58, 0x60, 0x68, 0x70, 0x78, 0x80, 0x88, 0x90, 0x98 },
            [PropID_WhiteBalance] = new uint[] { 0, 1, 2, 3, 4, 5, 8 },
            [PropID_AEModeSelect] = new uint[] { 0x00, 0x01, 0x02, 0x03 },
            [PropID_DriveMode] = new uint[] { 0x00, 0x01, 0x04 },
            [PropID_MeteringMode] = new uint[] { 1, 3, 4, 5 },
            [PropID_AFMode] = new uint[] { 0, 1, 2 },
            [PropID_ExposureCompensation] = new uint[] { 0xf0, 0xf8, 0xfd, 0x00, 0x03, 0x08, 0x10 },
            [PropID_ImageQuality] = new uint[] { 0x0013FF0F, 0x0012FF0F, 0x0113FF0F, 0x0213FF0F, 0x0064FF0F, 0x00640013 },
            [PropID_PictureStyle] = new uint[] { 0x81, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87 },
            [PropID_Aspect] = new uint[] { 0, 1, 2, 7 },
        };

        private static IntPtr Register(object o)
        {
            var h = Interlocked.Increment(ref _nextHandle);
            Handles[h] = o;
            return new IntPtr(h);
        }

        private static T Get<T>(IntPtr handle) where T : class
        {
            return Handles.TryGetValue(handle.ToInt64(), out var o) ? o as T : null;
        }

        /// <summary>The body behind a camera reference, or an error when the reference is bad or the camera gone.</summary>
        private static uint Camera(IntPtr handle, out Body body)
        {
            body = Get<CameraRef>(handle)?.Body;
            if (body == null) return EDS_ERR_INVALID_HANDLE;
            return body.Cam.IsAttached ? EDS_ERR_OK : EDS_ERR_DEVICE_NOT_FOUND;
        }

        // ── SDK and camera list ──

        public static uint EdsInitializeSDK() => EDS_ERR_OK;

        /// <summary>
        /// Returns OK and releases nothing, so every registered handle stays usable afterwards; in
        /// the real SDK, terminating ends its use of the native library and its resources.
        /// </summary>
        public static uint EdsTerminateSDK() => EDS_ERR_OK;

        public static uint EdsGetCameraList(out IntPtr outCameraListRef)
        {
            outCameraListRef = Register(new CameraList { Cams = SimulatedCameras.List("Canon").ToList() });
            return EDS_ERR_OK;
        }

        public static uint EdsGetChildCount(IntPtr inRef, out int outCount)
        {
            var list = Get<CameraList>(inRef);
            outCount = list?.Cams.Count ?? 0;
            return list == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef)
        {
            outRef = IntPtr.Zero;
            var list = Get<CameraList>(inRef);
            if (list == null || inIndex < 0 || inIndex >= list.Cams.Count) return EDS_ERR_INVALID_PARAMETER;
            outRef = Register(new CameraRef { Body = Bodies.GetOrAdd(list.Cams[inIndex], c => new Body(c)) });
            return EDS_ERR_OK;
        }

        public static uint EdsGetDeviceInfo(IntPtr inCameraRef, out EdsDeviceInfo outDeviceInfo)
        {
            outDeviceInfo = default;
            uint err = Camera(inCameraRef, out var body);
            if (err != EDS_ERR_OK) return err;
            // szPortName carries the simulated camera's serial here, whereas the real SDK puts the
            // connection's port name there.
            outDeviceInfo = new EdsDeviceInfo { szPortName = body.Cam.Serial, szDeviceDescription = body.Cam.Model };
            return EDS_ERR_OK;
        }

        public static uint EdsRelease(IntPtr inRef)
        {
            // Removes the handle at once on the first call and ignores reference counts, unlike
            // the real SDK, which counts EdsRetain calls and frees an object only when its count
            // reaches zero.
            if (!Handles.TryRemove(inRef.ToInt64(), out var o)) return EDS_ERR_INVALID_HANDLE;
            if (o is MemoryStreamRef ms && ms.Data != IntPtr.Zero) Marshal.FreeHGlobal(ms.Data);
            return EDS_ERR_OK;
        }

        // ── Session and handlers ──

        public static uint EdsOpenSession(IntPtr inCameraRef) => Camera(inCameraRef, out _);

        /// <summary>
        /// Neither this call nor EdsOpenSession keeps any session state, so property reads and
        /// commands work without an open session; the real SDK refuses them until a session is
        /// open.
        /// </summary>
        public static uint EdsCloseSession(IntPtr inCameraRef) => Camera(inCameraRef, out _);

        /// <summary>
        /// inEvent is ignored: the body keeps one object handler, and each call replaces it
        /// whatever event is named, whereas the real SDK registers the handler for the given event
        /// or for all events.
        /// </summary>
        public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inHandler, IntPtr inContext)
        {
            var body = Get<CameraRef>(inCameraRef)?.Body;
            if (body == null) return EDS_ERR_INVALID_HANDLE;
            body.ObjectHandler = inHandler;
            body.ObjectContext = inContext;
            return EDS_ERR_OK;
        }

        public static uint EdsSetPropertyEventHandler(IntPtr inCameraRef, uint inEvent, EdsPropertyEventHandler inHandler, IntPtr inContext)
        {
            var body = Get<CameraRef>(inCameraRef)?.Body;
            if (body == null) return EDS_ERR_INVALID_HANDLE;
            body.PropertyHandler = inHandler;
            body.PropertyContext = inContext;
            return EDS_ERR_OK;
        }

        public static uint EdsSetCameraStateEventHandler(IntPtr inCameraRef, uint inEvent, EdsStateEventHandler inHandler, IntPtr inContext)
        {
            var body = Get<CameraRef>(inCameraRef)?.Body;
            if (body == null) return EDS_ERR_INVALID_HANDLE;
            body.StateHandler = inHandler;
            body.StateContext = inContext;
            return EDS_ERR_OK;
        }

        // ── Properties ──

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
        {
            outPropertyData = 0;
            uint err = Camera(inRef, out var body);
            if (err != EDS_ERR_OK) return err;
            outPropertyData = inPropertyID == PropID_BatteryLevel ? (uint)body.Cam.Battery : body.Props.TryGetValue(inPropertyID, out var v) ? v : 0;
            return EDS_ERR_OK;
        }

        public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
        {
            uint err = Camera(inRef, out var body);
            if (err != EDS_ERR_OK) return err;
            uint value = Convert.ToUInt32(inPropertyData);
            if (Choices.TryGetValue(inPropertyID, out var allowed) && !allowed.Contains(value)) return EDS_ERR_INVALID_PARAMETER;
            body.Props[inPropertyID] = value;
            // The property handler runs synchronously on the caller's thread before the write
            // returns; the real SDK delivers its events only when the application pumps them.
            body.PropertyHandler?.Invoke(PropertyEvent_PropertyChanged, inPropertyID, 0, body.PropertyContext);
            return EDS_ERR_OK;
        }

        public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, out EdsPropertyDesc outPropertyDesc)
        {
            outPropertyDesc = new EdsPropertyDesc { PropDesc = new int[0] };
            uint err = Camera(inRef, out _);
            if (err != EDS_ERR_OK) return err;
            if (Choices.TryGetValue(inPropertyID, out var allowed))
            {
                outPropertyDesc = new EdsPropertyDesc { NumElements = allowed.Length, PropDesc = allowed.Select(v => unchecked((int)v)).ToArray() };
            }
            return EDS_ERR_OK;
        }

        /// <summary>
        /// The capacity is ignored and only the camera is checked; a real body uses it to judge the
        /// free space on the host when saving there.
        /// </summary>
        public static uint EdsSetCapacity(IntPtr inRef, EdsCapacity inCapacity) => Camera(inRef, out _);

        // ── Commands ──

        public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam)
        {
            uint err = Camera(inCameraRef, out var body);
            if (err != EDS_ERR_OK) return err;
            // Only TakePicture and a full shutter press make a picture; other commands, including
            // the shutter-off press, evf autofocus, lens drive and the shutdown timer, return OK
            // and change nothing, while a real body would act on them.
            bool fullPress = inCommand == CameraCommand_PressShutterButton && (inParam & 0xFFFF) == (int)EdsShutterButton.EdsCameraCommand_ShutterButton_Completely;
            if (fullPress || inCommand == CameraCommand_TakePicture) TakePicture(body);
            return EDS_ERR_OK;
        }

        /// <summary>Makes the image now; saving to the host, the object handler is told to fetch it.</summary>
        private static void TakePicture(Body body)
        {
            body.Props.TryGetValue(PropID_ImageQuality, out var quality);
            // In the project's quality table, codes whose third byte is 0x63 or 0x64 are the RAW kinds.
            bool raw = ((quality >> 16) & 0xFF) is 0x63 or 0x64;
            string name = $"IMG_{body.Cam.NextShotNumber:0000}.{(raw ? "CR2" : "JPG")}";
            var item = Register(new DirItemRef { Name = name, Data = body.Cam.RenderCapture(raw) });
            var handler = body.ObjectHandler;
            // When the body is not saving to the host, or has no object handler, the image is
            // dropped here; a real body would write it to its card.
            if (handler == null || !body.Props.TryGetValue(PropID_SaveTo, out var saveTo) || saveTo != kEdsSaveTo_Host)
            {
                EdsRelease(item);
                return;
            }
            var context = body.ObjectContext;
            Task.Run(async () =>
            {
                await Task.Delay(60);
                // The handler runs on a thread-pool thread about 60 ms after the release, and its
                // return value is ignored.
                handler(ObjectEvent_DirItemRequestTransfer, item, context);
            });
        }

        // ── Live view ──

        public static uint EdsCreateMemoryStream(ulong inBufferSize, out IntPtr outStream)
        {
            // inBufferSize is ignored: no memory exists until EdsDownloadEvfImage allocates a
            // buffer sized to each frame, and EdsRelease frees it.
            outStream = Register(new MemoryStreamRef());
            return EDS_ERR_OK;
        }

        public static uint EdsCreateEvfImageRef(IntPtr inStreamRef, out IntPtr outEvfImageRef)
        {
            outEvfImageRef = IntPtr.Zero;
            var stream = Get<MemoryStreamRef>(inStreamRef);
            if (stream == null) return EDS_ERR_INVALID_HANDLE;
            outEvfImageRef = Register(new EvfImageRef { Stream = stream });
            return EDS_ERR_OK;
        }

        public static uint EdsDownloadEvfImage(IntPtr inCameraRef, IntPtr inEvfImageRef)
        {
            uint err = Camera(inCameraRef, out var body);
            if (err != EDS_ERR_OK) return err;
            var evf = Get<EvfImageRef>(inEvfImageRef);
            if (evf == null) return EDS_ERR_INVALID_HANDLE;
            body.Props.TryGetValue(PropID_Evf_OutputDevice, out var output);
            if ((output & EvfOutputDevice_PC) == 0) return EDS_ERR_OBJECT_NOTREADY;
            byte[] jpeg = body.Cam.RenderLiveViewFrame();
            if (evf.Stream.Data != IntPtr.Zero) Marshal.FreeHGlobal(evf.Stream.Data);
            evf.Stream.Data = Marshal.AllocHGlobal(jpeg.Length);
            Marshal.Copy(jpeg, 0, evf.Stream.Data, jpeg.Length);
            evf.Stream.Length = jpeg.Length;
            return EDS_ERR_OK;
        }

        public static uint EdsGetPointer(IntPtr inStreamRef, out IntPtr outPointer)
        {
            var stream = Get<MemoryStreamRef>(inStreamRef);
            outPointer = stream?.Data ?? IntPtr.Zero;
            return stream == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        public static uint EdsGetLength(IntPtr inStreamRef, out ulong outLength)
        {
            var stream = Get<MemoryStreamRef>(inStreamRef);
            outLength = (ulong)(stream?.Length ?? 0);
            return stream == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        // ── Downloading a capture ──

        public static uint EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out EdsDirectoryItemInfo outDirItemInfo)
        {
            var item = Get<DirItemRef>(inDirItemRef);
            outDirItemInfo = item == null ? default : new EdsDirectoryItemInfo { Size = (ulong)item.Data.Length, szFileName = item.Name };
            return item == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        public static uint EdsCreateFileStream(string inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outStream)
        {
            // Disposition and access are ignored, and no file is created or opened here; the path
            // is only stored until EdsDownload writes it, whereas the real SDK creates the file
            // when the stream is made.
            outStream = Register(new FileStreamRef { Path = inFileName });
            return EDS_ERR_OK;
        }

        public static uint EdsDownload(IntPtr inDirItemRef, ulong inReadSize, IntPtr outStream)
        {
            var item = Get<DirItemRef>(inDirItemRef);
            var file = Get<FileStreamRef>(outStream);
            if (item == null || file == null) return EDS_ERR_INVALID_HANDLE;
            // Each call rewrites the whole file from the item's first bytes, so downloading in
            // chunks does not append. For example, a 10,000-byte item read as two 5,000-byte calls
            // leaves only the first 5,000 bytes. The real SDK continues from where the previous
            // read stopped.
            File.WriteAllBytes(file.Path, item.Data.Take((int)Math.Min(inReadSize, (ulong)item.Data.Length)).ToArray());
            return EDS_ERR_OK;
        }

        /// <summary>
        /// Only checks the handle: nothing is signalled to the camera, and the item stays
        /// registered until EdsRelease.
        /// </summary>
        public static uint EdsDownloadComplete(IntPtr inDirItemRef) => Get<DirItemRef>(inDirItemRef) == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
    }
}
