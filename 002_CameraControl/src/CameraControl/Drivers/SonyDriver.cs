/*
 * Adapts a Sony camera to the ICameraDriver interface. It forwards connection state, live view,
 * property reads and writes, and focus calls to the wrapped SonyMtpCamera. For the handshake and
 * the shutter, it reaches the camera's still image device directly through a private field read by
 * reflection. A capture runs in two halves: CapturePhotoAsync stores a completion source and fires
 * the shutter, then OnSonyPhotoCaptured, raised by the camera, transfers the image to a temp file
 * and completes that source with the file's path. Live view, shutter, transfer, property and focus
 * calls run under _syncLock, while _captureLock guards only the pending completion source.
 */
using CameraControl.Core;
using CameraControl.Devices;
using CameraControl.Devices.Classes;
using CameraControl.Devices.Sony;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BaseCameraDeviceType = CameraControl.Devices.BaseCameraDevice;

namespace CameraControl.Drivers
{
    /// <summary>
    /// Adapter class that wraps a Sony mtp camera device with the ICameraDriver interface.
    /// </summary>
    public class SonyDriver : ICameraDriver, IDisposable
    {
        /// <summary>
        /// Operation codes sent through the still image device by the handshake and the shutter
        /// trigger.
        /// </summary>
        public const int PTP_OC_SONY_SDIO_Connect = 0x9201;
        public const int PTP_OC_SONY_SDIO_GetExtDeviceInfo = 0x9202;
        public const int PTP_OC_SONY_SDIO_SetExtDevicePropValue = 0x9205;
        public const int PTP_OC_SONY_SDIO_ControlDevice = 0x9207;

        /// <summary>
        /// Property codes passed as the parameter of SetExtDevicePropValue or ControlDevice writes,
        /// naming which camera setting or control the 16-bit value applies to.
        /// </summary>
        public const int PTP_DPC_SONY_AutoFocus = 0xD2C1;
        public const int PTP_DPC_SONY_Capture = 0xD2C2;
        public const ushort PTP_DPC_SONY_ObjectInMemory = 0xD215;
        public const int PTP_DPC_SONY_SaveDestinationPhotos = 0xD222;
        public const int PTP_DPC_SONY_PcSaveImageFormat = 0xD269;

        /// <summary>
        /// SonyPhotoVirtualRamHandle is the transfer handle OnSonyPhotoCaptured falls back to when
        /// the capture event carries no handle of its own.
        /// </summary>
        public const uint SonyPhotoVirtualRamHandle = 0xFFFFC001;
        public const uint SonyLiveViewVirtualRamHandle = 0xFFFFC002;

