/*
 * Drives one Canon camera through EDSDK from a single STA thread that runs a Windows Forms message
 * loop; every public operation passes through Execute, which runs the work inline on that thread
 * or blocks the caller until that thread has run it. Initialize must run first to start the thread
 * and the SDK. Connect or ConnectFirst then opens a session whose handle and connection and live
 * view flags are shared by the live view, capture, focus and settings methods. Live view runs its
 * own loop that fetches JPEG frames through the camera thread and publishes each one to a
 * file-backed memory map. A capture presses the shutter and waits on a task completion source that
 * the SDK's transfer callback completes once the file is saved. Connection changes, setting
 * changes and errors reach the host as anonymous objects through OnEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EDSDKLib;

namespace DalleVik;

/// <summary>
/// Manages a single Canon EOS camera connection via EDSDK.
/// Handles session lifecycle, live view capture, and photo download.
/// </summary>
public class CameraManager
{
    // ==================== THREADING ====================
    // All EDSDK calls (Initialize, session ops, live view, shutter) run on one
    // dedicated STA thread that hosts a message pump. Other threads hand their work
    // to that thread and wait for the result.
    private readonly AutoResetEvent _threadStartedEvent = new AutoResetEvent(false);
    /// <summary>
    /// The thread that owns every EDSDK call; Execute compares the current thread with it to decide
    /// whether to run work inline or dispatch it.
    /// </summary>
    private Thread? _cameraThread;
    /// <summary>
    /// Created on the camera thread itself and null until Initialize has started that thread, so
    /// any Execute made before then fails on the null-forgiving dereference.
    /// </summary>
    private SynchronizationContext? _syncContext;

    /// <summary>
    /// Handle of the open camera session, or zero when there is none. Most operations check it
    /// before talking to the camera, and CloseSession releases it.
    /// </summary>
    private nint _camera = IntPtr.Zero;

    /// <summary>
    /// True only between a successful OpenSession and CloseSession or a shutdown event; the live
    /// view loop also watches it and stops once it turns false.
    /// </summary>
    private bool _isConnected;
    /// <summary>
    /// Written on the camera thread and polled by the live view thread as its loop condition, so
    /// clearing it is how live view is stopped.
    /// </summary>
    private bool _isLiveViewRunning;
    /// <summary>
    /// The capture currently awaiting a transfer; the download callback completes whichever source
    /// is stored here when the file arrives, and does nothing when it is null.
    /// </summary>
    private TaskCompletionSource<string>? _captureTcs;

    /// <summary>
    /// The three callback fields keep the delegates handed to native code reachable, so the garbage
    /// collector does not collect them while the SDK still holds their function pointers.
    /// </summary>
    private EDSDK.EdsObjectEventHandler? _objectEventCallback;
    private EDSDK.EdsPropertyEventHandler? _propertyEventCallback;
    private EDSDK.EdsStateEventHandler? _stateEventCallback;

    /// <summary>
    /// The background thread running LiveViewLoop; it is never joined, and StopLiveView only drops
    /// the reference.
    /// </summary>
    private Thread? _liveViewThread;

    /// <summary>
    /// The shared memory fields exist only while a live view loop is running: that loop creates
    /// them at its start and disposes them when it ends.
    /// </summary>
    private string? _sharedMemoryFilePath;
    private FileStream? _sharedMemoryFileStream;
    private MemoryMappedFile? _mmf;
    private MemoryMappedViewAccessor? _accessor;

    /// <summary>
    /// Default folder for downloaded photos, under the application's base directory; Initialize
    /// creates it and SetOutputFolder replaces it.
    /// </summary>
    private string _outputFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Captures");

    // Property IDs used for the aspect ratio and the temperature status
    private const uint PropIdAspect = 0x01000431;
    private const uint PropIdTempStatus = 0x01000415;

    /// <summary>
    /// Blocking dispatch for void actions. Any caller may call this; if already on the
    /// EDSDK thread it runs inline, otherwise it offloads and blocks until done.
    /// </summary>
    public void Execute(Action action) {
        // Running inline on the camera thread lets nested calls, such as Connect calling
        // CloseSession and StopLiveView, work without dispatching again.
        if (Thread.CurrentThread == _cameraThread) {
            action();
            return;
        }
        // Send is synchronous, so the caller's thread stays blocked until the camera thread's
        // message loop has run the action.
        _syncContext!.Send(_ => action(), null);
    }

    /// <summary>Blocking dispatch with return value. Same semantics as Execute(Action).</summary>
    public T Execute<T>(Func<T> func) {
        if (Thread.CurrentThread == _cameraThread)
            return func();
        // The lambda writes into this local on the camera thread; because Send does not return
        // until the lambda has run, the value is ready when it is returned.
        T result = default!;
        _syncContext!.Send(_ => result = func(), null);
        return result;
    }

    /// <summary>
    /// Starts the dedicated STA thread that hosts the message pump and all EDSDK calls.
    /// Call once at startup, before any other method.
    /// </summary>
    public void Initialize() {
        // The thread body publishes its synchronization context, signals that it is ready, then
        // blocks in the message loop, which processes every later Send.
        _cameraThread = new Thread(() => {
            _syncContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(_syncContext);
            _threadStartedEvent.Set();
            System.Windows.Forms.Application.Run();
        });
        // Windows Forms message loops need a single-threaded apartment, so the apartment state has
        // to be set before Start.
        _cameraThread.SetApartmentState(ApartmentState.STA);
        // As a background thread, the message loop does not keep the process alive once the
        // foreground threads have ended.
        _cameraThread.IsBackground = true;
        _cameraThread.Start();
        // Waits up to five seconds for the thread to publish _syncContext, which the following
        // Execute needs.
        _threadStartedEvent.WaitOne(5000);

        // SDK initialization runs on the camera thread so that it happens on the same thread as
        // every later EDSDK call.
        Execute(() => {
            var result = EDSDK.EdsInitializeSDK();
            if (result != EDSDK.EDS_ERR_OK)
                throw new Exception($"Failed to initialize EDSDK: 0x{result:X}");
        });

        if (!Directory.Exists(_outputFolder)) {
            Directory.CreateDirectory(_outputFolder);
        }
    }

    // ==================== CONNECTION ====================
    public bool IsConnected => _isConnected;
    public bool IsLiveViewRunning => _isLiveViewRunning;

    /// <summary>
    /// List all connected Canon cameras.
    /// </summary>
    public List<Dictionary<string, object>> ListCameras()
    {
        // The index stored with each entry is the camera's position in the SDK list at the moment
        // of the call, which is the value Connect expects. If the list cannot be fetched, an empty
        // list is returned.
        return Execute(() => {
            var cameras = new List<Dictionary<string, object>>();
            var result = EDSDK.EdsGetCameraList(out nint cameraList);
            if (result != EDSDK.EDS_ERR_OK) return cameras;

            int count = 0;
            result = EDSDK.EdsGetChildCount(cameraList, out count);
            if (result == EDSDK.EDS_ERR_OK && count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    nint camera = IntPtr.Zero;
                    result = EDSDK.EdsGetChildAtIndex(cameraList, i, out camera);
                    // A child that cannot be fetched is skipped, so the indexes in the result can
                    // have gaps.
                    if (result != EDSDK.EDS_ERR_OK || camera == IntPtr.Zero) continue;

                    var deviceInfo = new EDSDK.EdsDeviceInfo();
                    result = EDSDK.EdsGetDeviceInfo(camera, out deviceInfo);
                    if (result == EDSDK.EDS_ERR_OK)
                    {
                        cameras.Add(new Dictionary<string, object>
                        {
                            ["index"] = i,
                            ["name"] = deviceInfo.szDeviceDescription
                        });
                    }
                    // Each child reference is released once its description has been read; Connect
                    // fetches a fresh reference for the camera it opens.
                    EDSDK.EdsRelease(camera);
                }
            }
            if (cameraList != IntPtr.Zero) EDSDK.EdsRelease(cameraList);
            return cameras;
        });
    }

    /// <summary>
    /// Connect to a specific camera by index.
    /// </summary>
    public bool Connect(int index)
    {
        // Closing any existing session first means only one camera handle is ever held. A failed
        // connect therefore also leaves the previous camera disconnected.
        return Execute(() => {
            CloseSession(); // Close existing

            var result = EDSDK.EdsGetCameraList(out nint cameraList);
            if (result != EDSDK.EDS_ERR_OK) return false;

            int count = 0;
            EDSDK.EdsGetChildCount(cameraList, out count);
            // The index must lie in 0..count-1. With two cameras, index 2 returns false after the
            // list is released.
            if (index < 0 || index >= count)
            {
                if (cameraList != IntPtr.Zero) EDSDK.EdsRelease(cameraList);
                return false;
            }

            nint camera = IntPtr.Zero;
            result = EDSDK.EdsGetChildAtIndex(cameraList, index, out camera);
            // The list can be released before the session is opened, because the child reference
            // obtained above is kept and later owned by _camera.
            if (cameraList != IntPtr.Zero) EDSDK.EdsRelease(cameraList);

            if (result != EDSDK.EDS_ERR_OK || camera == IntPtr.Zero) return false;

            // OpenSession goes through Execute again, but since this code is already on the camera
            // thread it runs inline.
            return OpenSession(camera);
        });
    }

    /// <summary>
    /// Connect to first available camera.
    /// </summary>
    public bool ConnectFirst()
    {
        return Connect(0);
    }

    /// <summary>
    /// Force reconnect by tearing down and reinitializing.
    /// </summary>
    public bool Reconnect()
    {
        // The whole teardown, SDK restart and reconnect run as one delegate on the camera thread,
        // and it always reconnects to the camera at index 0.
        return Execute(() => {
            CloseSession();
            TerminateSDK(); // Fully shut down the SDK
            EDSDK.EdsInitializeSDK();
            return ConnectFirst();
        });
    }

    private bool OpenSession(nint camera)
    {
        return Execute(() => {
            // The handle is stored before the session opens. If opening fails, it is reset to zero
            // so that the other methods see no camera.
            _camera = camera;
            var result = EDSDK.EdsOpenSession(_camera);
            if (result != EDSDK.EDS_ERR_OK)
            {
                _camera = IntPtr.Zero;
                return false;
            }

            // CRITICAL: Tell camera to save to PC only (not dual SD card + PC)
            // The data size argument is 4 bytes because the SaveTo value is a uint.
            var saveResult = EDSDK.EdsSetPropertyData(_camera, EDSDK.kEdsPropID_SaveTo, 0, 4, EDSDK.kEdsSaveTo_Host);
            if (saveResult == EDSDK.EDS_ERR_OK)
            {
                // After setting SaveTo, SDK requires setting capacity
                var cap = new EDSDK.EdsCapacity
                {
                    NumberOfFreeClusters = int.MaxValue,
                    BytesPerSector = 0x1000,
                    Reset = 1
                };
                // The capacity is set only when SaveTo was accepted, following the SDK rule noted
                // above.
                EDSDK.EdsSetCapacity(_camera, cap);
            }

            // Register event handlers
            _objectEventCallback = HandleObjectEvent;
            // Handlers are registered after the session opens and removed in CloseSession before
            // the session closes. The SDK calls them on the camera thread's message loop.
            EDSDK.EdsSetObjectEventHandler(_camera, EDSDK.kEdsObjectEvent_All, _objectEventCallback, IntPtr.Zero);

            _propertyEventCallback = HandlePropertyEvent;
            EDSDK.EdsSetPropertyEventHandler(_camera, EDSDK.kEdsPropertyEvent_All, _propertyEventCallback, IntPtr.Zero);

            _stateEventCallback = HandleStateEvent;
            EDSDK.EdsSetCameraStateEventHandler(_camera, EDSDK.kEdsStateEvent_All, _stateEventCallback, IntPtr.Zero);

            // The flag is set before the connected event is sent, so a handler reacting to that
            // event already sees IsConnected as true.
            _isConnected = true;

            // Send connection event
            var deviceInfo = new EDSDK.EdsDeviceInfo();
            if (EDSDK.EdsGetDeviceInfo(_camera, out deviceInfo) == EDSDK.EDS_ERR_OK)
            {
                // The event is skipped if the device info cannot be read, but the connection still
                // counts as successful.
                SendEvent("camera_connected", new { index = 0, name = deviceInfo.szDeviceDescription });
            }

            return true;
        });
    }

    /// <summary>
    /// Safe to call when nothing is connected: each part checks its own state, and a second call
    /// neither repeats the release nor sends a second disconnect event.
    /// </summary>
    public void CloseSession()
    {
        Execute(() => {
            // Live view is stopped first so the loop stops asking for frames from a handle that is
            // about to be released.
            StopLiveView();

            if (_camera != IntPtr.Zero)
            {
                // Unregister event handlers
                EDSDK.EdsSetObjectEventHandler(_camera, EDSDK.kEdsObjectEvent_All, null, IntPtr.Zero);
                EDSDK.EdsSetPropertyEventHandler(_camera, EDSDK.kEdsPropertyEvent_All, null, IntPtr.Zero);
                EDSDK.EdsSetCameraStateEventHandler(_camera, EDSDK.kEdsStateEvent_All, null, IntPtr.Zero);

                EDSDK.EdsCloseSession(_camera);
                EDSDK.EdsRelease(_camera);
                _camera = IntPtr.Zero;
            }

            // The disconnect event fires only when a connection was actually up, which keeps
            // repeated closes quiet.
            if (_isConnected)
            {
                _isConnected = false;
                SendEvent("camera_disconnected", null);
            }
        });
    }

    // ==================== LIVE VIEW ====================

    public void StartLiveView()
    {
        Execute(() => {
            // Returns silently without a session or when live view is already running, so a second
            // call never starts a second loop.
            if (!_isConnected || _camera == IntPtr.Zero || _isLiveViewRunning) return;

            // Make sure EVF mode is enabled on the camera.
            uint evfMode = 0;
            EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_Evf_Mode, 0, out evfMode);

            // EVF mode is written only when the camera reports 0; any other value is left
            // unchanged.
            if (evfMode == 0)
            {
                EDSDK.EdsSetPropertyData(_camera, EDSDK.kEdsPropID_Evf_Mode, 0, 4, (uint)1);
            }

            uint val = 0;
            EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_Evf_OutputDevice, 0, out val);
            // OR-ing in the PC bit keeps any output device bits already set, so live view is added
            // to the PC without switching off other outputs.
            val |= EDSDK.EvfOutputDevice_PC;
            EDSDK.EdsSetPropertyData(_camera, EDSDK.kEdsPropID_Evf_OutputDevice, 0, 4, val);

            // The flag is set before the thread starts so that the loop condition is already true
            // on its first check.
            _isLiveViewRunning = true;
            _liveViewThread = new Thread(LiveViewLoop);
            _liveViewThread.IsBackground = true;
            _liveViewThread.Start();
        });
    }

    public void StopLiveView()
    {
        Execute(() => {
            // Calling it while live view is off does nothing, which lets CloseSession call it
            // every time.
            if (!_isLiveViewRunning) return;
            _isLiveViewRunning = false;

            // Disable live view output on camera
            if (_camera != IntPtr.Zero)
            {
                uint val = 0;
                EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_Evf_OutputDevice, 0, out val);
                // Only the PC bit is cleared; other output bits read back from the camera are
                // written back unchanged.
                val &= ~EDSDK.EvfOutputDevice_PC;
                EDSDK.EdsSetPropertyData(_camera, EDSDK.kEdsPropID_Evf_OutputDevice, 0, 4, val);
            }

            // The loop thread will exit when it checks _isLiveViewRunning
            _liveViewThread = null;
        });
    }
    /// <summary>
    /// Runs on the live view thread. Each frame download is dispatched to the camera thread, while
    /// the shared memory write, the event and the sleeps stay on this thread so the camera thread
    /// is free between frames. The loop ends when live view is stopped or the connection drops, and
    /// then it removes the shared memory.
    /// </summary>
    private void LiveViewLoop()
    {
        InitializeSharedMemory();
        int frameId = 0;

        while (_isLiveViewRunning && _isConnected)
        {
            byte[]? jpegData = null;

            // Re-checked inside the dispatch because the session may have closed between the loop
            // test and the moment this work reaches the camera thread.
            Execute(() => {
                if (!_isConnected || _camera == IntPtr.Zero) return;

                nint evfImage = IntPtr.Zero;
                nint stream = IntPtr.Zero;
                
                // A memory stream of initial size 0 is created and wrapped in an EVF image
                // reference; a failure at either step is carried into result so the download is
                // skipped.
                var createStreamRes = EDSDK.EdsCreateMemoryStream(0, out stream);
                if (createStreamRes == EDSDK.EDS_ERR_OK)
                {
                    createStreamRes = EDSDK.EdsCreateEvfImageRef(stream, out evfImage);
                }

                uint result = createStreamRes == EDSDK.EDS_ERR_OK
                    ? EDSDK.EdsDownloadEvfImage(_camera, evfImage)
                    : createStreamRes;

                if (result == EDSDK.EDS_ERR_OK)
                {
                    EDSDK.EdsGetPointer(stream, out nint ptr);
                    EDSDK.EdsGetLength(stream, out ulong length);

                    // The bytes are copied out while the stream still exists, because the pointer
                    // belongs to the stream and becomes invalid once the stream is released below.
                    if (length > 0 && ptr != IntPtr.Zero)
                    {
                        jpegData = new byte[length];
                        // The length is narrowed to int for Marshal.Copy; a live view frame fits
                        // in that range.
                        Marshal.Copy(ptr, jpegData, 0, (int)length);
                    }
                }

                // Both references are released on every path, including failed downloads, once
                // they are non-zero.
                if (stream != IntPtr.Zero) EDSDK.EdsRelease(stream);
                if (evfImage != IntPtr.Zero) EDSDK.EdsRelease(evfImage);
            });

            if (jpegData != null)
            {
                // Frame ids count only frames that were received: the first frame published is 1,
                // and polls that return no frame do not advance it.
                frameId++;
                WriteFrameToSharedMemory(jpegData, frameId);
                SendEvent("liveview_updated", new { frame = frameId });
                // After a frame the loop waits 33 ms before the next download, so the rate is at
                // most about 30 frames per second, minus the download time.
                Thread.Sleep(33); // ~30 FPS
            }
            else
            {
                Thread.Sleep(50); // Poll slower if no frame is ready
            }
        }

        // Runs once the loop exits, so the mapped file lasts exactly as long as live view.
        DisposeSharedMemory();
    }

    // ==================== SHARED MEMORY IPC ====================

    private void InitializeSharedMemory()
    {
        // If any step fails, an error event is sent and _accessor stays null.
        // WriteFrameToSharedMemory then returns early, and frames still produce liveview_updated
        // events with no data behind them.
        try
        {
            // A file-backed memory mapped file, so a reader process can open it by path
            _sharedMemoryFilePath = Path.Combine(Path.GetTempPath(), "talteren_liveview.bin");

            // Open or create the file backing
            _sharedMemoryFileStream = new FileStream(
                _sharedMemoryFilePath,
                FileMode.Create,
                FileAccess.ReadWrite,
                FileShare.ReadWrite
            );

            // Map the file with a reasonable capacity (5MB is enough for high-res live view)
            _mmf = MemoryMappedFile.CreateFromFile(
                _sharedMemoryFileStream,
                null,
                CameraControl.Streaming.MmfLiveViewFallback.DefaultFileSize,
                MemoryMappedFileAccess.ReadWrite,
                HandleInheritability.None,
                false
            );

            // The view covers the whole mapped capacity and is write-only, because this process
            // never reads frames back.
            _accessor = _mmf.CreateViewAccessor(0, CameraControl.Streaming.MmfLiveViewFallback.DefaultFileSize, MemoryMappedFileAccess.Write);
        }
        catch (Exception ex)
        {
            SendEvent("error", new { message = "Shared memory init failed: " + ex.Message });
        }
    }

    /// <summary>
    /// Runs on the live view thread. A write failure, for example a frame larger than the mapped
    /// capacity minus the 8-byte header, sends an error event and drops only that frame.
    /// </summary>
    private void WriteFrameToSharedMemory(byte[] jpegData, int frameId)
    {
        try
        {
            if (_accessor == null) return;

            // Layout: bytes 0–3 hold the frame length and bytes 4–7 the frame id, as little-endian
            // ints, followed by the JPEG from byte 8. A 120 000-byte frame fills bytes 8 to 120
            // 007.
            // The length is zeroed while the data is overwritten and set again after it, so a
            // reader never sees a length together with old or partial data.
            _accessor.Write(0, 0);
            // The barrier makes sure the zeroed length is written before any of the new JPEG
            // bytes.
            Thread.MemoryBarrier();
            _accessor.WriteArray(CameraControl.Streaming.MmfLiveViewFallback.HeaderSize, jpegData, 0, jpegData.Length); // [8+] Data
            _accessor.Write(0, jpegData.Length);         // [0-3] Size
            // The size is written before the frame id, so by the time the id in bytes 4–7 changes,
            // the matching size is already in place.
            Thread.MemoryBarrier();
            _accessor.Write(4, frameId);                 // [4-7] Frame ID
        }
        catch (Exception ex)
        {
            SendEvent("error", new { message = "Shared memory write failed: " + ex.Message });
        }
    }

    /// <summary>
    /// Disposes in reverse order of creation (view, map, stream) and then deletes the temp file.
    /// Every failure is swallowed, so ending live view never throws here.
    /// </summary>
    private void DisposeSharedMemory()
    {
        try
        {
            _accessor?.Dispose();
            _mmf?.Dispose();
            _sharedMemoryFileStream?.Dispose();

            // File.Exists returns false for a null path, which covers the case where
            // initialization never set it.
            if (File.Exists(_sharedMemoryFilePath))
            {
                File.Delete(_sharedMemoryFilePath);
            }
        }
        catch { }
    }

    // ==================== PHOTO CAPTURE ====================

    public void SetOutputFolder(string folder)
    {
        // Runs on the caller's thread rather than through Execute. The folder is read when each
        // download starts, so a change applies to the next photo, including one already triggered.
        if (Directory.Exists(folder))
        {
            _outputFolder = folder;
        }
        else
        {
            Directory.CreateDirectory(folder);
            _outputFolder = folder;
        }
    }

    /// <summary>
    /// Lets only one capture be awaited at a time: a new call replaces _captureTcs, and a download
    /// that arrives afterwards completes whichever source is current. The result is the full path
    /// of the saved file.
    /// </summary>
    public async Task<string> CapturePhotoAsync()
    {
        if (!_isConnected || _camera == IntPtr.Zero)
            throw new Exception("Camera is not connected.");

        // The source must exist before the shutter is pressed, because the transfer callback may
        // complete it as soon as the camera delivers the file.
        _captureTcs = new TaskCompletionSource<string>();

        // The button is pressed completely and then released by a second command; only the press
        // result is checked.
        var result = Execute(() => EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_PressShutterButton, (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_Completely));

        if (result != EDSDK.EDS_ERR_OK)
        {
            _captureTcs = null;
            throw new Exception($"Shutter trigger failed with error code: 0x{result:X}");
        }

        Execute(() => EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_PressShutterButton, (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_OFF));

        // Waits at most 10 seconds. A transfer that finishes later still saves its file, but by
        // then _captureTcs is null, so nobody is notified.
        var completedTask = await Task.WhenAny(_captureTcs.Task, Task.Delay(10000));

        if (completedTask == _captureTcs.Task)
        {
            // Awaiting the completed task returns the saved path, or rethrows the exception that
            // DownloadDirectoryItem put on it.
            return await _captureTcs.Task;
        }

        // The field is cleared so that a late download cannot complete a capture the caller has
        // already abandoned.
        _captureTcs = null;
        throw new TimeoutException("Shutter triggered but photo transfer timed out (focus error or busy).");
    }

    // ==================== EVENT HANDLERS ====================

    private uint HandleObjectEvent(uint inEvent, nint inRef, nint inContext)
    {
        // Ownership of inRef passes to DownloadDirectoryItem, which releases it in its finally
        // block; every other event releases its reference here.
        if (inEvent == EDSDK.kEdsObjectEvent_DirItemRequestTransfer)
        {
            // Dispatch the blocking download off the SDK's event thread so EDSDK can keep
            // processing; marshal back to the SDK thread for the actual EDSDK calls.
            Task.Run(() => DownloadDirectoryItem(inRef));
        }
        else if (inRef != IntPtr.Zero)
        {
            EDSDK.EdsRelease(inRef);
        }
        // Always reports success to the SDK, whatever happens to the download afterwards.
        return EDSDK.EDS_ERR_OK;
    }

    /// <summary>
    /// Runs on a thread-pool thread and blocks it while the camera thread does the transfer. On
    /// success the pending capture gets the saved path; on any failure it gets the exception and
    /// the host gets an error event.
    /// </summary>
    private void DownloadDirectoryItem(nint inRef)
    {
        Execute(() => {
            uint result;
            nint stream = IntPtr.Zero;
            string savedPath = "";

            try
            {
                result = EDSDK.EdsGetDirectoryItemInfo(inRef, out var dirItemInfo);
                if (result != EDSDK.EDS_ERR_OK) throw new Exception($"GetItemInfo failed: 0x{result:X}");

                // The name uses local time down to milliseconds plus the camera file's extension;
                // a camera file "IMG_0001.CR3" saved at 14:03:07.512 becomes
                // capture_<date>_140307_512.CR3.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string ext = Path.GetExtension(dirItemInfo.szFileName);
                // A camera file name without an extension is saved as .jpg.
                if (string.IsNullOrEmpty(ext)) ext = ".jpg";

                savedPath = Path.Combine(_outputFolder, $"capture_{timestamp}{ext}");

                // CreateAlways means a file that already has the same name is overwritten.
                result = EDSDK.EdsCreateFileStream(savedPath, EDSDK.EdsFileCreateDisposition.CreateAlways, EDSDK.EdsAccess.ReadWrite, out stream);
                if (result != EDSDK.EDS_ERR_OK) throw new Exception($"CreateFileStream failed: 0x{result:X}");

                result = EDSDK.EdsDownload(inRef, dirItemInfo.Size, stream);
                if (result != EDSDK.EDS_ERR_OK) throw new Exception($"Download failed: 0x{result:X}");

                // The transfer is reported complete to the camera only after the data has been
                // written to the stream, and a failure here still counts as a failed download.
                result = EDSDK.EdsDownloadComplete(inRef);
                if (result != EDSDK.EDS_ERR_OK) throw new Exception($"DownloadComplete failed: 0x{result:X}");

                // TrySet ignores a source that has already completed, and the null-conditional
                // covers downloads that no capture is waiting for.
                _captureTcs?.TrySetResult(savedPath);
            }
            catch (Exception ex)
            {
                _captureTcs?.TrySetException(ex);
                SendEvent("error", new { message = $"Download failed: " + ex.Message });
            }
            finally
            {
                // Both SDK references are released whether or not the download succeeded.
                if (stream != IntPtr.Zero) EDSDK.EdsRelease(stream);
                if (inRef != IntPtr.Zero) EDSDK.EdsRelease(inRef);
            }
        });
    }

    private uint HandlePropertyEvent(uint inEvent, uint inPropertyID, uint inParam, nint inContext)
    {
        // Only value changes are forwarded; other property events are acknowledged and ignored.
        if (inEvent == EDSDK.kEdsPropertyEvent_PropertyChanged)
        {
            SendSettingsUpdate(inPropertyID);
        }
        return EDSDK.EDS_ERR_OK;
    }

    /// <summary>
    /// On shutdown the flags are cleared before CloseSession runs. StopLiveView inside it therefore
    /// returns at once without touching the camera's output device, and its own disconnect event is
    /// skipped, so the host gets exactly one camera_disconnected.
    /// </summary>
    private uint HandleStateEvent(uint inEvent, uint inParameter, nint inContext)
    {
        if (inEvent == EDSDK.kEdsStateEvent_Shutdown)
        {
            Execute(() => {
                _isConnected = false;
                _isLiveViewRunning = false;
                SendEvent("camera_disconnected", null);
                CloseSession();
            });
        }
        return EDSDK.EDS_ERR_OK;
    }

    /// <summary>
    /// Property IDs missing from the name table produce no event. The two switches and GetSettings
    /// must list the same properties with the same formatting.
    /// </summary>
    private void SendSettingsUpdate(uint propertyId)
    {
        Execute(() => {
            uint val = 0;
            // Each watched property is read as one 32-bit value, the same way GetSettings reads
            // it.
            var result = EDSDK.EdsGetPropertyData(_camera, propertyId, 0, out val);
            if (result == EDSDK.EDS_ERR_OK)
            {
                string? name = propertyId switch
                {
                    EDSDK.kEdsPropID_ISOSpeed => "iso",
                    EDSDK.kEdsPropID_Av => "aperture",
                    EDSDK.kEdsPropID_Tv => "shutter",
                    EDSDK.kEdsPropID_WhiteBalance => "wb",
                    EDSDK.kEdsPropID_AEModeSelect => "ae_mode",
                    EDSDK.kEdsPropID_DriveMode => "drive_mode",
                    EDSDK.kEdsPropID_MeteringMode => "metering_mode",
                    EDSDK.kEdsPropID_AFMode => "af_mode",
                    EDSDK.kEdsPropID_ExposureCompensation => "exposure_comp",
                    EDSDK.kEdsPropID_ImageQuality => "image_quality",
                    EDSDK.kEdsPropID_PictureStyle => "picture_style",
                    PropIdAspect => "aspect",
                    EDSDK.kEdsPropID_BatteryLevel => "battery_level",
                    EDSDK.kEdsPropID_AvailableShots => "available_shots",
                    PropIdTempStatus => "temp_status",
                    _ => null
                };

                if (name != null)
                {
                    string mappedValue = propertyId switch
                    {
                        EDSDK.kEdsPropID_ISOSpeed => MapIsoToString(val),
                        EDSDK.kEdsPropID_Av => MapAvToString(val),
                        EDSDK.kEdsPropID_Tv => MapTvToString(val),
                        EDSDK.kEdsPropID_WhiteBalance => MapWbToString(val),
                        EDSDK.kEdsPropID_AEModeSelect => MapAeModeToString(val),
                        EDSDK.kEdsPropID_DriveMode => MapDriveModeToString(val),
                        EDSDK.kEdsPropID_MeteringMode => MapMeteringModeToString(val),
                        EDSDK.kEdsPropID_AFMode => MapAfModeToString(val),
                        EDSDK.kEdsPropID_ExposureCompensation => MapExposureCompToString(val),
                        EDSDK.kEdsPropID_ImageQuality => MapImageQualityToString(val),
                        EDSDK.kEdsPropID_PictureStyle => MapPictureStyleToString(val),
                        PropIdAspect => MapAspectToString(val),
                        EDSDK.kEdsPropID_BatteryLevel => val == 0xFFFFFFFF ? "AC Adapter" : $"{val}%",
                        EDSDK.kEdsPropID_AvailableShots => val.ToString(),
                        PropIdTempStatus => val switch {
                            0 => "Normal",
                            1 => "Warning",
                            _ => "Critical"
                        },
                        _ => ""
                    };

                    // Runs on the camera thread, so OnEvent sees setting changes on that thread.
                    SendEvent("setting_changed", new { property = name, value = mappedValue });
                }
            }
        });
    }

    // ==================== SETTINGS ====================

    /// <summary>
    /// Get current camera settings as human-readable strings.
    /// </summary>
    public Dictionary<string, string> GetSettings()
    {
        // Each property is read on its own, and any read that fails is left out, so the dictionary
        // may have fewer keys than usual. Without a session it comes back empty.
        return Execute(() => {
            var settings = new Dictionary<string, string>();
            if (!_isConnected || _camera == IntPtr.Zero) return settings;

            // One variable is reused: each successful read overwrites it before it is mapped, and
            // failed reads are never mapped.
            uint val = 0;

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_ISOSpeed, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["iso"] = MapIsoToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_Av, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["aperture"] = MapAvToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_Tv, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["shutter"] = MapTvToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_WhiteBalance, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["wb"] = MapWbToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_AEModeSelect, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["ae_mode"] = MapAeModeToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_DriveMode, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["drive_mode"] = MapDriveModeToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_MeteringMode, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["metering_mode"] = MapMeteringModeToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_AFMode, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["af_mode"] = MapAfModeToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_ExposureCompensation, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["exposure_comp"] = MapExposureCompToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_ImageQuality, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["image_quality"] = MapImageQualityToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_PictureStyle, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["picture_style"] = MapPictureStyleToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, PropIdAspect, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["aspect"] = MapAspectToString(val);

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_BatteryLevel, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["battery_level"] = val == 0xFFFFFFFF ? "AC Adapter" : $"{val}%";

            if (EDSDK.EdsGetPropertyData(_camera, EDSDK.kEdsPropID_AvailableShots, 0, out val) == EDSDK.EDS_ERR_OK)
                settings["available_shots"] = val.ToString();

            if (EDSDK.EdsGetPropertyData(_camera, PropIdTempStatus, 0, out val) == EDSDK.EDS_ERR_OK)
            {
                settings["temp_status"] = val switch {
                    0 => "Normal",
                    1 => "Warning",
                    _ => "Critical"
                };
            }
            return settings;
        });
    }

    /// <summary>
    /// Set a camera setting by human-readable value string.
    /// </summary>
    public bool SetSetting(string propName, string strValue)
    {
        // Returns true only when the camera accepts the new value. An unknown property name, a
        // label not found in that property's table, or a missing session all return false without
        // any SDK call. Battery, available shots and temperature can be read but cannot be set
        // here.
        return Execute(() => {
            if (!_isConnected || _camera == IntPtr.Zero) return false;

            uint propertyId = 0;
            uint numericValue = 0;
            bool mapped = false;

            // The property name is matched case-insensitively through lowercasing, and the value
            // is matched case-insensitively against the labels in the matching table.
            switch (propName.ToLower())
            {
                case "iso":
                    propertyId = EDSDK.kEdsPropID_ISOSpeed;
                    // A reverse lookup by label. When no label matches, FirstOrDefault returns a
                    // default pair whose Value is null, and mapped stays false. When two raw
                    // values share a label, the first in enumeration order is used.
                    var isoItem = IsoMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (isoItem.Value != null) { numericValue = isoItem.Key; mapped = true; }
                    break;
                case "aperture":
                    propertyId = EDSDK.kEdsPropID_Av;
                    var avItem = AvMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (avItem.Value != null) { numericValue = avItem.Key; mapped = true; }
                    break;
                case "shutter":
                    propertyId = EDSDK.kEdsPropID_Tv;
                    var tvItem = TvMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (tvItem.Value != null) { numericValue = tvItem.Key; mapped = true; }
                    break;
                case "wb":
                    propertyId = EDSDK.kEdsPropID_WhiteBalance;
                    var wbItem = WbMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (wbItem.Value != null) { numericValue = wbItem.Key; mapped = true; }
                    break;
                case "ae_mode":
                    propertyId = EDSDK.kEdsPropID_AEModeSelect;
                    var aeItem = AeModeMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (aeItem.Value != null) { numericValue = aeItem.Key; mapped = true; }
                    break;
                case "drive_mode":
                    propertyId = EDSDK.kEdsPropID_DriveMode;
                    var drItem = DriveModeMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (drItem.Value != null) { numericValue = drItem.Key; mapped = true; }
                    break;
                case "metering_mode":
                    propertyId = EDSDK.kEdsPropID_MeteringMode;
                    var meItem = MeteringModeMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (meItem.Value != null) { numericValue = meItem.Key; mapped = true; }
                    break;
                case "af_mode":
                    propertyId = EDSDK.kEdsPropID_AFMode;
                    var afItem = AfModeMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (afItem.Value != null) { numericValue = afItem.Key; mapped = true; }
                    break;
                case "exposure_comp":
                    propertyId = EDSDK.kEdsPropID_ExposureCompensation;
                    var ecItem = ExposureCompMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (ecItem.Value != null) { numericValue = ecItem.Key; mapped = true; }
                    break;
                case "image_quality":
                    propertyId = EDSDK.kEdsPropID_ImageQuality;
                    var iqItem = ImageQualityMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (iqItem.Value != null) { numericValue = iqItem.Key; mapped = true; }
                    break;
                case "picture_style":
                    propertyId = EDSDK.kEdsPropID_PictureStyle;
                    var psItem = PictureStyleMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (psItem.Value != null) { numericValue = psItem.Key; mapped = true; }
                    break;
                case "aspect":
                    propertyId = PropIdAspect;
                    var arItem = AspectMap.FirstOrDefault(x => string.Equals(x.Value, strValue, StringComparison.OrdinalIgnoreCase));
                    if (arItem.Value != null) { numericValue = arItem.Key; mapped = true; }
                    break;
            }

            if (mapped)
            {
                var res = EDSDK.EdsSetPropertyData(_camera, propertyId, 0, 4, numericValue);
                // When the white balance is accepted, the same value is also written to the live
                // view white balance so the preview matches; that second result does not affect
                // the return value.
                if (res == EDSDK.EDS_ERR_OK && propertyId == EDSDK.kEdsPropID_WhiteBalance)
                {
                    EDSDK.EdsSetPropertyData(_camera, EDSDK.kEdsPropID_Evf_WhiteBalance, 0, 4, numericValue);
                }
                return res == EDSDK.EDS_ERR_OK;
            }
            return false;
        });
    }

    // ==================== FOCUS CONTROL ====================

    public bool FocusNear(int level)
    {
        // Levels 2 and 3 choose the larger steps; every other level, including 0 and negatives,
        // falls back to step 1.
        uint param = level switch
        {
            2 => EDSDK.EvfDriveLens_Near2,
            3 => EDSDK.EvfDriveLens_Near3,
            _ => EDSDK.EvfDriveLens_Near1
        };

        // unchecked keeps the same 32-bit pattern when the uint is cast to the int parameter, even
        // if the value is above int.MaxValue.
        return Execute(() => EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_DriveLensEvf, unchecked((int)param)) == EDSDK.EDS_ERR_OK);
    }

    public bool FocusFar(int level)
    {
        // Same level mapping as FocusNear: 2 and 3 choose their steps and anything else uses step
        // 1.
        uint param = level switch
        {
            2 => EDSDK.EvfDriveLens_Far2,
            3 => EDSDK.EvfDriveLens_Far3,
            _ => EDSDK.EvfDriveLens_Far1
        };

        return Execute(() => EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_DriveLensEvf, unchecked((int)param)) == EDSDK.EDS_ERR_OK);
    }

    public bool Autofocus()
    {
        // Sends parameter 1 and, only if that is accepted, parameter 0. The second result is not
        // checked, so true means the first command was accepted.
        return Execute(() => {
            if (EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_DoEvfAf, 1) != EDSDK.EDS_ERR_OK) return false;
            EDSDK.EdsSendCommand(_camera, EDSDK.kEdsCameraCommand_DoEvfAf, 0);
            return true;
        });
    }

    // ==================== MAPPING HELPERS ====================

    private static readonly Dictionary<uint, string> IsoMap = new() {
        { 0x00, "Auto" }, { 0x28, "6" }, { 0x30, "12" }, { 0x38, "25" }, { 0x40, "50" },
        { 0x48, "100" }, { 0x4B, "125" }, { 0x4D, "160" }, { 0x50, "200" }, { 0x53, "250" },
        { 0x55, "320" }, { 0x58, "400" }, { 0x5B, "500" }, { 0x5D, "640" }, { 0x60, "800" },
        { 0x63, "1000" }, { 0x65, "1250" }, { 0x68, "1600" }, { 0x6B, "2000" }, { 0x6D, "2500" },
        { 0x70, "3200" }, { 0x73, "4000" }, { 0x75, "5000" }, { 0x78, "6400" }, { 0x7B, "8000" },
        { 0x7D, "10000" }, { 0x80, "12800" }, { 0x83, "16000" }, { 0x85, "20000" }, { 0x88, "25600" },
        { 0x8B, "32000" }, { 0x8D, "40000" }, { 0x90, "51200" }, { 0x93, "64000" }, { 0x95, "80000" },
        { 0x98, "102400" }, { 0xA0, "204800" }, { 0xA8, "409600" }, { 0xB0, "819200" },
        { 0xFFFFFFFF, "unknown" }
    };

    /// <summary>
    /// Like every table here, it maps raw camera values to labels for display and, through
    /// SetSetting, labels back to values. Several keys share one label, such as "1.2", "1.8" and
    /// "Auto".
    /// </summary>
    private static readonly Dictionary<uint, string> AvMap = new() {
        { 0x00, "Auto" }, { 0x08, "1.0" }, { 0x0B, "1.1" }, { 0x0C, "1.2" }, { 0x0D, "1.2" },
        { 0x10, "1.4" }, { 0x13, "1.6" }, { 0x14, "1.8" }, { 0x15, "1.8" }, { 0x18, "2.0" },
        { 0x1B, "2.2" }, { 0x1C, "2.5" }, { 0x1D, "2.5" }, { 0x20, "2.8" }, { 0x23, "3.2" },
        { 0x80, "3.3" }, { 0x85, "3.4" }, { 0x24, "3.5" }, { 0x25, "3.5" }, { 0x28, "4.0" },
        { 0x2B, "4.5" }, { 0x2C, "4.5" }, { 0x2D, "5.0" }, { 0x30, "5.6" }, { 0x33, "6.3" },
        { 0x34, "6.7" }, { 0x35, "7.1" }, { 0x38, "8.0" }, { 0x3B, "9.0" }, { 0x3C, "9.5" },
        { 0x3D, "10" }, { 0x40, "11" }, { 0x43, "13" }, { 0x44, "13" }, { 0x45, "14" },
        { 0x48, "16" }, { 0x4B, "18" }, { 0x4C, "19" }, { 0x4D, "20" }, { 0x50, "22" },
        { 0x53, "25" }, { 0x54, "27" }, { 0x55, "29" }, { 0x58, "32" }, { 0x5B, "36" },
        { 0x5C, "38" }, { 0x5D, "40" }, { 0x60, "45" }, { 0x63, "51" }, { 0x64, "54" },
        { 0x65, "57" }, { 0x68, "64" }, { 0x6B, "72" }, { 0x6C, "76" }, { 0x6D, "80" },
        { 0x70, "91" }, { 0xFF, "Auto" }, { 0xFFFFFFFF, "unknown" }
    };

    /// <summary>
    /// Several raw values share a label (for example "20", "10" and "1/20"), so setting such a
    /// label picks only one of those raw values.
    /// </summary>
    private static readonly Dictionary<uint, string> TvMap = new() {
        { 0x04, "Auto" }, { 0x0C, "Bulb" }, { 0x10, "30" }, { 0x13, "25" }, { 0x14, "20" },
        { 0x15, "20" }, { 0x18, "15" }, { 0x1B, "13" }, { 0x1C, "10" }, { 0x1D, "10" },
        { 0x20, "8" }, { 0x23, "6" }, { 0x24, "6" }, { 0x25, "5" }, { 0x28, "4" },
        { 0x2B, "3.2" }, { 0x2C, "3" }, { 0x2D, "2.5" }, { 0x30, "2" }, { 0x33, "1.6" },
        { 0x34, "1.5" }, { 0x35, "1.3" }, { 0x38, "1" }, { 0x3B, "0.8" }, { 0x3C, "0.7" },
        { 0x3D, "0.6" }, { 0x40, "0.5" }, { 0x43, "0.4" }, { 0x44, "0.3" }, { 0x45, "0.3" },
        { 0x48, "1/4" }, { 0x4B, "1/5" }, { 0x4C, "1/6" }, { 0x4D, "1/6" }, { 0x50, "1/8" },
        { 0x53, "1/10" }, { 0x54, "1/10" }, { 0x55, "1/13" }, { 0x58, "1/15" }, { 0x5B, "1/20" },
        { 0x5C, "1/20" }, { 0x5D, "1/25" }, { 0x60, "1/30" }, { 0x63, "1/40" }, { 0x64, "1/45" },
        { 0x65, "1/50" }, { 0x68, "1/60" }, { 0x6B, "1/80" }, { 0x6C, "1/90" }, { 0x6D, "1/100" },
        { 0x70, "1/125" }, { 0x73, "1/160" }, { 0x74, "1/180" }, { 0x75, "1/200" }, { 0x78, "1/250" },
        { 0x7B, "1/320" }, { 0x7C, "1/350" }, { 0x7D, "1/400" }, { 0x80, "1/500" }, { 0x83, "1/640" },
        { 0x84, "1/750" }, { 0x85, "1/800" }, { 0x88, "1/1000" }, { 0x8B, "1/1250" }, { 0x8C, "1/1500" },
        { 0x8D, "1/1600" }, { 0x90, "1/2000" }, { 0x93, "1/2500" }, { 0x94, "1/3000" }, { 0x95, "1/3200" },
        { 0x98, "1/4000" }, { 0x9B, "1/5000" }, { 0x9C, "1/6000" }, { 0x9D, "1/6400" }, { 0xA0, "1/8000" },
        { 0xA3, "1/10000" }, { 0xA4, "1/12000" }, { 0xA5, "1/12800" }, { 0xA8, "1/16000" }, { 0xAB, "1/20000" },
        { 0xAC, "1/24000" }, { 0xAD, "1/25600" }, { 0xB0, "1/32000" }, { 0xB3, "1/40000" }, { 0xB4, "1/48000" },
        { 0xB5, "1/51200" }, { 0xB8, "1/64000" }, { 0xFFFFFFFF, "unknown" }
    };

    /// <summary>
    /// Values missing from this table, such as 0x7, display as hex and cannot be set by label.
    /// </summary>
    private static readonly Dictionary<uint, string> WbMap = new() {
        { 0x0, "Auto" }, { 0x1, "Daylight" }, { 0x2, "Cloudy" }, { 0x3, "Tungsten" },
        { 0x4, "Fluorescent" }, { 0x5, "Flash" }, { 0x6, "Custom" }, { 0x8, "Shade" }, { 0x9, "ColorTemp" }
    };

    private static readonly Dictionary<uint, string> AeModeMap = new() {
        { 0x00, "P" }, { 0x01, "Tv" }, { 0x02, "Av" }, { 0x03, "M" }, { 0x37, "Fv" },
        { 0x04, "Bulb" }, { 0x05, "A-DEP" }, { 0x06, "DEP" }, { 0x07, "C1" }, { 0x08, "Lock" },
        { 0x09, "GreenMode" }, { 0x0A, "Night Portrait" }, { 0x0B, "Sports" }, { 0x0C, "Portrait" },
        { 0x0D, "Landscape" }, { 0x0E, "Close-up" }, { 0x0F, "No Strobo" }, { 0x10, "C2" }, { 0x11, "C3" },
        { 0x13, "Creative Auto" }, { 0x14, "Movies" }, { 0x15, "Photo In Movie" }, { 0x16, "Scene Intelligent Auto" },
        { 0x17, "Handheld Night Scene" }, { 0x18, "HDR Backlight Control" }, { 0x19, "SCN" }, { 0x1A, "Kids" },
        { 0x1B, "Food" }, { 0x1C, "Candlelight" }, { 0x1D, "Creative filters" }, { 0x1E, "Grainy B/W" },
        { 0x1F, "Soft focus" }, { 0x20, "Toy camera effect" }, { 0x21, "Fish-eye effect" }, { 0x22, "Water painting effect" },
        { 0x23, "Miniature effect" }, { 0x24, "HDR art standard" }, { 0x25, "HDR art vivid" }, { 0x26, "HDR art bold" },
        { 0x27, "HDR art embossed" }, { 0x28, "Dream" }, { 0x29, "Old Movies" }, { 0x2A, "Memory" },
        { 0x2B, "Dramatic B&W" }, { 0x2C, "Miniature effect movie" }, { 0x2D, "Panning" }, { 0x2E, "Group Photo" },
        { 0x31, "HDR Movie" }, { 0x32, "Self Portrait" }, { 0x33, "Plus Movie Auto" }, { 0x34, "Smooth skin" },
        { 0x35, "Panorama" }, { 0x36, "Silent Mode" }, { 0x38, "Art bold effect" }, { 0x39, "Fireworks" },
        { 0x3A, "Star portrait" }, { 0x3B, "Star nightscape" }, { 0x3C, "Star trails" }, { 0x3D, "Star time-lapse movie" },
        { 0x3E, "Background blur" }, { 0xFFFFFFFF, "unknown" }
    };

    private static readonly Dictionary<uint, string> DriveModeMap = new() {
        { 0x0, "Single shooting" }, { 0x1, "Medium speed continuous" }, { 0x4, "High speed continuous" },
        { 0x5, "Low speed continuous" }, { 0x6, "Single Silent(Soft) shooting" }, { 0x7, "Self-timer:Continuous" },
        { 0x10, "Self-timer:10 sec" }, { 0x11, "Self-timer:2 sec" }, { 0x12, "High speed continuous +" },
        { 0x13, "Silent single shooting" }, { 0x14, "Silent(Soft) contin shooting" }, { 0x15, "Silent HS continuous" },
        { 0x16, "Silent(Soft) LS continuous" }
    };

    private static readonly Dictionary<uint, string> MeteringModeMap = new() {
        { 0x1, "Spot metering" }, { 0x3, "Evaluative metering" }, { 0x4, "Partial metering" },
        { 0x5, "Center-weighted average" }, { 0xFFFFFFFF, "unknown" }
    };

    private static readonly Dictionary<uint, string> AfModeMap = new() {
        { 0x0, "One-Shot AF" }, { 0x1, "AI Servo AF" }, { 0x2, "AI Focus AF" }, { 0x3, "Manual Focus" }, { 0xFFFFFFFF, "unknown" }
    };

    /// <summary>
    /// Both positive and negative steps are plain table entries; the display never computes an
    /// offset from the raw value.
    /// </summary>
    private static readonly Dictionary<uint, string> ExposureCompMap = new() {
        { 0x28, "+5" }, { 0x25, "+4 2/3" }, { 0x24, "+4 1/2" }, { 0x23, "+4 1/3" }, { 0x20, "+4" },
        { 0x1D, "+3 2/3" }, { 0x1C, "+3 1/2" }, { 0x1B, "+3 1/3" }, { 0x18, "+3" }, { 0x15, "+2 2/3" },
        { 0x14, "+2 1/2" }, { 0x13, "+2 1/3" }, { 0x10, "+2" }, { 0x0D, "+1 2/3" }, { 0x0C, "+1 1/2" },
        { 0x0B, "+1 1/3" }, { 0x08, "+1" }, { 0x05, "+2/3" }, { 0x04, "+1/2" }, { 0x03, "+1/3" },
        { 0x00, "0" }, { 0xFD, "-1/3" }, { 0xFC, "-1/2" }, { 0xFB, "-2/3" }, { 0xF8, "-1" },
        { 0xF5, "-1 1/3" }, { 0xF4, "-1 1/2" }, { 0xF3, "-1 2/3" }, { 0xF0, "-2" }, { 0xED, "-2 1/3" },
        { 0xEC, "-2 1/2" }, { 0xEB, "-2 2/3" }, { 0xE8, "-3" }, { 0xE5, "-3 1/3" }, { 0xE4, "-3 1/2" },
        { 0xE3, "-3 2/3" }, { 0xE0, "-4" }, { 0xDD, "-4 1/3" }, { 0xDC, "-4 1/2" }, { 0xDB, "-4 2/3" },
        { 0xD8, "-5" }, { 0xFFFFFFFF, "unknown" }
    };

    /// <summary>
    /// Matched only as whole 32-bit values; a value that isn't listed displays in hex form.
    /// </summary>
    private static readonly Dictionary<uint, string> ImageQualityMap = new() {
        { 0x0010FF0F, "Large Jpeg" }, { 0x0110FF0F, "Middle Jpeg" }, { 0x0510FF0F, "Middle1 Jpeg" },
        { 0x0513FF0F, "Middle1 Fine Jpeg" }, { 0x0512FF0F, "Middle1 Normal Jpeg" }, { 0x0610FF0F, "Middle2 Jpeg" },
        { 0x0613FF0F, "Middle2 Fine Jpeg" }, { 0x0612FF0F, "Middle2 Normal Jpeg" }, { 0x0210FF0F, "Small Jpeg" },
        { 0x0E10FF0F, "Small1 Jpeg" }, { 0x0F10FF0F, "Small2 Jpeg" }, { 0x0013FF0F, "Large Fine Jpeg" },
        { 0x0012FF0F, "Large Normal Jpeg" }, { 0x0113FF0F, "Middle Fine Jpeg" }, { 0x0112FF0F, "Middle Normal Jpeg" },
        { 0x0213FF0F, "Small Fine Jpeg" }, { 0x0212FF0F, "Small Normal Jpeg" }, { 0x0E13FF0F, "Small1 Fine Jpeg" },
        { 0x0E12FF0F, "Small1 Normal Jpeg" }, { 0x0F13FF0F, "Small2 Fine Jpeg" }, { 0x1013FF0F, "Small3 Fine Jpeg" },
        { 0x0064FF0F, "RAW" }, { 0x00640013, "RAW + Large Fine Jpeg" }, { 0x00640012, "RAW + Large Normal Jpeg" },
        { 0x00640113, "RAW + Middle Fine Jpeg" }, { 0x00640112, "RAW + Middle Normal Jpeg" },
        { 0x00640213, "RAW + Small Fine Jpeg" }, { 0x00640212, "RAW + Small Normal Jpeg" },
        { 0x00640E13, "RAW + Small1 Fine Jpeg" }, { 0x00640E12, "RAW + Small1 Normal Jpeg" },
        { 0x00640F13, "RAW + Small2 Jpeg" }, { 0x00641013, "RAW + Small3 Jpeg" },
        { 0x00640010, "RAW + Large Jpeg" }, { 0x00640110, "RAW + Middle Jpeg" }, { 0x00640510, "RAW + Middle1 Jpeg" },
        { 0x00640513, "RAW + Middle1 Fine Jpeg" }, { 0x00640512, "RAW + Middle1 Normal Jpeg" },
        { 0x00640610, "RAW + Middle2 Jpeg" }, { 0x00640613, "RAW + Middle2 Fine Jpeg" }, { 0x00640612, "RAW + Middle2 Normal Jpeg" },
        { 0x00640210, "RAW + Small Jpeg" }, { 0x00640E10, "RAW + Small1 Jpeg" }, { 0x00640F10, "RAW + Small2 Jpeg" },
        { 0x0164FF0F, "MRAW" }, { 0x01640013, "MRAW + Large Fine Jpeg" }, { 0x01640012, "MRAW + Large Normal Jpeg" },
        { 0x01640113, "MRAW + Middle Fine Jpeg" }, { 0x01640112, "MRAW + Middle Normal Jpeg" },
        { 0x01640213, "MRAW + Small Fine Jpeg" }, { 0x01640212, "MRAW + Small Normal Jpeg" },
        { 0x01640E13, "MRAW + Small1 Fine Jpeg" }, { 0x01640E12, "MRAW + Small1 Normal Jpeg" },
        { 0x01640F13, "MRAW + Small2 Jpeg" }, { 0x01641013, "MRAW + Small3 Jpeg" },
        { 0x01640010, "MRAW + Large Jpeg" }, { 0x01640510, "MRAW + Middle1 Jpeg" }, { 0x01640513, "MRAW + Middle1 Fine Jpeg" },
        { 0x01640512, "MRAW + Middle1 Normal Jpeg" }, { 0x01640610, "MRAW + Middle2 Jpeg" },
        { 0x01640613, "MRAW + Middle2 Fine Jpeg" }, { 0x01640612, "MRAW + Middle2 Normal Jpeg" },
        { 0x01640210, "MRAW + Small Jpeg" }, { 0x0264FF0F, "SRAW" }, { 0x02640013, "SRAW + Large Fine Jpeg" },
        { 0x02640012, "SRAW + Large Normal Jpeg" }, { 0x02640113, "SRAW + Middle Fine Jpeg" },
        { 0x02640112, "SRAW + Middle Normal Jpeg" }, { 0x02640213, "SRAW + Small Fine Jpeg" },
        { 0x02640212, "SRAW + Small Normal Jpeg" }, { 0x02640E13, "SRAW + Small1 Fine Jpeg" },
        { 0x02640E12, "SRAW + Small1 Normal Jpeg" }, { 0x02640F13, "SRAW + Small2 Jpeg" },
        { 0x02641013, "SRAW + Small3 Jpeg" }, { 0x02640010, "SRAW + Large Jpeg" },
        { 0x02640510, "SRAW + Middle1 Jpeg" }, { 0x02640513, "SRAW + Middle1 Fine Jpeg" },
        { 0x02640512, "SRAW + Middle1 Normal Jpeg" }, { 0x02640610, "SRAW + Middle2 Jpeg" },
        { 0x02640613, "SRAW + Middle2 Fine Jpeg" }, { 0x02640612, "SRAW + Middle2 Normal Jpeg" },
        { 0x02640210, "SRAW + Small Jpeg" }, { 0x0063FF0F, "CRAW" }, { 0x00630010, "CRAW + Large Jpeg" },
        { 0x00630013, "CRAW + Large Fine Jpeg" }, { 0x00630012, "CRAW + Large Normal Jpeg" }
    };

    private static readonly Dictionary<uint, string> PictureStyleMap = new() {
        { 0x81, "Standard" }, { 0x82, "Portrait" }, { 0x83, "Landscape" }, { 0x84, "Neutral" },
        { 0x85, "Faithful" }, { 0x86, "Monochrome" }, { 0x87, "Auto" }, { 0x88, "FineDetail" },
        { 0x21, "User Def. 1" }, { 0x22, "User Def. 2" }, { 0x23, "User Def. 3" }, { 0x41, "PC1" }, { 0x42, "PC2" }, { 0x43, "PC3" }
    };

    /// <summary>
    /// Used by SendSettingsUpdate, GetSettings and SetSetting under the "aspect" name together with
    /// PropIdAspect.
    /// </summary>
    private static readonly Dictionary<uint, string> AspectMap = new() {
        { 0x0, "Full-frame" }, { 0x1, "1:1" }, { 0x2, "4:3" }, { 0x7, "16:9" }, { 0xD, "1.6x Crop" }
    };

    // ==================== HELPERS ====================

    private string MapIsoToString(uint val) => IsoMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    /// <summary>
    /// Each map helper falls back to the hex form of values not in its table. 0x99 is absent from
    /// IsoMap, so it shows as "0x99". SetSetting cannot take that form back, because it matches
    /// labels only.
    /// </summary>
    private string MapAvToString(uint val) => AvMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapTvToString(uint val) => TvMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapWbToString(uint val) => WbMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapAeModeToString(uint val) => AeModeMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapDriveModeToString(uint val) => DriveModeMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapMeteringModeToString(uint val) => MeteringModeMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapAfModeToString(uint val) => AfModeMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapExposureCompToString(uint val) => ExposureCompMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapImageQualityToString(uint val) => ImageQualityMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapPictureStyleToString(uint val) => PictureStyleMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";
    private string MapAspectToString(uint val) => AspectMap.TryGetValue(val, out var s) ? s : $"0x{val:X}";

    // ==================== EVENTS & CLEANUP ====================

    /// <summary>
    /// Callback that receives every event raised by the camera manager.
    /// </summary>
    public Action<object>? OnEvent;

    /// <summary>
    /// Wraps every event as an anonymous object with type and payload members and raises it on the
    /// calling thread: mostly the camera thread, but the live view thread for frame updates and
    /// shared memory errors. With no subscriber the event is dropped.
    /// </summary>
    private void SendEvent(string type, object? payload)
    {
        OnEvent?.Invoke(new { type, payload });
    }

    /// <summary>
    /// Terminate the EDSDK.
    /// </summary>
    public void TerminateSDK()
    {
        // Dispatched like every other SDK call; Reconnect closes the session before calling this
        // and initializes the SDK again afterwards.
        Execute(() => {
            EDSDK.EdsTerminateSDK();
        });
    }
}
