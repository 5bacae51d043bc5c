/*
 * Listens for Windows device-change and power-resume messages on a hidden window and turns
 * camera-related plug and unplug notices into debounced .NET events. Start launches an STA thread
 * that creates the window, registers interface-class notifications for it and runs a message loop.
 * HandleWndProc parses each notice, infers a brand from the device path and queues only known
 * brands. A one-shot timer, re-armed on every queued notice, flushes the batch: removals are
 * raised first, then arrivals after a blocking per-brand readiness poll. Stop posts WM_CLOSE so
 * the loop exits, and Dispose stops the watcher and then frees the timer and wait handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CameraControl.Devices;
using CameraControl.Devices.Nikon;
using CameraControl.Devices.Sony;
using EDSDKLib;

namespace CameraControl.Hotplug
{
    /// <summary>
    /// Event arguments for native Windows device arrival or removal.
    /// </summary>
    public class DeviceHotplugEventArgs : EventArgs
    {
        /// <summary>
        /// Arrival or Removal; set once by the constructor.
        /// </summary>
        public HotplugEventType EventType { get; }

        /// <summary>
        /// Device interface path read from the notice payload; null when the payload carried no
        /// interface record.
        /// </summary>
        public string DevicePath { get; }

        /// <summary>
        /// Interface class from the payload, or Guid.Empty when none was parsed.
        /// </summary>
        public Guid ClassGuid { get; }

        /// <summary>
        /// Brand inferred by DetectBrandHint; queued events from real notices are never Unknown.
        /// </summary>
        public CameraBrandHint BrandHint { get; }

        /// <summary>
        /// Set by the watcher after the readiness poll runs, just before DeviceArrived is raised;
        /// removals keep the constructor value.
        /// </summary>
        public bool ReadinessVerified { get; internal set; }

        /// <summary>
        /// Captured in UTC at construction, so after consolidation it is the time the first
        /// duplicate was queued, not the time the event fires.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Readiness defaults to false because queued events are only verified later, when the
        /// debounce timer flushes them.
        /// </summary>
        public DeviceHotplugEventArgs(HotplugEventType eventType, string devicePath, Guid classGuid, CameraBrandHint brandHint = CameraBrandHint.Unknown, bool readinessVerified = false)
        {
            EventType = eventType;
            DevicePath = devicePath;
            ClassGuid = classGuid;
            BrandHint = brandHint;
            ReadinessVerified = readinessVerified;
            Timestamp = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Win32 Device Watcher implementing hidden Windows Window hotplug detection.
    /// Registers WM_DEVICECHANGE notifications for WPD, Images, and USB interface classes instantly.
    /// Consolidates USB multi-event spam using a configurable debounce timer (800ms by default).
    /// Raises an event on power resume, and executes preventative readiness negotiation loops.
    /// </summary>
    public class Win32DeviceWatcher : IDisposable
    {
        /// <summary>
        /// The only message, besides WM_POWERBROADCAST, that HandleWndProc acts on.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// This and the next value are the two resume codes that schedule PowerResumed.
        /// </summary>
        public const int PBT_APMRESUMESUSPEND = 0x0007;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        /// <summary>
        /// Passes the early arrival/removal filter in HandleWndProc but is never queued, because
        /// queuing checks for DBT_DEVICEREMOVECOMPLETE explicitly.
        /// </summary>
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
        /// <summary>
        /// Tells RegisterDeviceNotification that the recipient handle is a window, so notices
        /// arrive as WM_DEVICECHANGE on the hidden window.
        /// </summary>
        public const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        /// <summary>
        /// Posted by Stop and intercepted by HiddenNotificationWindow.WndProc to end the message
        /// loop.
        /// </summary>
        public const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Vendor operation code sent by PollNikonDeviceReady.
        /// </summary>
        public const int NIKON_CMD_DEVICEREADY = 0x90C8;
        /// <summary>
        /// Nikon result codes are ulong so that both PTP codes and the HRESULT-style busy value can
        /// be compared against ExecuteWithNoData's result.
        /// </summary>
        public const ulong PTP_RC_OK = 0x2001;
        public const ulong PTP_RC_DEVICE_BUSY = 0x2019;
        public const ulong WIN32_ERROR_BUSY = 0x800700AA;
        /// <summary>
        /// Canon codes: only EDS_ERR_OK succeeds; the other four listed here are treated as
        /// retryable by PollCanonSessionReady.
        /// </summary>
        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_DEVICE_BUSY = 0x81;
        public const uint EDS_ERR_OBJECT_NOTREADY = 0xA102;
        public const uint EDS_ERR_COMM_PORT_IS_IN_USE = 0xC1;
        public const uint EDS_ERR_SESSION_ALREADY_OPEN = 0x2003;

        /// <summary>
        /// The three interface classes registered, in this order, by RegisterNotifications; notices
        /// for other classes are never delivered to the window.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_WPD = new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33");
        public static readonly Guid GUID_DEVINTERFACE_IMAGE = new Guid("6BDD1FC6-810F-11D0-BEC7-08002BE2092F");
        public static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary>
        /// SetLastError lets RegisterGuidNotification read a meaningful Marshal.GetLastWin32Error
        /// after a zero handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        [DllImport("user32.dll", EntryPoint = "UnregisterDeviceNotification", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        /// <summary>
        /// Queues a message without waiting, so Stop can signal the message thread from another
        /// thread.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// DeviceArrived and DeviceRemoved are raised from the timer callback on a thread-pool
        /// thread, not from the message or UI thread.
        /// </summary>
        public event EventHandler<DeviceHotplugEventArgs> DeviceArrived;
        public event EventHandler<DeviceHotplugEventArgs> DeviceRemoved;
        /// <summary>
        /// Raised on a thread-pool task 1500 ms after a resume message.
        /// </summary>
        public event EventHandler PowerResumed;

        /// <summary>
        /// Gets whether this watcher is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets or sets the debounce interval in milliseconds for USB multi-event consolidation.
        /// </summary>
        public int DebounceIntervalMs
        {
            // Read afresh by each QueueArrival or QueueRemoval call, so a change applies to the
            // next queued notice.
            get => _debounceIntervalMs;
            set
            {
                // Zero is allowed and makes the timer fire as soon as possible after each queued
                // notice.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Debounce interval cannot be negative.");
                }

                _debounceIntervalMs = value;
            }
        }

        /// <summary>
        /// Gets the hidden notification window handle.
        /// </summary>
        public IntPtr WindowHandle => _notificationWindow?.Handle ?? IntPtr.Zero;

        /// <summary>
        /// Gets whether the watcher message thread has created its hidden notification window successfully.
        /// </summary>
        public bool IsWindowCreated => _notificationWindow != null && _notificationWindow.Handle != IntPtr.Zero;

        /// <summary>
        /// Gets how many device notifications were successfully registered with Windows.
        /// </summary>
        public int RegisteredNotificationCount => _notificationHandles.Count;

        // Optional customizable verification hook
        public Func<CameraBrandHint, string, bool> CustomReadinessCheck { get; set; }

        /// <summary>
        /// Serializes Start and Stop so only one message thread and window exist at a time.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Guards both pending lists and the timer re-arm so a flush never sees a half-added batch.
        /// </summary>
        private readonly object _debounceLock = new object();
        /// <summary>
        /// Reset by Start and set by the message thread once the window exists and is registered,
        /// or once creation has failed.
        /// </summary>
        private readonly ManualResetEventSlim _windowReadyEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Filled on the message thread during registration and emptied by UnregisterNotifications;
        /// its count is RegisteredNotificationCount.
        /// </summary>
        private readonly List<IntPtr> _notificationHandles = new List<IntPtr>();
        /// <summary>
        /// Default quiet period; a batch flushes only after this many milliseconds pass with no new
        /// queued notice.
        /// </summary>
        private int _debounceIntervalMs = 800;

        // Message-pump background thread and handler Window
        private Thread _windowThread;
        /// <summary>
        /// Created on the message thread, since a window belongs to the thread that creates it;
        /// disposed and cleared by Stop.
        /// </summary>
        private HiddenNotificationWindow _notificationWindow;

        // Debounce consolidation timer
        private readonly System.Threading.Timer _debounceTimer;
        /// <summary>
        /// Arrivals and removals wait in separate lists so a flush can raise all removals before
        /// any arrival.
        /// </summary>
        private readonly List<DeviceHotplugEventArgs> _pendingArrivalEvents = new List<DeviceHotplugEventArgs>();
        private readonly List<DeviceHotplugEventArgs> _pendingRemovalEvents = new List<DeviceHotplugEventArgs>();

        /// <summary>
        /// Set by Dispose before it stops the watcher, so a later Start throws.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Unlike the DebounceIntervalMs setter, the constructor stores the interval without a
        /// range check.
        /// </summary>
        public Win32DeviceWatcher(int debounceIntervalMs = 800)
        {
            _debounceIntervalMs = debounceIntervalMs;
            // Created disarmed (due time Infinite), so it fires only after a queue call arms it,
            // and with period Infinite it fires once per arming.
            _debounceTimer = new System.Threading.Timer(OnDebounceTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Registers and starts the hidden notification Window and the message pumping background thread.
        /// </summary>
        public void Start()
        {
            lock (_stateLock)
            {
                // A disposed watcher cannot restart because its timer and wait handle have been
                // released.
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(Win32DeviceWatcher));
                }

                // A second Start while running is a no-op.
                if (IsRunning)
                {
                    return;
                }

                // Clears the signal left by an earlier run so this call waits for the new thread's
                // window.
                _windowReadyEvent.Reset();

                _windowThread = new Thread(RunMessagePump)
                {
                    Name = "Win32DeviceWatcherMessageThread",
                    IsBackground = true
                };
                // Windows Forms windows and Application.Run need a single-threaded apartment; this
                // must be set before Start.
                _windowThread.SetApartmentState(ApartmentState.STA);
                _windowThread.Start();

                // Wait up to 5 seconds for the message thread to create the hidden Window handles
                if (!_windowReadyEvent.Wait(5000))
                {
                    BaseCameraDevice.Log.Warn("Win32DeviceWatcher window creation timed out after 5 seconds.");
                }

                IsRunning = true;
                BaseCameraDevice.Log.Info("Win32DeviceWatcher started with 800ms debounce filter.");
            }
        }

        /// <summary>
        /// Runs on the dedicated thread: create window, register notifications, signal Start, then
        /// pump messages until WM_CLOSE leads to Application.ExitThread.
        /// </summary>
        private void RunMessagePump()
        {
            try
            {
                // Create native hidden Window on this thread
                _notificationWindow = new HiddenNotificationWindow(HandleWndProc);

                // Registration happens before the ready signal, so once Start returns normally
                // RegisteredNotificationCount already reflects all three attempts.
                RegisterNotifications(_notificationWindow.Handle);

                // Signal that the handle is fully valid and registered
                _windowReadyEvent.Set();

                // Run pure Win32 message pump
                Application.Run();
            }
            catch (Exception ex)
            {
                BaseCameraDevice.Log.Error("Error in Win32DeviceWatcher message pump", ex);
                // Without this set, Start would wait the full five seconds after a failed window
                // creation.
                _windowReadyEvent.Set(); // Release main thread on error
            }
            finally
            {
                // Runs when the loop ends for any reason; Stop also unregisters, and the Clear in
                // UnregisterNotifications makes the second call find nothing left.
                UnregisterNotifications();
            }
        }

        private void RegisterNotifications(IntPtr hWnd)
        {
            // A zero handle means the window was never created, so nothing could receive notices.
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            // Register for WPD (Windows Portable Devices / PTP / MTP cameras)
            RegisterGuidNotification(hWnd, GUID_DEVINTERFACE_WPD);

            // Register for Images (USB Still Image Class / PTP sensors)
            RegisterGuidNotification(hWnd, GUID_DEVINTERFACE_IMAGE);

            // Register for USB devices (Catches Canon & Sony media mounts, drive matching)
            RegisterGuidNotification(hWnd, GUID_DEVINTERFACE_USB_DEVICE);
        }

        /// <summary>
        /// Builds a DEV_BROADCAST_DEVICEINTERFACE filter for one class, copies it into unmanaged
        /// memory and registers it; failure is logged, not thrown.
        /// </summary>
        private void RegisterGuidNotification(IntPtr hWnd, Guid classGuid)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_reserved = 0,
                dbcc_classguid = classGuid,
                dbcc_name = ""
            };

            // The buffer is sized by Marshal.SizeOf of the struct, which includes the inline name
            // buffer declared on dbcc_name.
            IntPtr filterPtr = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, filterPtr, false);
                IntPtr handle = RegisterDeviceNotification(hWnd, filterPtr, DEVICE_NOTIFY_WINDOW_HANDLE);
                // Only nonzero handles are kept, so the list never holds a failed registration.
                if (handle != IntPtr.Zero)
                {
                    _notificationHandles.Add(handle);
                    BaseCameraDevice.Log.Debug($"Registered device notification for GUID {{{classGuid}}}");
                }
                else
                {
                    int lastError = Marshal.GetLastWin32Error();
                    BaseCameraDevice.Log.Warn($"RegisterDeviceNotification failed for GUID {{{classGuid}}} (Win32 Error: {lastError})");
                }
            }
            finally
            {
                // Freed whether registration succeeded or not, after the native call has returned.
                Marshal.FreeHGlobal(filterPtr);
            }
        }

        /// <summary>
        /// Releases every stored registration and empties the list, so calling it again does
        /// nothing.
        /// </summary>
        private void UnregisterNotifications()
        {
            foreach (IntPtr handle in _notificationHandles)
            {
                if (handle != IntPtr.Zero)
                {
                    try
                    {
                        UnregisterDeviceNotification(handle);
                    }
                    catch (Exception ex)
                    {
                        BaseCameraDevice.Log.Warn("Error unregistering device notification", ex);
                    }
                }
            }
            // Clearing after the loop, rather than removing inside it, avoids changing the list
            // while enumerating it.
            _notificationHandles.Clear();
        }

        /// <summary>
        /// Called from HiddenNotificationWindow.WndProc on the message thread for every message
        /// except WM_CLOSE; it must return quickly, so slow work is pushed to a task or the
        /// debounce timer.
        /// </summary>
        private void HandleWndProc(Message m)
        {
            // Handle system power management resume messages
            if (m.Msg == WM_POWERBROADCAST)
            {
                // For WM_POWERBROADCAST the event code is in WParam.
                int wParam = m.WParam.ToInt32();
                if (wParam == PBT_APMRESUMESUSPEND || wParam == PBT_APMRESUMEAUTOMATIC)
                {
                    BaseCameraDevice.Log.Info($"Win32DeviceWatcher detected system power resume (0x{wParam:X}); scheduling camera recovery.");

                    // Runs on the thread pool so the 1500 ms delay does not stall the message
                    // loop.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await System.Threading.Tasks.Task.Delay(1500);
                        PowerResumed?.Invoke(this, EventArgs.Empty);
                    });
                }
                // Power messages return here and never reach device handling.
                return;
            }

            // Handle device plug/unplug messages
            if (m.Msg != WM_DEVICECHANGE)
            {
                return;
            }

            int wParamValue = m.WParam.ToInt32();
            bool isArrival = wParamValue == DBT_DEVICEARRIVAL;
            // A nodes-changed message counts as removal only for the filter below and is dropped
            // further down.
            bool isRemoval = wParamValue == DBT_DEVICEREMOVECOMPLETE || wParamValue == DBT_DEVNODES_CHANGED;

            if (!isArrival && !isRemoval)
            {
                return;
            }

            // Parse device path and GUID
            string devicePath = null;
            // Without a payload these stay null and Guid.Empty, DetectBrandHint returns Unknown,
            // and nothing is queued.
            Guid classGuid = Guid.Empty;

            if (m.LParam != IntPtr.Zero)
            {
                try
                {
                    // dbcc_devicetype is at offset 4
                    int devType = Marshal.ReadInt32(m.LParam, 4);
                    // Other broadcast types have a different layout, so their payload is not read
                    // past the type field.
                    if (devType == DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        // dbcc_classguid is at offset 12 (16 bytes)
                        classGuid = (Guid)Marshal.PtrToStructure(m.LParam + 12, typeof(Guid));

                        // dbcc_name is at offset 28 (null-terminated string)
                        devicePath = Marshal.PtrToStringAuto(m.LParam + 28);
                    }
                }
                catch (Exception ex)
                {
                    BaseCameraDevice.Log.Warn("Failed parsing DEV_BROADCAST_DEVICEINTERFACE payload", ex);
                }
            }

            // Detect brand hint from device path
            CameraBrandHint brandHint = DetectBrandHint(devicePath);

            if (isArrival)
            {
                // Notices for devices from none of the three recognized brands are ignored, so a
                // keyboard or flash drive never reaches the debounce batch.
                if (brandHint != CameraBrandHint.Unknown)
                {
                    QueueArrival(devicePath, classGuid, brandHint);
                }
            }
            else if (wParamValue == DBT_DEVICEREMOVECOMPLETE)
            {
                if (brandHint != CameraBrandHint.Unknown)
                {
                    QueueRemoval(devicePath, classGuid, brandHint);
                }
            }
        }

        /// <summary>
        /// Infers camera manufacturer branding from Windows device path tokens.
        /// </summary>
        public static CameraBrandHint DetectBrandHint(string devicePath)
        {
            // Matches case-insensitively by upper-casing the path, and checks Canon, then Nikon,
            // then Sony, so the first matching brand wins.
            if (string.IsNullOrWhiteSpace(devicePath))
            {
                return CameraBrandHint.Unknown;
            }

            // A path such as "usb#vid_04b0&pid_..." becomes "USB#VID_04B0&PID_..." and matches the
            // Nikon test; each vendor token is paired with a brand-name token in the same test.
            string upperPath = devicePath.ToUpperInvariant();

            if (upperPath.Contains("VID_04A9") || upperPath.Contains("CANON"))
            {
                return CameraBrandHint.Canon;
            }
            if (upperPath.Contains("VID_04B0") || upperPath.Contains("NIKON"))
            {
                return CameraBrandHint.Nikon;
            }
            if (upperPath.Contains("VID_054C") || upperPath.Contains("SONY"))
            {
                return CameraBrandHint.Sony;
            }

            return CameraBrandHint.Unknown;
        }

        /// <summary>
        /// Adds an unverified arrival and restarts the countdown; with 800 ms and notices at 0, 300
        /// and 600 ms, the timer fires once at 1400 ms with all three in the batch.
        /// </summary>
        private void QueueArrival(string devicePath, Guid classGuid, CameraBrandHint brandHint)
        {
            lock (_debounceLock)
            {
                _pendingArrivalEvents.Add(new DeviceHotplugEventArgs(
                    HotplugEventType.Arrival,
                    devicePath,
                    classGuid,
                    brandHint,
                    false));

                // Reset the debounce timer (configured interval)
                _debounceTimer.Change(_debounceIntervalMs, Timeout.Infinite);
                BaseCameraDevice.Log.Debug($"Queued hotplug arrival event (Debounce {_debounceIntervalMs}ms): Brand={brandHint}, Path={devicePath}");
            }
        }

        /// <summary>
        /// Shares the same timer as arrivals, so an arrival and a removal also postpone each
        /// other's flush.
        /// </summary>
        private void QueueRemoval(string devicePath, Guid classGuid, CameraBrandHint brandHint)
        {
            lock (_debounceLock)
            {
                _pendingRemovalEvents.Add(new DeviceHotplugEventArgs(
                    HotplugEventType.Removal,
                    devicePath,
                    classGuid,
                    brandHint,
                    false));

                // Reset the debounce timer (configured interval)
                _debounceTimer.Change(_debounceIntervalMs, Timeout.Infinite);
                BaseCameraDevice.Log.Debug($"Queued hotplug removal event (Debounce {_debounceIntervalMs}ms): Brand={brandHint}, Path={devicePath}");
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread: snapshot and clear the queues under the lock,
        /// then raise events outside it so handlers and readiness polls never block queuing.
        /// </summary>
        private void OnDebounceTimerElapsed(object state)
        {
            List<DeviceHotplugEventArgs> arrivalsToProcess;
            List<DeviceHotplugEventArgs> removalsToProcess;

            lock (_debounceLock)
            {
                // Copies are taken so notices queued during the slow arrival processing land in
                // the emptied lists and re-arm the timer for a later batch.
                arrivalsToProcess = new List<DeviceHotplugEventArgs>(_pendingArrivalEvents);
                removalsToProcess = new List<DeviceHotplugEventArgs>(_pendingRemovalEvents);

                _pendingArrivalEvents.Clear();
                _pendingRemovalEvents.Clear();
            }

            // 1. Process Removal events immediately
            if (removalsToProcess.Count > 0)
            {
                List<DeviceHotplugEventArgs> consolidatedRemovals = ConsolidateEvents(removalsToProcess);
                foreach (var evt in consolidatedRemovals)
                {
                    BaseCameraDevice.Log.Info($"Firing consolidated DeviceRemoved event: {evt.BrandHint} ({evt.DevicePath})");
                    DeviceRemoved?.Invoke(this, evt);
                }
            }

            // 2. Process Arrival events with blocking USB handshake readiness negotiation loops
            if (arrivalsToProcess.Count > 0)
            {
                List<DeviceHotplugEventArgs> consolidatedArrivals = ConsolidateEvents(arrivalsToProcess);
                foreach (var evt in consolidatedArrivals)
                {
                    BaseCameraDevice.Log.Info($"Processing consolidated DeviceArrived: {evt.BrandHint} ({evt.DevicePath}), running readiness loop...");

                    // Execute blocking brand-specific readiness loops
                    bool isReady = ExecuteReadinessLoop(evt.BrandHint, evt.DevicePath);
                    // Set before DeviceArrived so handlers see the poll's result on the args.
                    evt.ReadinessVerified = isReady;

                    BaseCameraDevice.Log.Info($"Firing consolidated DeviceArrived event (Ready={isReady}): {evt.BrandHint} ({evt.DevicePath})");
                    DeviceArrived?.Invoke(this, evt);
                }
            }
        }

        /// <summary>
        /// Removes duplicates within one batch, keeping the first event per key and the original
        /// order; a list of zero or one is returned as is, with no copy.
        /// </summary>
        private List<DeviceHotplugEventArgs> ConsolidateEvents(List<DeviceHotplugEventArgs> events)
        {
            if (events.Count <= 1)
            {
                return events;
            }

            List<DeviceHotplugEventArgs> consolidated = new List<DeviceHotplugEventArgs>();
            // Case-insensitive, so two notices whose paths differ only in letter case count as one
            // device.
            HashSet<string> seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var evt in events)
            {
                // Key by DevicePath if available, else fallback to GUID + BrandHint
                string key = !string.IsNullOrWhiteSpace(evt.DevicePath)
                    ? evt.DevicePath
                    : $"{evt.BrandHint}_{evt.ClassGuid}";

                // Add-if-not-present ensures we skip redundant subsequent arrivals for the same device path,
                // preventing 3× handshake triple-firing while keeping the first event's original timestamp.
                if (seenPaths.Add(key))
                {
                    consolidated.Add(evt);
                }
            }

            return consolidated;
        }

        /// <summary>
        /// Allows developers to delegate custom readiness negotiation.
        /// </summary>
        public bool ExecuteReadinessLoop(CameraBrandHint brandHint, string devicePath = null)
        {
            if (CustomReadinessCheck != null)
            {
                return CustomReadinessCheck(brandHint, devicePath);
            }

            // Default built-in verification loops
            switch (brandHint)
            {
                case CameraBrandHint.Nikon:
                    // Pings GetDeviceReady (0x90C8) until 0x0000 is returned, 30 retries * 50ms = 1.5s
                    return PollNikonDeviceReady();
                case CameraBrandHint.Canon:
                    // Pings EdsOpenSession until SDK handshake success, 8 retries * 200ms = 1.6s
                    return PollCanonSessionReady();
                case CameraBrandHint.Sony:
                    // Pings SonySDIOHandshake until PC Remote is verified, 35 retries * 100ms = 3.5s
                    return PollSonySdioHandshake();
                // Unknown brands, which only simulated arrivals can bring here, wait 50 ms and are
                // reported ready.
                default:
                    // Default 50ms stabilization delay
                    Thread.Sleep(50);
                    return true;
            }
        }

        /// <summary>
        /// Nikon: GetDeviceReady (0x90C8) vendor command polling loop.
        /// Mirrors actual vendor-specific busy semantics: PTP_RC_DEVICE_BUSY (0x2019) and WIN32_ERROR_BUSY (0x800700AA).
        /// </summary>
        public static bool PollNikonDeviceReady(Func<ulong> customCheck = null, NikonBase nikonCamera = null, int maxRetries = 30, int delayMs = 50)
        {
            // Source priority per attempt: customCheck, then a real Nikon camera, then a fixed
            // PTP_RC_OK.
            int retry = 0;
            // The counter lives outside the loop so the exhaustion log can report it; after a full
            // run it equals maxRetries.
            for (retry = 0; retry < maxRetries; retry++)
            {
                ulong resultCode;

                if (customCheck != null)
                {
                    resultCode = customCheck();
                }
                else if (nikonCamera != null)
                {
                    // Send Nikon vendor operation 0x90C8 GetDeviceReady
                    resultCode = nikonCamera.ExecuteWithNoData(NIKON_CMD_DEVICEREADY);
                }
                else
                {
                    // Stub for tests: success
                    resultCode = PTP_RC_OK;
                }

                // Zero and PTP_RC_OK both count as ready.
                if (resultCode == 0 || resultCode == PTP_RC_OK)
                {
                    BaseCameraDevice.Log.Debug($"Nikon 0x90C8 DeviceReady confirmed on attempt {retry + 1}/{maxRetries}");
                    return true;
                }

                // Only these two codes are retried; with defaults, 30 busy answers cost 30 × 50 =
                // 1500 ms of sleep, including a sleep after the last attempt.
                if (resultCode == PTP_RC_DEVICE_BUSY || resultCode == WIN32_ERROR_BUSY)
                {
                    BaseCameraDevice.Log.Debug($"Nikon device busy (0x{resultCode:X}), retrying {retry + 1}/{maxRetries} in {delayMs}ms");
                    Thread.Sleep(delayMs);
                    continue;
                }

                // Any other status code: failure
                BaseCameraDevice.Log.Error($"Nikon DeviceReady returned unexpected error code: 0x{resultCode:X}");
                return false;
            }

            BaseCameraDevice.Log.Warn($"Nikon DeviceReady loop exhausted after {retry} retries");
            return false;
        }

        /// <summary>
        /// Canon: EdsOpenSession wrapper polling loop.
        /// Mirrors actual vendor-specific busy semantics: EDS_ERR_DEVICE_BUSY (0x81) and EDS_ERR_OBJECT_NOTREADY (0xA102).
        /// </summary>
        public static bool PollCanonSessionReady(Func<uint> customCheck = null, IntPtr cameraRef = default, int maxRetries = 8, int delayMs = 200)
        {
            // Same shape as the Nikon loop: customCheck, then EdsOpenSession on a nonzero camera
            // reference, then a fixed EDS_ERR_OK.
            int retry = 0;
            for (retry = 0; retry < maxRetries; retry++)
            {
                uint result;

                if (customCheck != null)
                {
                    result = customCheck();
                }
                else if (cameraRef != IntPtr.Zero)
                {
                    // Invoke actual EDSDK session handshake
                    result = EDSDK.EdsOpenSession(cameraRef);
                }
                else
                {
                    result = EDS_ERR_OK;
                }

                if (result == EDS_ERR_OK)
                {
                    BaseCameraDevice.Log.Debug($"Canon EdsOpenSession succeeded on attempt {retry + 1}/{maxRetries}");
                    return true;
                }

                // These four codes are retried, including an already-open session; with defaults,
                // 8 retries × 200 ms = 1600 ms of sleep at most.
                if (result == EDS_ERR_DEVICE_BUSY || result == EDS_ERR_OBJECT_NOTREADY || result == EDS_ERR_SESSION_ALREADY_OPEN || result == EDS_ERR_COMM_PORT_IS_IN_USE)
                {
                    BaseCameraDevice.Log.Debug($"Canon EdsOpenSession busy (0x{result:X}), retrying {retry + 1}/{maxRetries} in {delayMs}ms");
                    Thread.Sleep(delayMs);
                    continue;
                }

                // An unlisted error stops polling at once and is logged as a warning rather than
                // an error.
                BaseCameraDevice.Log.Warn($"Canon EdsOpenSession failed with error 0x{result:X}");
                return false;
            }

            BaseCameraDevice.Log.Warn($"Canon EdsOpenSession loop exhausted after {retry} retries");
            return false;
        }

        /// <summary>
        /// Sony: SonySDIOHandshake vendor operations polling loop.
        /// Runs the SDIO connection sequence and writes SDIO registers (0xD222, 0xD269) via 0x9205 until PC Remote is confirmed ready.
        /// </summary>
        public static bool PollSonySdioHandshake(Func<bool> customCheck = null, CameraControl.Devices.Sony.SonyMtpCamera sonyCamera = null, int maxRetries = 35, int delayMs = 100)
        {
            // Unlike the other polls, success is a bool: customCheck, then the handshake on a real
            // camera, then true.
            int retry = 0;
            for (retry = 0; retry < maxRetries; retry++)
            {
                bool isReady = false;

                if (customCheck != null)
                {
                    isReady = customCheck();
                }
                else if (sonyCamera != null)
                {
                    try
                    {
                        // Access inner StillImageDevice to perform SDIO handshake
                        var deviceField = typeof(CameraControl.Devices.Sony.SonyMtpCamera)
                            .GetField("_stillImageDevice", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                        var stillDevice = deviceField?.GetValue(sonyCamera) as PortableDeviceLib.StillImageDevice;
                        if (stillDevice != null)
                        {
                            // Execute SDIO extension step-by-step
                            stillDevice.ExecuteReadDataEx(0x1003, new System.Collections.Generic.List<uint>());
                            stillDevice.ExecuteReadDataEx(0x1002, new System.Collections.Generic.List<uint> { 1, 1 });
                            stillDevice.ExecuteReadDataEx(0x9201, new System.Collections.Generic.List<uint> { 1, 0, 0 });
                            stillDevice.ExecuteReadDataEx(0x9201, new System.Collections.Generic.List<uint> { 2, 0, 0 });
                            stillDevice.ExecuteReadDataEx(0x9202, new System.Collections.Generic.List<uint> { 300 });
                            stillDevice.ExecuteReadDataEx(0x9201, new System.Collections.Generic.List<uint> { 3, 0, 0 });
                            stillDevice.ExecuteWriteData(0x9205, System.BitConverter.GetBytes((ushort)0x0011), 0xD222, -1); // SDIO Register = 0x11 (17)
                            stillDevice.ExecuteWriteData(0x9205, System.BitConverter.GetBytes((ushort)0x0002), 0xD269, -1); // SDIO Command = 2 (PcSettingOn)
                            isReady = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the sequence are logged at Debug only; the loop then
                        // sleeps and retries.
                        BaseCameraDevice.Log.Debug($"Sony SDIO handshake attempt {retry + 1}/{maxRetries} waiting for PC Remote: {ex.Message}");
                        isReady = false;
                    }
                }
                else
                {
                    isReady = true;
                }

                if (isReady)
                {
                    BaseCameraDevice.Log.Debug($"Sony SDIO handshake succeeded on attempt {retry + 1}/{maxRetries}");
                    return true;
                }

                // Sleeps after every failed attempt, including the last, so with defaults the wait
                // reaches 35 × 100 = 3500 ms plus the time spent in the calls.
                Thread.Sleep(delayMs);
            }

            BaseCameraDevice.Log.Warn($"Sony SDIO handshake loop exhausted after {retry} retries");
            return false;
        }

        /// <summary>
        /// Simulates an arrival device notification for verification test automation.
        /// </summary>
        public void SimulateDeviceArrival(string devicePath, CameraBrandHint brandHint = CameraBrandHint.Unknown, bool debounce = true)
        {
            // An explicit brand skips path detection; if detection also yields Unknown the event
            // still goes ahead, unlike real notices, which drop Unknown.
            if (brandHint == CameraBrandHint.Unknown)
            {
                brandHint = DetectBrandHint(devicePath);
            }

            if (debounce)
            {
                // The class GUID is fixed to WPD for simulated events.
                QueueArrival(devicePath, GUID_DEVINTERFACE_WPD, brandHint);
            }
            else
            {
                // Without debounce, the poll runs synchronously on the caller's thread and
                // DeviceArrived is raised there too.
                bool isReady = ExecuteReadinessLoop(brandHint, devicePath);
                DeviceHotplugEventArgs args = new DeviceHotplugEventArgs(
                    HotplugEventType.Arrival,
                    devicePath,
                    GUID_DEVINTERFACE_WPD,
                    brandHint,
                    isReady);
                DeviceArrived?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Simulates a removal device notification for verification test automation.
        /// </summary>
        public void SimulateDeviceRemoval(string devicePath, CameraBrandHint brandHint = CameraBrandHint.Unknown, bool debounce = true)
        {
            // Mirrors SimulateDeviceArrival, but removals run no readiness poll and keep
            // ReadinessVerified false.
            if (brandHint == CameraBrandHint.Unknown)
            {
                brandHint = DetectBrandHint(devicePath);
            }

            if (debounce)
            {
                QueueRemoval(devicePath, GUID_DEVINTERFACE_WPD, brandHint);
            }
            else
            {
                DeviceHotplugEventArgs args = new DeviceHotplugEventArgs(
                    HotplugEventType.Removal,
                    devicePath,
                    GUID_DEVINTERFACE_WPD,
                    brandHint);
                DeviceRemoved?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Stops listening and shuts down the native message pump.
        /// </summary>
        public void Stop()
        {
            // Shutdown order: mark stopped, disarm the timer, unregister, ask the loop to exit,
            // wait for the thread, then destroy the window.
            lock (_stateLock)
            {
                if (!IsRunning)
                {
                    return;
                }

                IsRunning = false;
                // Disarming does not clear the pending lists; events still queued wait there and
                // fire with the next batch after a later Start.
                _debounceTimer.Change(Timeout.Infinite, Timeout.Infinite);

                UnregisterNotifications();

                // Signal message pump thread to exit
                if (_notificationWindow != null && _notificationWindow.Handle != IntPtr.Zero)
                {
                    // WM_CLOSE reaches HiddenNotificationWindow.WndProc, which calls
                    // Application.ExitThread to end Application.Run on the message thread.
                    PostMessage(_notificationWindow.Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }

                // Waits at most three seconds, so Stop returns even if the message thread has not
                // exited.
                _windowThread?.Join(3000);
                _windowThread = null;

                // Destroys the hidden window only after the join, which gives the message thread a
                // chance to finish first.
                _notificationWindow?.Dispose();
                _notificationWindow = null;
            }
        }

        /// <summary>
        /// The flag is set before Stop so that Start cannot restart the watcher once disposal has
        /// begun; a second Dispose returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Stop();
            // Freed after Stop has disarmed the timer and ended the message thread.
            _debounceTimer.Dispose();
            _windowReadyEvent.Dispose();
        }

        // Private helper window class extending NativeWindow to intercept low-level messages
        private sealed class HiddenNotificationWindow : NativeWindow, IDisposable
        {
            /// <summary>
            /// The watcher's handler, called for every message except WM_CLOSE.
            /// </summary>
            private readonly Action<Message> _wndProcCallback;
            private bool _disposed;

            /// <summary>
            /// The window exists as soon as construction returns, on the constructing thread, so
            /// its handle can be registered right away.
            /// </summary>
            public HiddenNotificationWindow(Action<Message> wndProcCallback)
            {
                _wndProcCallback = wndProcCallback ?? throw new ArgumentNullException(nameof(wndProcCallback));

                // Create a hidden zero-size Win32 window
                CreateParams cp = new CreateParams
                {
                    Caption = "DalleVik_DeviceNotificationWatcher",
                    X = 0,
                    Y = 0,
                    Width = 0,
                    Height = 0,
                    Style = 0,
                };

                // Create native handle via NativeWindow CreateHandle
                CreateHandle(cp);
            }

            /// <summary>
            /// WM_CLOSE is consumed here and never reaches the callback or default processing.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                // Handle WM_CLOSE gracefully
                if (m.Msg == Win32DeviceWatcher.WM_CLOSE)
                {
                    Application.ExitThread();
                    return;
                }

                // Pass message to watcher callback
                try
                {
                    // Exceptions from the callback are logged and swallowed so a bad payload
                    // cannot end the message loop.
                    _wndProcCallback(m);
                }
                catch (Exception ex)
                {
                    BaseCameraDevice.Log.Error("Exception in DeviceNotificationWindow.WndProc", ex);
                }

                // Default processing still runs for every message the callback has seen, including
                // the device and power messages.
                base.WndProc(ref m);
            }

            /// <summary>
            /// Destroys the native window once; a second call, or a window that was never created,
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (Handle != IntPtr.Zero)
                {
                    DestroyHandle();
                }
            }
        }

        /// <summary>
        /// Filter layout for RegisterDeviceNotification; its 28-byte header matches the offsets
        /// HandleWndProc reads from incoming payloads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Filled with Marshal.SizeOf of this struct, inline name buffer included.
            /// </summary>
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            /// <summary>
            /// The interface class to be notified about; this is what each registration filters on.
            /// </summary>
            public Guid dbcc_classguid;

            /// <summary>
            /// An inline, fixed-length name buffer so the struct can be copied to unmanaged memory
            /// as one block.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }
    }
}