        /// <summary>
        /// Reads SonyMtpCamera's instance field _stillImageDevice, public or not. Callers cast its
        /// value with as, so a missing device or one of another type yields null and they take
        /// their fallback path.
        /// </summary>
        private static readonly FieldInfo StillImageDeviceField = typeof(SonyMtpCamera).GetField("_stillImageDevice", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// The wrapped camera; every member of this driver reads or commands it, and the
        /// constructor rejects null.
        /// </summary>
        private readonly SonyMtpCamera _sonyCamera;
        private readonly string _cameraId;
        /// <summary>
        /// Taken around device commands, transfers and property access so they do not interleave.
        /// No method holds it together with _captureLock, so the two locks cannot deadlock each
        /// other.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Guards only reads and writes of _captureTcs, shared between the capturing caller and the
        /// event handler thread.
        /// </summary>
        private readonly object _captureLock = new object();
        
        private bool _disposed;
        /// <summary>
        /// Set only after StartLiveView succeeds and cleared only after StopLiveView succeeds, so a
        /// failed stop leaves it true.
        /// </summary>
        private bool _isLiveViewRunning;
        /// <summary>
        /// The pending capture's completion source; null when no capture is waiting, in which case
        /// captured photos are not transferred.
        /// </summary>
        private TaskCompletionSource<string> _captureTcs;

        public string CameraId { get { return _cameraId; } }
        public string Manufacturer { get { return "Sony"; } }

        public string Model
        {
            get
            {
                // Falls back to a fixed label when the camera reports no device name.
                return _sonyCamera.DeviceName ?? "Sony Alpha Camera";
            }
        }

        public CameraControl.Devices.ICameraDevice Device { get { return _sonyCamera; } }

        public bool IsConnected
        {
            get
            {
                return _sonyCamera.IsConnected;
            }
        }

        public bool IsBusy
        {
            get
            {
                return _sonyCamera.IsBusy;
            }
        }

        public bool IsLiveViewRunning
        {
            get { return _isLiveViewRunning; }
        }

        /// <summary>
        /// The camera id is chosen in order: the given cameraId if it is not blank, else the
        /// camera's serial number if not blank, else "sony_0". Event handlers are attached before
        /// the constructor returns.
        /// </summary>
        public SonyDriver(SonyMtpCamera sonyCamera, string cameraId = null)
        {
            _sonyCamera = sonyCamera ?? throw new ArgumentNullException(nameof(sonyCamera));
            _cameraId = !string.IsNullOrWhiteSpace(cameraId) ? cameraId : (!string.IsNullOrWhiteSpace(_sonyCamera.SerialNumber) ? _sonyCamera.SerialNumber : "sony_0");
            InitializeDriver();
        }

        /// <summary>
        /// Subscribes to the camera's events; Dispose removes exactly these two handlers.
        /// </summary>
        private void InitializeDriver()
        {
            _sonyCamera.PhotoCaptured += OnSonyPhotoCaptured;
            _sonyCamera.CaptureCompleted += OnSonyCaptureCompleted;
        }

        /// <summary>
        /// Executes the Sony 3-phase SDIO handshake.
        /// </summary>
        public void ExecuteSdioHandshake()
        {
            // Holds the sync lock for the whole sequence so no other device command lands between
            // its steps.
            lock (_syncLock)
            {
                var stillImageDevice = StillImageDeviceField?.GetValue(_sonyCamera) as PortableDeviceLib.StillImageDevice;
                // Without a reachable still image device the handshake is skipped silently.
                if (stillImageDevice == null) return;

                try
                {
                    // Initial reset
                    stillImageDevice.ExecuteReadDataEx(0x1003, new List<uint>());
                    stillImageDevice.ExecuteReadDataEx(0x1002, new List<uint> { 1, 1 });

                    // Phase 1: Init
                    stillImageDevice.ExecuteReadDataEx(PTP_OC_SONY_SDIO_Connect, new List<uint> { 1, 0, 0 });

                    // Phase 2: Negotiation
                    stillImageDevice.ExecuteReadDataEx(PTP_OC_SONY_SDIO_Connect, new List<uint> { 2, 0, 0 });
                    // The GetExtDeviceInfo request is issued between the second and third connect
                    // phases; the order of the calls in this block is the order the device
                    // receives them.
                    stillImageDevice.ExecuteReadDataEx(PTP_OC_SONY_SDIO_GetExtDeviceInfo, new List<uint> { 300 });

                    // Phase 3
                    stillImageDevice.ExecuteReadDataEx(PTP_OC_SONY_SDIO_Connect, new List<uint> { 3, 0, 0 });
                    
                    // Configure save destination and PC save image format
                    stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_SetExtDevicePropValue, BitConverter.GetBytes((ushort)0x0011), PTP_DPC_SONY_SaveDestinationPhotos, -1);
                    // Each property value is sent as a 16-bit number serialized by BitConverter in
                    // the host's byte order, with the property code as the operation parameter.
                    stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_SetExtDevicePropValue, BitConverter.GetBytes((ushort)0x0002), PTP_DPC_SONY_PcSaveImageFormat, -1);

                    BaseCameraDeviceType.Log.Info("Sony 3-Phase SDIO Handshake executed successfully.");
                }
                catch (Exception ex)
                {
                    // Failures are only logged; the method returns normally either way, so callers
                    // cannot tell from the call whether the handshake succeeded.
                    BaseCameraDeviceType.Log.Error("Sony 3-Phase SDIO Handshake failed", ex);
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread the camera raises PhotoCaptured on. It takes a local copy of the
        /// pending completion source, so completing it later works even if CapturePhotoAsync has
        /// cleared the field meanwhile.
        /// </summary>
        private void OnSonyPhotoCaptured(object sender, CameraControl.Devices.Classes.PhotoCapturedEventArgs eventArgs)
        {
            TaskCompletionSource<string> tcs;
            lock (_captureLock)
            {
                tcs = _captureTcs;
                // No capture is waiting, so the photo is left on the camera and nothing is
                // transferred.
                if (tcs == null) return;
            }

            try
            {
                string tempPath = Path.GetTempPath();
                string talterenTempDir = Path.Combine(tempPath, "talteren_captures");
                // File names use UTC ticks, so two captures in the same tick would share a path
                // and the later transfer would target the same file.
                string localFilePath = Path.Combine(talterenTempDir, $"sony_{DateTime.UtcNow.Ticks}.jpg");
                
                string directory = Path.GetDirectoryName(localFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // When the event carries no handle, the fixed photo handle is used instead.
                object handle = eventArgs.Handle ?? SonyPhotoVirtualRamHandle;

                Exception transferException = null;
                // Two transfer attempts at most, with a 200 ms pause only after the first failure.
                // A success clears any earlier error; after two failures the last exception is
                // rethrown into the outer catch.
                for (int r = 0; r < 2; r++)
                {
                    try
                    {
                        lock (_syncLock)
                        {
                            // The transfer holds the sync lock so live view polling or property
                            // calls cannot interleave with it on the device.
                            _sonyCamera.TransferFile(handle, localFilePath);
                        }
                        transferException = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        transferException = ex;
                        if (r == 0) Thread.Sleep(200);
                    }
                }

                if (transferException != null) throw transferException;

                // The path returned here, not localFilePath, becomes the capture result; the
                // ".arw" argument is passed through to RawFileHandler unchanged.
                string finalPath = RawFileHandler.EnsureJpegForPhotobooth(localFilePath, ".arw");

                lock (_captureLock)
                {
                    // The capture call may have timed out and abandoned its completion source
                    // during the transfer. In that case the result is dropped.
                    tcs.TrySetResult(finalPath);
                }
            }
            catch (Exception ex)
            {
                BaseCameraDeviceType.Log.Error("Error transferring Sony captured photo", ex);
                lock (_captureLock)
                {
                    // A failed transfer faults the completion source, which CapturePhotoAsync
                    // turns into a failure result carrying the exception message.
                    tcs.TrySetException(ex);
                }
            }
        }

        private void OnSonyCaptureCompleted(object sender, EventArgs e)
        {
            BaseCameraDeviceType.Log.Debug("Sony capture completed.");
        }

        public CameraControl.Core.CameraInfo GetCameraInfo()
        {
            // Builds the info from the wrapped device and this driver's chosen camera id, without
            // taking the sync lock.
            return CameraControl.Core.CameraInfo.FromDevice(_sonyCamera, _cameraId);
        }

        /// <summary>
        /// Failures are logged and rethrown, and the running flag stays unchanged.
        /// </summary>
        public void StartLiveView()
        {
            lock (_syncLock)
            {
                try
                {
                    _sonyCamera.StartLiveView();
                    _isLiveViewRunning = true;
                }
                catch (Exception ex)
                {
                    BaseCameraDeviceType.Log.Error("Failed to start Sony LiveView", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike StartLiveView, failures are logged as warnings and swallowed, leaving the running
        /// flag set.
        /// </summary>
        public void StopLiveView()
        {
            lock (_syncLock)
            {
                try
                {
                    _sonyCamera.StopLiveView(false);
                    _isLiveViewRunning = false;
                }
                catch (Exception ex)
                {
                    BaseCameraDeviceType.Log.Warn("Failed to stop Sony LiveView cleanly", ex);
                }
            }
        }

        /// <summary>
        /// Returns a byte array of exactly the frame length. A non-pooled buffer that already has
        /// that length is returned as is; otherwise the first Length bytes are copied out, because
        /// the frame is released in the finally block before the caller sees the data.
        /// </summary>
        public byte[] GetLiveViewFrame()
        {
            CameraControl.Streaming.PooledFrame frame = GetLiveViewFramePooled();
            if (frame == null) return null;
            try
            {
                if (!frame.IsPooled && frame.Length == frame.Buffer.Length) return frame.Buffer;
                byte[] exact = new byte[frame.Length];
                Buffer.BlockCopy(frame.Buffer, 0, exact, 0, frame.Length);
                return exact;
            }
            finally
            {
                frame.Release();
            }
        }

        /// <summary>
        /// Locates the JPEG start inside the live view payload by trying, in order: an SOI marker
        /// at offset 0, the ImagePosition reported by the camera, a little-endian offset stored in
        /// the first four bytes, and a scan of the first 1024 bytes. Returns null for missing or
        /// short data and on any exception.
        /// </summary>
        public CameraControl.Streaming.PooledFrame GetLiveViewFramePooled()
        {
            lock (_syncLock)
            {
                try
                {
                    CameraControl.Devices.Classes.LiveViewData data = _sonyCamera.GetLiveViewImage(false);
                    byte[] imageData = data?.ImageData;
                    // Payloads of four bytes or fewer are rejected, which also keeps the index
                    // reads of bytes 0 to 3 below in range.
                    if (imageData == null || imageData.Length <= 4) return null;

                    int jpegStart = -1;
                    if (imageData[0] == 0xFF && imageData[1] == 0xD8)
                    {
                        jpegStart = 0;
                    }
                    else if (data.ImagePosition >= 0 && data.ImagePosition < imageData.Length - 2 && imageData[data.ImagePosition] == 0xFF && imageData[data.ImagePosition + 1] == 0xD8)
                    {
                        jpegStart = data.ImagePosition;
                    }
                    else
                    {
                        // Example: leading bytes 08 00 00 00 give offsetVal 8, accepted if bytes 8
                        // and 9 are FF D8. A value with the top bit set becomes negative and fails
                        // the range check.
                        int offsetVal = imageData[0] | (imageData[1] << 8) | (imageData[2] << 16) | (imageData[3] << 24);
                        if (offsetVal >= 0 && offsetVal < imageData.Length - 2 && imageData[offsetVal] == 0xFF && imageData[offsetVal + 1] == 0xD8)
                        {
                            jpegStart = offsetVal;
                        }
                        else
                        {
                            // The limit of Length - 3 keeps i + 2 inside the array; the scan
                            // requires three marker bytes, FF D8 FF, and stops at the first match.
                            for (int i = 0, searchLimit = Math.Min(imageData.Length - 3, 1024); i < searchLimit; i++)
                            {
                                if (imageData[i] == 0xFF && imageData[i + 1] == 0xD8 && imageData[i + 2] == 0xFF)
                                { jpegStart = i; break; }
                            }
                        }
                    }

                    // If nothing matched, fall back to skipping a four-byte header. The length
                    // check above guarantees at least one byte remains after it.
                    if (jpegStart < 0 || jpegStart >= imageData.Length) jpegStart = 4;

                    // A frame already starting at offset 0 is wrapped without copying or renting.
                    if (jpegStart == 0) return CameraControl.Streaming.PooledFrame.WrapNonPooled(imageData);

                    int length = imageData.Length - jpegStart;
                    if (length <= 0) return null;

                    // Example: a 5000-byte payload with the JPEG at offset 8 rents a frame and
                    // copies 4992 bytes into it.
                    CameraControl.Streaming.PooledFrame pooled = CameraControl.Streaming.PooledFrame.Rent(length);
                    Buffer.BlockCopy(imageData, jpegStart, pooled.Buffer, 0, length);
                    return pooled;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Stores a fresh completion source before firing the shutter, so the event handler can
        /// find it. Then it waits for that source or for timeoutMs, whichever comes first. The
        /// delay starts only after the trigger returns, so with timeoutMs 15000 and a 300 ms
        /// trigger the reported time can reach about 15300 ms.
        /// </summary>
        public async Task<CaptureResult> CapturePhotoAsync(string outputPath, bool noAf = true, int timeoutMs = 15000)
        {
            var sw = Stopwatch.StartNew();
            TaskCompletionSource<string> tcs;
            lock (_captureLock)
            {
                // RunContinuationsAsynchronously keeps this method's continuation from running
                // inline on the event handler thread while that thread holds _captureLock in
                // TrySetResult.
                _captureTcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                tcs = _captureTcs;
            }

            try
            {
                // The trigger runs on a thread-pool thread under the sync lock, because
                // TriggerShutterDirect sleeps between its writes.
                await Task.Run(() =>
                {
                    lock (_syncLock)
                    {
                        // noAf defaults to true, which fires the shutter without the autofocus
                        // writes.
                        if (noAf)
                            TriggerShutterDirect(focus: false);
                        else
                            TriggerShutterDirect(focus: true);
                    }
                });

                var delayTask = Task.Delay(timeoutMs);
                var completedTask = await Task.WhenAny(tcs.Task, delayTask);

                if (completedTask == delayTask)
                {
                    sw.Stop();
                    return CaptureResult.CreateFailure(_cameraId, $"Capture timed out after {timeoutMs}ms", sw.ElapsedMilliseconds);
                }

                // Awaiting the completed source rethrows a transfer exception, which the catch
                // below turns into a failure result.
                string capturedPath = await tcs.Task;
                sw.Stop();

                if (File.Exists(capturedPath))
                {
                    string outDir = Path.GetDirectoryName(outputPath);
                    if (!string.IsNullOrEmpty(outDir) && !Directory.Exists(outDir))
                    {
                        Directory.CreateDirectory(outDir);
                    }

                    // The comparison ignores case on full paths; when the capture already sits at
                    // outputPath, nothing is copied or deleted.
                    if (!string.Equals(Path.GetFullPath(capturedPath), Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(capturedPath, outputPath, overwrite: true);
                        // Only a .jpg temp file is deleted after copying; a result with any other
                        // extension is left where it was written, and a failed delete is ignored.
                        if (Path.GetExtension(capturedPath).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                        {
                            try { File.Delete(capturedPath); } catch { }
                        }
                    }

                    return CaptureResult.CreateSuccess(_cameraId, outputPath, sw.ElapsedMilliseconds);
                }

                return CaptureResult.CreateFailure(_cameraId, "Captured file was not found on host filesystem", sw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                sw.Stop();
                return CaptureResult.CreateFailure(_cameraId, "Sony capture error: " + ex.Message, sw.ElapsedMilliseconds);
            }
            finally
            {
                // Always clears the pending source, even after a timeout, so a later PhotoCaptured
                // event with no capture waiting skips the transfer.
                lock (_captureLock)
                {
                    _captureTcs = null;
                }
            }
        }

        /// <summary>
        /// Must be called with _syncLock held. With direct device access it writes value 2 and then
        /// value 1 to the Capture control, 200 ms apart. When focus is requested, these writes are
        /// wrapped in writes of 2 and 1 to the AutoFocus control, plus a 250 ms wait before the
        /// shutter. Without device access it uses the camera's own capture methods.
        /// </summary>
        private void TriggerShutterDirect(bool focus)
        {
            var stillImageDevice = StillImageDeviceField?.GetValue(_sonyCamera) as PortableDeviceLib.StillImageDevice;
            if (stillImageDevice != null)
            {
                if (focus)
                {
                    stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_ControlDevice, BitConverter.GetBytes((ushort)0x0002), PTP_DPC_SONY_AutoFocus, -1);
                    Thread.Sleep(250);
                }

                stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_ControlDevice, BitConverter.GetBytes((ushort)0x0002), PTP_DPC_SONY_Capture, -1);
                Thread.Sleep(200);
                stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_ControlDevice, BitConverter.GetBytes((ushort)0x0001), PTP_DPC_SONY_Capture, -1);

                if (focus)
                {
                    stillImageDevice.ExecuteWriteData(PTP_OC_SONY_SDIO_ControlDevice, BitConverter.GetBytes((ushort)0x0001), PTP_DPC_SONY_AutoFocus, -1);
                }
            }
            else
            {
                if (focus)
                    _sonyCamera.CapturePhoto();
                else
                    _sonyCamera.CapturePhotoNoAf();
            }
        }

        /// <summary>
        /// Normalizes the name by trimming, lowercasing and stripping a leading "set_", so "
        /// Set_ISO" becomes "iso". Blank names or values, unknown names, absent properties and
        /// exceptions all return false.
        /// </summary>
        public bool SetProperty(string propertyName, string value)
        {
            if (string.IsNullOrWhiteSpace(propertyName) || string.IsNullOrWhiteSpace(value)) return false;

            string normalized = propertyName.Trim().ToLowerInvariant();
            if (normalized.StartsWith("set_")) normalized = normalized.Substring(4);

            try
            {
                string currentValue = GetProperty(normalized);
                // A value equal to the current one, ignoring case, returns true without writing.
                // So SetProperty("temp_status", "normal") returns true even though the switch
                // below has no temp_status case.
                if (currentValue != null && string.Equals(currentValue, value, StringComparison.OrdinalIgnoreCase)) return true;

                lock (_syncLock)
                {
                    switch (normalized)
                    {
                        case "iso":
                            if (_sonyCamera.IsoNumber != null) { _sonyCamera.IsoNumber.SetValue(value); return true; }
                            break;
                        case "aperture":
                        case "f-number":
                            if (_sonyCamera.FNumber != null) { _sonyCamera.FNumber.SetValue(value); return true; }
                            break;
                        case "shutter":
                        case "shutterspeed":
                        case "shutter_speed":
                            if (_sonyCamera.ShutterSpeed != null) { _sonyCamera.ShutterSpeed.SetValue(value); return true; }
                            break;
                        case "whitebalance":
                        case "wb":
                            if (_sonyCamera.WhiteBalance != null) { _sonyCamera.WhiteBalance.SetValue(value); return true; }
                            break;
                        case "ae_mode":
                        case "mode":
                            if (_sonyCamera.Mode != null) { _sonyCamera.Mode.SetValue(value); return true; }
                            break;
                        case "metering_mode":
                            if (_sonyCamera.ExposureMeteringMode != null) { _sonyCamera.ExposureMeteringMode.SetValue(value); return true; }
                            break;
                        case "exposure_comp":
                            if (_sonyCamera.ExposureCompensation != null) { _sonyCamera.ExposureCompensation.SetValue(value); return true; }
                            break;
                        case "image_quality":
                            if (_sonyCamera.CompressionSetting != null) { _sonyCamera.CompressionSetting.SetValue(value); return true; }
                            break;
                        case "af_mode":
                            if (_sonyCamera.FocusMode != null) { _sonyCamera.FocusMode.SetValue(value); return true; }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                BaseCameraDeviceType.Log.Warn($"Sony SetProperty for {normalized} failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns null for blank or unknown names and for properties the camera does not expose.
        /// battery_level and temp_status are readable here but have no setter in SetProperty.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName)) return null;
            string normalized = propertyName.Trim().ToLowerInvariant();
            if (normalized.StartsWith("set_")) normalized = normalized.Substring(4);

            lock (_syncLock)
            {
                switch (normalized)
                {
                    case "iso": return _sonyCamera.IsoNumber?.Value;
                    case "aperture":
                    case "f-number": return _sonyCamera.FNumber?.Value;
                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed": return _sonyCamera.ShutterSpeed?.Value;
                    case "whitebalance":
                    case "wb": return _sonyCamera.WhiteBalance?.Value;
                    case "ae_mode":
                    case "mode": return _sonyCamera.Mode?.Value;
                    case "metering_mode": return _sonyCamera.ExposureMeteringMode?.Value;
                    case "exposure_comp": return _sonyCamera.ExposureCompensation?.Value;
                    case "image_quality": return _sonyCamera.CompressionSetting?.Value;
                    case "af_mode": return _sonyCamera.FocusMode?.Value;
                    case "battery_level":
                        int batt = _sonyCamera.Battery;
                        // A battery reading of 0 or below reports "100%"; a reading of 57 reports
                        // "57%".
                        return $"{(batt > 0 ? batt : 100)}%";
                    case "temp_status":
                        return "Normal";
                }
                return null;
            }
        }

        /// <summary>
        /// Never returns null: a null name becomes an empty string, and unknown names or absent
        /// value lists give an empty list. Entries that are not strings are dropped by OfType.
        /// </summary>
        public IReadOnlyList<string> GetPropertyChoices(string propertyName)
        {
            string normalized = (propertyName ?? "").Trim().ToLowerInvariant();
            if (normalized.StartsWith("set_")) normalized = normalized.Substring(4);

            lock (_syncLock)
            {
                var list = new List<string>();
                switch (normalized)
                {
                    case "iso": if (_sonyCamera.IsoNumber?.Values != null) list.AddRange(_sonyCamera.IsoNumber.Values.OfType<string>()); break;
                    case "aperture":
                    case "f-number": if (_sonyCamera.FNumber?.Values != null) list.AddRange(_sonyCamera.FNumber.Values.OfType<string>()); break;
                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed": if (_sonyCamera.ShutterSpeed?.Values != null) list.AddRange(_sonyCamera.ShutterSpeed.Values.OfType<string>()); break;
                    case "whitebalance":
                    case "wb": if (_sonyCamera.WhiteBalance?.Values != null) list.AddRange(_sonyCamera.WhiteBalance.Values.OfType<string>()); break;
                    case "ae_mode":
                    case "mode": if (_sonyCamera.Mode?.Values != null) list.AddRange(_sonyCamera.Mode.Values.OfType<string>()); break;
                    case "metering_mode": if (_sonyCamera.ExposureMeteringMode?.Values != null) list.AddRange(_sonyCamera.ExposureMeteringMode.Values.OfType<string>()); break;
                    case "exposure_comp": if (_sonyCamera.ExposureCompensation?.Values != null) list.AddRange(_sonyCamera.ExposureCompensation.Values.OfType<string>()); break;
                    case "image_quality": if (_sonyCamera.CompressionSetting?.Values != null) list.AddRange(_sonyCamera.CompressionSetting.Values.OfType<string>()); break;
                    case "af_mode": if (_sonyCamera.FocusMode?.Values != null) list.AddRange(_sonyCamera.FocusMode.Values.OfType<string>()); break;
                }
                return list;
            }
        }

        /// <summary>
        /// The step count is clamped to at least 1 and negated, so level 3 calls Focus(-3) and
        /// level 0 or below calls Focus(-1). Any exception yields false.
        /// </summary>
        public bool FocusNear(int level = 1)
        {
            lock (_syncLock)
            {
                try { _sonyCamera.Focus(-1 * Math.Max(1, level)); return true; } catch { return false; }
            }
        }

        /// <summary>
        /// Same clamping as FocusNear without negation: level 0 calls Focus(1).
        /// </summary>
        public bool FocusFar(int level = 1)
        {
            lock (_syncLock)
            {
                try { _sonyCamera.Focus(Math.Max(1, level)); return true; } catch { return false; }
            }
        }

        public bool AutoFocus()
        {
            lock (_syncLock)
            {
                try { _sonyCamera.AutoFocus(); return true; } catch { return false; }
            }
        }

        /// <summary>
        /// Only reports the connection state read under the sync lock; this method itself sends no
        /// command.
        /// </summary>
        public bool KeepAlive()
        {
            lock (_syncLock)
            {
                return IsConnected;
            }
        }

        public Dictionary<string, object> GetCapabilities()
        {
            lock (_syncLock)
            {
                // A disconnected camera yields just the connected flag, with no property or
                // battery entries.
                if (!IsConnected) return new Dictionary<string, object> { { "connected", false } };

                var props = new Dictionary<string, object>
                {
                    {"iso", ExtractPropertyData(_sonyCamera.IsoNumber)},
                    {"shutterspeed", ExtractPropertyData(_sonyCamera.ShutterSpeed)},
                    {"aperture", ExtractPropertyData(_sonyCamera.FNumber)},
                    {"whitebalance", ExtractPropertyData(_sonyCamera.WhiteBalance)},
                    {"ae_mode", ExtractPropertyData(_sonyCamera.Mode)}
                };
                
                // Battery uses the same rule as GetProperty, reporting 100% for readings of 0 or
                // below. A missing mode becomes an empty string.
                return new Dictionary<string, object>
                {
                    {"connected", true}, { "manufacturer", Manufacturer }, { "model", Model }, { "liveview_supported", true }, {"non_af_capture", true},
                    {"battery_level", $"{(_sonyCamera.Battery > 0 ? _sonyCamera.Battery : 100)}%"}, {"temp_status", "Normal"},
                    {"ae_mode", _sonyCamera.Mode?.Value ?? ""}, {"properties", props}
                };
            }
        }

        /// <summary>
        /// A property counts as supported when it exists and lists at least one value, and as
        /// writable when it is also enabled. Example: an existing disabled property with 12 values
        /// gives supported true, writable false, choices 12; a null property gives false, false, 0.
        /// </summary>
        internal static Dictionary<string, object> ExtractPropertyData<T>(PropertyValue<T> prop)
        {
            int capCount = prop?.Values?.Count ?? 0;
            bool isSupported = prop != null && capCount > 0;
            bool isWritable = prop != null && prop.IsEnabled && capCount > 0;
            return new Dictionary<string, object> { { "supported", isSupported }, { "writable", isWritable }, { "choices", capCount } };
        }

        /// <summary>
        /// The flag is set before the lock, so a second call returns at once. Detaching handlers
        /// and stopping live view share one try block, so if detaching throws, live view is not
        /// stopped. The wrapped camera itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            lock (_syncLock)
            {
                try
                {
                    _sonyCamera.PhotoCaptured -= OnSonyPhotoCaptured;
                    _sonyCamera.CaptureCompleted -= OnSonyCaptureCompleted;
                    if (_isLiveViewRunning) _sonyCamera.StopLiveView(false);
                }
                catch { }
            }
        }
    }
}
