/*
 * Wraps an existing Nikon device object behind a camera-driver interface, adding live-view frame
 * extraction, property get/set by text key, focus control and photo capture, optionally without
 * autofocus. A capture creates a pending completion source, triggers the shutter, and the device's
 * photo-captured event downloads the image to a temporary file and completes that source with the
 * file's path. The capture method then waits for that path or a timeout and copies the file to the
 * requested output. All calls into the device are serialized through one lock, while a second lock
 * guards only the pending capture state. When live view was running, a capture ends by restarting
 * it after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CameraControl.Core;
using CameraControl.Devices.Classes;

namespace CameraControl.Drivers
{
    /// <summary>
    /// Nikon wrapper around the existing CameraControl.Devices.Nikon.NikonBase driver,
    /// with live view header handling and capture without autofocus.
    /// </summary>
    public class NikonDriver : ICameraDriver, IDisposable
    {
        /// <summary>
        /// Fallback offset of the JPEG data inside a live-view buffer, used when the reported image
        /// position does not point at a JPEG start marker.
        /// </summary>
        private const int ProprietaryLiveViewHeaderSize = 384;
        /// <summary>
        /// Command sent directly by ExecuteNonAfCapture to trigger a capture into camera memory.
        /// </summary>
        private const long CONST_CMD_InitiateCaptureRecInSdram = 0x90C0;
        private const long CONST_CMD_GetObject = 0x1009;
        /// <summary>
        /// Property code read before a non-AF capture and written to switch autofocus off, then
        /// restored afterwards.
        /// </summary>
        private const int CONST_PROP_AFModeSelect = 0xD161;

        private readonly CameraControl.Devices.Nikon.NikonBase _nikonBase;
        private readonly string _cameraId;
        /// <summary>
        /// Serializes every call into _nikonBase, so live view, property access, focus and capture
        /// never overlap on the device.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Guards only _captureTcs and is held briefly; no method acquires _syncLock while holding
        /// it.
        /// </summary>
        private readonly object _captureLock = new object();
        private bool _disposed;
        private bool _isLiveViewRunning;
        /// <summary>
        /// Pending capture for the current CapturePhotoAsync call, or null between captures, so
        /// photo events that arrive outside a capture are ignored.
        /// </summary>
        private TaskCompletionSource<string> _captureTcs;

        /// <summary>
        /// Found by reflection once per type; it is null if no such field exists, and
        /// ExecuteNonAfCapture then uses the device's own non-AF capture instead.
        /// </summary>
        private static readonly FieldInfo StillImageDeviceField = typeof(CameraControl.Devices.Nikon.NikonBase)
            .GetField("_stillImageDevice", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        public string CameraId => _cameraId;
        public string Manufacturer => "Nikon";
        public string Model => _nikonBase.DeviceName ?? "Nikon Camera";
        public CameraControl.Devices.ICameraDevice Device => _nikonBase;
        public bool IsConnected => _nikonBase.IsConnected;
        public bool IsBusy => _nikonBase.IsBusy;
        /// <summary>
        /// Reflects the last successful StartLiveView or StopLiveView call, not a state read back
        /// from the camera.
        /// </summary>
        public bool IsLiveViewRunning => _isLiveViewRunning;

        public NikonDriver(CameraControl.Devices.Nikon.NikonBase nikonBase, string cameraId = null)
        {
            _nikonBase = nikonBase ?? throw new ArgumentNullException(nameof(nikonBase));
            // Id precedence is the explicit argument, then the device serial number, then the
            // fixed "nikon_0"; blank or whitespace values count as missing.
            _cameraId = !string.IsNullOrWhiteSpace(cameraId) ? cameraId :
                        !string.IsNullOrWhiteSpace(_nikonBase.SerialNumber) ? _nikonBase.SerialNumber : "nikon_0";

            // Subscribes to device events, so a driver must be disposed to unsubscribe them.
            InitializeDriver();
        }

        private void InitializeDriver()
        {
            // Capture into the camera's SDRAM
            _nikonBase.CaptureInSdRam = true;

            // Register event handlers
            _nikonBase.PhotoCaptured += OnNikonPhotoCaptured;
            // Fires after each capture sequence but only writes a debug log line; results come
            // through PhotoCaptured.
            _nikonBase.CaptureCompleted += OnNikonCaptureCompleted;
        }

        /// <summary>
        /// Runs on the device's event thread: it downloads the photo into a temporary folder and
        /// completes the pending capture with the final path, or with the exception on failure.
        /// </summary>
        private void OnNikonPhotoCaptured(object sender, PhotoCapturedEventArgs eventArgs)
        {
            TaskCompletionSource<string> tcs;
            lock (_captureLock)
            {
                // The pending source is copied under the lock so that CapturePhotoAsync clearing
                // the field mid-transfer does not affect this handler.
                tcs = _captureTcs;
                if (tcs == null) return;
            }

            try
            {
                // Download captured file from camera memory to local temporary path
                var tempPath = System.IO.Path.GetTempPath();
                var captureDir = System.IO.Path.Combine(tempPath, "talteren_captures");
                // Tick-based names keep successive captures from overwriting each other in the
                // shared temp folder.
                var tempFile = System.IO.Path.Combine(captureDir, $"nikon_{DateTime.UtcNow.Ticks}.jpg");

                var dir = System.IO.Path.GetDirectoryName(tempFile);
                if (!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir))
                {
                    System.IO.Directory.CreateDirectory(dir);
                }

                // A device handle means the image is still on the camera and must be transferred;
                // otherwise an already saved local file is copied.
                if (eventArgs.Handle != null)
                {
                    Exception transferEx = null;
                    // Two transfer attempts at most, with a 200 ms pause after the first failure
                    // only; the second failure is rethrown below.
                    for (int i = 0; i < 2; i++)
                    {
                        try
                        {
                            lock (_syncLock)
                            {
                                _nikonBase.TransferFile(eventArgs.Handle, tempFile);
                            }
                            // Cleared so that a success on the second attempt does not rethrow the
                            // first attempt's error.
                            transferEx = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            transferEx = ex;
                            if (i == 0)
                            {
                                Thread.Sleep(200);
                            }
                        }
                    }

                    if (transferEx != null)
                    {
                        throw transferEx;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(eventArgs.FileName) && System.IO.File.Exists(eventArgs.FileName))
                {
                    // Fallback: copy the file already saved locally
                    System.IO.File.Copy(eventArgs.FileName, tempFile, true);
                }

                // The path returned here, not tempFile, is the one handed to the waiting capture.
                var finalFile = RawFileHandler.EnsureJpegForPhotobooth(tempFile, ".nef");
                lock (_captureLock)
                {
                    // TrySet rather than Set, because the source may already be completed or
                    // abandoned after a timeout.
                    tcs.TrySetResult(finalFile);
                }
            }
            catch (Exception ex)
            {
                // The exception reaches the awaiting CapturePhotoAsync, whose catch turns it into
                // a failure result.
                CameraControl.Devices.BaseCameraDevice.Log.Error("Error transferring Nikon captured photo", ex);
                lock (_captureLock)
                {
                    tcs.TrySetException(ex);
                }
            }
        }

        private void OnNikonCaptureCompleted(object sender, EventArgs e)
        {
            CameraControl.Devices.BaseCameraDevice.Log.Debug("Nikon capture sequence completed.");
        }

        public CameraInfo GetCameraInfo()
        {
            return CameraInfo.FromDevice(_nikonBase, _cameraId);
        }

        /// <summary>
        /// The running flag is set only after the device call succeeds; failures are logged and
        /// rethrown.
        /// </summary>
        public void StartLiveView()
        {
            lock (_syncLock)
            {
                try
                {
                    _nikonBase.StartLiveView();
                    _isLiveViewRunning = true;
                }
                catch (Exception ex)
                {
                    CameraControl.Devices.BaseCameraDevice.Log.Error("Failed to start Nikon LiveView", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, and the running flag then stays true.
        /// </summary>
        public void StopLiveView()
        {
            lock (_syncLock)
            {
                try
                {
                    _nikonBase.StopLiveView(false);
                    _isLiveViewRunning = false;
                }
                catch (Exception ex)
                {
                    CameraControl.Devices.BaseCameraDevice.Log.Warn("Failed to stop Nikon LiveView cleanly", ex);
                }
            }
        }

        /// <summary>
        /// Returns a standalone array because the frame is released in every case; the pooled
        /// buffer is copied unless it is a non-pooled array of exactly the frame length.
        /// </summary>
        public byte[] GetLiveViewFrame()
        {
            CameraControl.Streaming.PooledFrame frame = GetLiveViewFramePooled();
            if (frame == null) return null;
            try
            {
                if (!frame.IsPooled && frame.Length == frame.Buffer.Length)
                    return frame.Buffer;
                var copy = new byte[frame.Length];
                Buffer.BlockCopy(frame.Buffer, 0, copy, 0, frame.Length);
                return copy;
            }
            finally
            {
                frame.Release();
            }
        }

        /// <summary>
        /// Returns the JPEG part of the current live-view buffer, or null when no usable frame is
        /// available. A rented frame must be released by the caller.
        /// </summary>
        public CameraControl.Streaming.PooledFrame GetLiveViewFramePooled()
        {
            lock (_syncLock)
            {
                try
                {
                    // Retrieve the LiveView frame and locate the JPEG start
                    LiveViewData liveViewData = _nikonBase.GetLiveViewImage(false);

                    byte[] data = liveViewData?.ImageData;
                    // Buffers of 64 bytes or fewer are treated as no frame.
                    if (data == null || data.Length <= 64) return null;

                    int jpegStart = -1;
                    // First choice is the reported image position, if it lies inside the buffer
                    // and points at the FF D8 JPEG start marker; the Length - 2 bound keeps the
                    // second-byte read in range.
                    if (liveViewData.ImagePosition >= 0 && liveViewData.ImagePosition < data.Length - 2 &&
                        data[liveViewData.ImagePosition] == 0xFF && data[liveViewData.ImagePosition + 1] == 0xD8)
                    {
                        jpegStart = liveViewData.ImagePosition;
                    }
                    else if (data.Length > ProprietaryLiveViewHeaderSize + 2 &&
                             data[ProprietaryLiveViewHeaderSize] == 0xFF && data[ProprietaryLiveViewHeaderSize + 1] == 0xD8)
                    {
                        // Second choice is the fixed header size, checked for the same marker.
                        jpegStart = ProprietaryLiveViewHeaderSize;
                    }
                    else
                    {
                        // Fallback scan for FF D8 sequence inside first 1KB
                        for (int i = 0; i < Math.Min(data.Length - 3, 1024); i++)
                        {
                            // The scan requires FF D8 FF and stops at 1024 bytes or three bytes
                            // before the end, whichever comes first.
                            if (data[i] == 0xFF && data[i + 1] == 0xD8 && data[i + 2] == 0xFF)
                            {
                                jpegStart = i;
                                break;
                            }
                        }
                    }

                    // With no marker found, the offset falls back to the header size for buffers
                    // longer than it, else to 0; for example a 5000-byte buffer is cut at 384 and
                    // yields 4616 bytes.
                    if (jpegStart < 0)
                        jpegStart = data.Length > ProprietaryLiveViewHeaderSize ? ProprietaryLiveViewHeaderSize : 0;

                    int jpegLen = data.Length - jpegStart;
                    if (jpegLen <= 0) return null;

                    // A frame starting at offset 0 wraps the device array without copying.
                    if (jpegStart == 0)
                        return CameraControl.Streaming.PooledFrame.WrapNonPooled(data);

                    // Rented buffers may be larger than jpegLen, which is why GetLiveViewFrame
                    // checks Length against Buffer.Length.
                    var frame = CameraControl.Streaming.PooledFrame.Rent(jpegLen);
                    Buffer.BlockCopy(data, jpegStart, frame.Buffer, 0, jpegLen);
                    return frame;
                }
                catch
                {
                    // Any failure reading the frame is reported the same way as a missing frame.
                    return null;
                }
            }
        }

        /// <summary>
        /// Triggers a capture and waits for the photo-captured event to deliver a file path, then
        /// copies it to outputPath. Errors and timeouts are returned as failure results rather than
        /// thrown.
        /// </summary>
        public async Task<CaptureResult> CapturePhotoAsync(string outputPath, bool noAf = true, int timeoutMs = 15000)
        {
            var sw = Stopwatch.StartNew();
            TaskCompletionSource<string> tcs;

            lock (_captureLock)
            {
                // Continuations run asynchronously because the handler completes this source while
                // holding _captureLock; an inline continuation would otherwise run under that
                // lock.
                _captureTcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                tcs = _captureTcs;
            }

            try
            {
                // The shutter is triggered on a worker thread under the device lock, so it waits
                // for any live-view or property call in progress.
                await Task.Run(() =>
                {
                    lock (_syncLock)
                    {
                        if (noAf)
                        {
                            ExecuteNonAfCapture();
                        }
                        else
                        {
                            _nikonBase.CapturePhoto();
                        }
                    }
                });

                // The timeout starts only after the trigger returns; with the default 15000 ms, a
                // photo arriving 16 s after triggering is reported as a timeout.
                var timeoutTask = Task.Delay(timeoutMs);
                var completed = await Task.WhenAny(tcs.Task, timeoutTask);

                if (completed == timeoutTask)
                {
                    sw.Stop();
                    return CaptureResult.CreateFailure(_cameraId, $"Capture timed out after {timeoutMs}ms", sw.ElapsedMilliseconds);
                }

                // Awaiting the completed task rethrows a download error from the handler into the
                // catch below.
                var srcPath = await tcs.Task;

                sw.Stop();
                if (File.Exists(srcPath))
                {
                    var dir = Path.GetDirectoryName(outputPath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // Full paths are compared ignoring case; when source and output are the same
                    // file, nothing is copied or deleted.
                    if (!string.Equals(Path.GetFullPath(srcPath), Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(srcPath, outputPath, true);
                        // Remove the temporary JPEG copy
                        if (Path.GetExtension(srcPath).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only a .jpg source is removed after copying; a delete failure is
                            // ignored.
                            try { File.Delete(srcPath); } catch { }
                        }
                    }
                    return CaptureResult.CreateSuccess(_cameraId, outputPath, sw.ElapsedMilliseconds);
                }
                else
                {
                    return CaptureResult.CreateFailure(_cameraId, "Captured file was not found on host filesystem", sw.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                return CaptureResult.CreateFailure(_cameraId, $"Nikon capture error: {ex.Message}", sw.ElapsedMilliseconds);
            }
            finally
            {
                lock (_captureLock)
                {
                    // Cleared in every outcome so a photo event arriving after a timeout finds no
                    // pending capture.
                    _captureTcs = null;
                }

                // Live view is restarted 120 ms later on a background task; the conditions are
                // checked again after the delay, so a dispose or disconnect in between cancels the
                // restart.
                if (_isLiveViewRunning && IsConnected && !_disposed)
                {
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(120);
                        if (_isLiveViewRunning && IsConnected && !_disposed)
                        {
                            try
                            {
                                StartLiveView();
                            }
                            catch { }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Triggers a capture with autofocus switched off by writing the AF-mode property directly,
        /// then restores the earlier value. Without direct device access, or on any failure, it
        /// uses the device's own non-AF capture.
        /// </summary>
        private void ExecuteNonAfCapture()
        {
            // The cast yields null both when the field is missing and when it holds another type,
            // and both cases take the fallback.
            var stillImageDevice = StillImageDeviceField?.GetValue(_nikonBase) as PortableDeviceLib.StillImageDevice;

            if (stillImageDevice is null)
            {
                _nikonBase.CapturePhotoNoAf();
                return;
            }

            byte[] previousAfMode = null;
            // Value written to the AF-mode property for the capture; its meaning comes from the
            // device.
            byte noAfMode = 4;

            try
            {
                // Marks the device busy for the whole sequence; the finally block clears it again
                // on every path.
                _nikonBase.IsBusy = true;

                previousAfMode = stillImageDevice.ExecuteReadData(0x1015, CONST_PROP_AFModeSelect);
                // The property is changed only when a current value was read back, so the finally
                // block restores only what was actually read.
                if (previousAfMode != null && previousAfMode.Length != 0)
                {
                    stillImageDevice.ExecuteWriteData(0x1016, new byte[] { noAfMode }, CONST_PROP_AFModeSelect);
                }

                stillImageDevice.ExecuteWithNoData(CONST_CMD_InitiateCaptureRecInSdram, 0xFFFFFFFF);
            }
            catch (Exception ex)
            {
                CameraControl.Devices.BaseCameraDevice.Log.Warn("Direct non-AF opcode execution failed, falling back to CapturePhotoNoAf()", ex);
                // The fallback also runs when the failure happened after the AF mode was changed;
                // the restore below still runs afterwards.
                _nikonBase.CapturePhotoNoAf();
            }
            finally
            {
                if (previousAfMode != null && previousAfMode.Length != 0)
                {
                    try
                    {
                        // Only the first byte of the value read earlier is written back.
                        stillImageDevice.ExecuteWriteData(0x1016, new byte[] { previousAfMode[0] }, CONST_PROP_AFModeSelect);
                    }
                    catch (Exception restoreEx)
                    {
                        CameraControl.Devices.BaseCameraDevice.Log.Warn("Failed to restore original AFModeSelect property", restoreEx);
                    }
                }

                _nikonBase.IsBusy = false;
            }
        }

        /// <summary>
        /// Sets a camera property by text key and returns true only when the value was applied or
        /// already matched. Unknown keys, blank input and properties the device does not expose
        /// return false.
        /// </summary>
        public bool SetProperty(string propertyName, string value)
        {
            if (string.IsNullOrWhiteSpace(propertyName) || string.IsNullOrWhiteSpace(value)) return false;

            // Keys are trimmed, lower-cased and stripped of a "set_" prefix, so " SET_ISO "
            // becomes "iso".
            string lowerKey = propertyName.Trim().ToLowerInvariant();
            if (lowerKey.StartsWith("set_")) lowerKey = lowerKey.Substring(4);

            try
            {
                // A value equal to the current one, ignoring case, counts as success without
                // touching the device.
                var current = GetProperty(lowerKey);
                if (current != null && string.Equals(current, value, StringComparison.OrdinalIgnoreCase)) return true;

                lock (_syncLock)
                {
                    // Each key is mapped to one device property; a missing property object breaks
                    // out and returns false.
                    switch (lowerKey)
                    {
                        case "iso":
                            if (_nikonBase.IsoNumber != null) { _nikonBase.IsoNumber.SetValue(value); return true; }
                            break;
                        case "aperture":
                        case "f-number":
                            if (_nikonBase.FNumber != null) { _nikonBase.FNumber.SetValue(value); return true; }
                            break;
                        case "shutter":
                        case "shutterspeed":
                        case "shutter_speed":
                            if (_nikonBase.ShutterSpeed != null) { _nikonBase.ShutterSpeed.SetValue(value); return true; }
                            break;
                        case "whitebalance":
                        case "wb":
                            if (_nikonBase.WhiteBalance != null) { _nikonBase.WhiteBalance.SetValue(value); return true; }
                            break;
                        case "ae_mode":
                        case "mode":
                            if (_nikonBase.Mode != null) { _nikonBase.Mode.SetValue(value); return true; }
                            break;
                        case "metering_mode":
                            if (_nikonBase.ExposureMeteringMode != null) { _nikonBase.ExposureMeteringMode.SetValue(value); return true; }
                            break;
                        case "exposure_comp":
                            if (_nikonBase.ExposureCompensation != null) { _nikonBase.ExposureCompensation.SetValue(value); return true; }
                            break;
                        case "image_quality":
                            if (_nikonBase.CompressionSetting != null) { _nikonBase.CompressionSetting.SetValue(value); return true; }
                            break;
                        case "af_mode":
                            if (_nikonBase.FocusMode != null) { _nikonBase.FocusMode.SetValue(value); return true; }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Device errors from SetValue or the read above are logged and reported as false.
                CameraControl.Devices.BaseCameraDevice.Log.Warn($"Nikon SetProperty for {lowerKey} failed: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Reads the current value for the same keys SetProperty accepts, plus read-only battery
        /// and temperature keys; unknown keys give null.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName)) return null;

            string lowerKey = propertyName.Trim().ToLowerInvariant();
            if (lowerKey.StartsWith("set_")) lowerKey = lowerKey.Substring(4);

            lock (_syncLock)
            {
                switch (lowerKey)
                {
                    case "iso":
                        return _nikonBase.IsoNumber?.Value;
                    case "aperture":
                    case "f-number":
                        return _nikonBase.FNumber?.Value;
                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed":
                        return _nikonBase.ShutterSpeed?.Value;
                    case "whitebalance":
                    case "wb":
                        return _nikonBase.WhiteBalance?.Value;
                    case "ae_mode":
                    case "mode":
                        return _nikonBase.Mode?.Value;
                    case "metering_mode":
                        return _nikonBase.ExposureMeteringMode?.Value;
                    case "exposure_comp":
                        return _nikonBase.ExposureCompensation?.Value;
                    case "image_quality":
                        return _nikonBase.CompressionSetting?.Value;
                    case "af_mode":
                        return _nikonBase.FocusMode?.Value;
                    case "battery_level":
                        // A battery reading of 0 or below is shown as 100%, so 0 gives "100%" and
                        // 57 gives "57%".
                        int batt = _nikonBase.Battery;
                        return (batt > 0 ? batt : 100) + "%";
                    case "temp_status":
                        // Always the fixed text; no temperature is read from the device.
                        return "Normal";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Lists allowed values for a key, using the same key normalization; a null name is treated
        /// as empty.
        /// </summary>
        public IReadOnlyList<string> GetPropertyChoices(string propertyName)
        {
            var key = (propertyName ?? "").Trim().ToLowerInvariant();
            if (key.StartsWith("set_")) key = key.Substring(4);

            lock (_syncLock)
            {
                var choices = new List<string>();

                switch (key)
                {
                    case "iso":
                        // OfType keeps only string entries from the device's value list.
                        if (_nikonBase.IsoNumber?.Values != null) choices.AddRange(_nikonBase.IsoNumber.Values.OfType<string>());
                        break;
                    case "aperture":
                    case "f-number":
                        if (_nikonBase.FNumber?.Values != null) choices.AddRange(_nikonBase.FNumber.Values.OfType<string>());
                        break;
                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed":
                        if (_nikonBase.ShutterSpeed?.Values != null) choices.AddRange(_nikonBase.ShutterSpeed.Values.OfType<string>());
                        break;
                    case "whitebalance":
                    case "wb":
                        if (_nikonBase.WhiteBalance?.Values != null) choices.AddRange(_nikonBase.WhiteBalance.Values.OfType<string>());
                        break;
                    case "ae_mode":
                    case "mode":
                        if (_nikonBase.Mode?.Values != null) choices.AddRange(_nikonBase.Mode.Values.OfType<string>());
                        break;
                    case "metering_mode":
                        if (_nikonBase.ExposureMeteringMode?.Values != null) choices.AddRange(_nikonBase.ExposureMeteringMode.Values.OfType<string>());
                        break;
                    case "exposure_comp":
                        if (_nikonBase.ExposureCompensation?.Values != null) choices.AddRange(_nikonBase.ExposureCompensation.Values.OfType<string>());
                        break;
                    case "image_quality":
                        if (_nikonBase.CompressionSetting?.Values != null) choices.AddRange(_nikonBase.CompressionSetting.Values.OfType<string>());
                        break;
                    case "af_mode":
                        if (_nikonBase.FocusMode?.Values != null) choices.AddRange(_nikonBase.FocusMode.Values.OfType<string>());
                        break;
                }

                // A new list is returned on each call, empty for unknown keys or unsupported
                // properties.
                return choices;
            }
        }

        public bool FocusNear(int level = 1)
        {
            lock (_syncLock)
            {
                try
                {
                    // The step count is at least 1 and negated for near focus, so level 0 sends -1
                    // and level 3 sends -3.
                    _nikonBase.Focus(-1 * Math.Max(1, level));
                    return true;
                }
                catch { return false; }
            }
        }

        public bool FocusFar(int level = 1)
        {
            lock (_syncLock)
            {
                try
                {
                    // Uses the same step rule as FocusNear, with a positive sign.
                    _nikonBase.Focus(Math.Max(1, level));
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Any device error is reported as false instead of being thrown.
        /// </summary>
        public bool AutoFocus()
        {
            lock (_syncLock)
            {
                try
                {
                    _nikonBase.AutoFocus();
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Sends nothing to the camera; it reports the connection flag while holding the device
        /// lock.
        /// </summary>
        public bool KeepAlive()
        {
            lock (_syncLock)
            {
                return IsConnected;
            }
        }

        /// <summary>
        /// Builds a summary for callers; a disconnected device yields only the connected flag.
        /// </summary>
        public Dictionary<string, object> GetCapabilities()
        {
            lock (_syncLock)
            {
                if (!IsConnected)
                {
                    return new Dictionary<string, object> { ["connected"] = false };
                }

                // Battery text follows the same rule as GetProperty, and the property entries come
                // from ExtractPropertyData.
                return new Dictionary<string, object>
                {
                    ["connected"] = true,
                    ["manufacturer"] = Manufacturer,
                    ["model"] = Model,
                    ["liveview_supported"] = true,
                    ["non_af_capture"] = true,
                    ["battery_level"] = (_nikonBase.Battery > 0 ? _nikonBase.Battery : 100) + "%",
                    ["temp_status"] = "Normal",
                    ["ae_mode"] = _nikonBase.Mode?.Value ?? "",

                    ["properties"] = new Dictionary<string, object>
                    {
                        ["iso"] = ExtractPropertyData(_nikonBase.IsoNumber),
                        ["shutterspeed"] = ExtractPropertyData(_nikonBase.ShutterSpeed),
                        ["aperture"] = ExtractPropertyData(_nikonBase.FNumber),
                        ["whitebalance"] = ExtractPropertyData(_nikonBase.WhiteBalance),
                        ["ae_mode"] = ExtractPropertyData(_nikonBase.Mode)
                    }
                };
            }
        }

        /// <summary>
        /// Repeated calls do nothing; the flag is set before cleanup so the delayed live-view
        /// restart in CapturePhotoAsync sees it.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            lock (_syncLock)
            {
                try
                {
                    _nikonBase.PhotoCaptured -= OnNikonPhotoCaptured;
                    _nikonBase.CaptureCompleted -= OnNikonCaptureCompleted;

                    // Live view is stopped only if this driver's flag says it is running; errors
                    // during cleanup are swallowed.
                    if (_isLiveViewRunning)
                    {
                        _nikonBase.StopLiveView(false);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Summarizes a property: a null property or an empty value list gives supported false,
        /// writable false and 0 choices, and writable also requires the property to be enabled.
        /// </summary>
        internal static Dictionary<string, object> ExtractPropertyData<T>(PropertyValue<T> prop)
        {
            int count = prop?.Values?.Count ?? 0;
            bool supported = prop != null && count > 0;
            bool writable = prop != null && prop.IsEnabled && count > 0;
            return new Dictionary<string, object>
            {
                ["supported"] = supported,
                ["writable"] = writable,
                ["choices"] = count
            };
        }
    }
}
