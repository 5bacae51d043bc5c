/*
 * Keeps one registry of camera drivers keyed by camera id. Discovery passes fill it with Canon
 * drivers and with Nikon or Sony devices found through the portable-device collection. Drivers
 * leave it when they disconnect, fail a keep-alive check or stop responding after a hotplug
 * removal. InitializeAsync must run first: it starts the shared-memory fallback, the local HTTP
 * live-view server, a first discovery pass, the device watcher and a 45-second keep-alive timer.
 * Public calls resolve a camera by id or model name, falling back to the active camera, and
 * forward to its driver. StartLiveView runs one background thread per camera that pulls frames,
 * sends them out and restarts a stalled feed; a per-camera capture counter holds that thread, the
 * keep-alive tick and the removal check off the camera while a capture runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CameraControl.Drivers;
using CameraControl.Hotplug;
using CameraControl.Streaming;
using CameraControl.Devices;
using CameraControl.Devices.Canon;
using CameraControl.Devices.Classes;
using CameraControl.Devices.Nikon;
using CameraControl.Devices.Sony;

namespace CameraControl.Core
{
    /// <summary>
    /// Universal manager orchestrating Canon, Nikon, and Sony drivers natively.
    /// Features integrated threaded EVF MJPEG pipeline over local HTTP streaming,
    /// backed by a shared-memory (MMF) fallback for non-HTTP consumers.
    /// </summary>
    public class UniversalCameraManager : IUniversalCameraManager, IDisposable
    {
        /// <summary>
        /// Serializes discovery passes, driver pruning and changes to the active camera id, so two
        /// passes never connect the same device at once.
        /// </summary>
        private readonly object _stateLock = new();
        /// <summary>
        /// Registered drivers keyed by camera id, which is the trimmed serial when one exists and
        /// otherwise a brand prefix plus the model name. A key here means the camera counts as
        /// connected.
        /// </summary>
        private readonly ConcurrentDictionary<string, ICameraDriver> _drivers = new();
        /// <summary>
        /// One entry per camera with a running live-view thread. The status list reads key presence
        /// as "live view running", and StopLiveViewLoop removes and cancels the entry to end that
        /// thread.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _liveViewCancelTokens = new();
        private readonly HttpLiveViewServer _httpServer;
        private readonly MmfLiveViewFallback _mmfFallback;

        /// <summary>
        /// Null until InitializeAsync has created and started the watcher; it stays null if the
        /// watcher failed to start.
        /// </summary>
        public Win32DeviceWatcher DeviceWatcher => _deviceWatcher;
        public HttpLiveViewServer HttpServer => _httpServer;
        public MmfLiveViewFallback MmfFallback => _mmfFallback;

        // Capture coordination: while a capture is in flight, keep-alive checks and the
        // live-view stall watchdog leave that camera alone.
        private readonly ConcurrentDictionary<string, int> _capturePauseCount =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing entry or a count of zero both mean no capture is in flight. The count can
        /// exceed one when captures on the same camera overlap.
        /// </summary>
        private bool IsCapturePaused(string cameraId) =>
            _capturePauseCount.TryGetValue(cameraId, out var c) && c > 0;
        /// <summary>
        /// Set under the state lock during initialization and cleared in Dispose after its three
        /// handlers are unhooked.
        /// </summary>
        private Win32DeviceWatcher? _deviceWatcher;
        private Timer? _keepAliveTimer;
        private bool _disposed, _initialized;
        private string? _activeCameraId;
        /// <summary>
        /// Stopwatch timestamp of the last competing-process sweep; zero means no sweep has run
        /// yet.
        /// </summary>
        private long _lastConflictSweepTicks;
        /// <summary>
        /// 0 or 1 flag, swapped with Interlocked, so a slow keep-alive tick makes the next timer
        /// callback return at once instead of running beside it.
        /// </summary>
        private int _keepAliveInFlight;

        // Global frame counter to correlate multipart responses across clients
        private long _globalFrameId;

        public event EventHandler<CameraConnectionEventArgs>? CameraStateChanged;
        public event EventHandler<LiveViewFrameEventArgs>? LiveViewFrameReceived;

        /// <summary>
        /// Returns the active camera's info when that id is still registered. Otherwise it returns
        /// the first registered driver's info, or null when there are no drivers.
        /// </summary>
        public CameraInfo? ActiveCamera
        {
            get
            {
                lock (_stateLock)
                {
                    if (_activeCameraId != null && _drivers.TryGetValue(_activeCameraId, out var d))
                    {
                        return d.GetCameraInfo();
                    }
                    return _drivers.Values.FirstOrDefault()?.GetCameraInfo();
                }
            }
        }

        /// <summary>
        /// Only builds the fallback and the HTTP server here; neither is started until
        /// InitializeAsync runs.
        /// </summary>
        public UniversalCameraManager(int httpPort = HttpLiveViewServer.DefaultPort)
        {
            _mmfFallback = new MmfLiveViewFallback();
            // The server gets a callback rather than a snapshot, so each status request builds a
            // fresh camera list.
            _httpServer = new HttpLiveViewServer(httpPort, GetCameraStreamStatuses);
        }

        /// <summary>
        /// Goes through GetConnectedCameras, so every status request also runs a discovery pass
        /// under the state lock. Each stream URL points at the loopback address and the server's
        /// port.
        /// </summary>
        private IEnumerable<CameraStreamStatus> GetCameraStreamStatuses()
        {
            return GetConnectedCameras().Select(c => new CameraStreamStatus
            {
                Id = c.Id,
                Model = c.Model,
                Manufacturer = c.Manufacturer,
                IsConnected = c.IsConnected,
                IsLiveViewRunning = _liveViewCancelTokens.ContainsKey(c.Id),
                StreamUrl = $"http://127.0.0.1:{_httpServer.Port}/liveview/{c.Id}",
            });
        }

        /// <summary>
        /// The first check skips the thread-pool hop once initialized. The second check, under the
        /// lock, stops two concurrent callers from both starting the server, watcher and timer.
        /// Returns false only when an exception escapes the steps that are not wrapped in their own
        /// try.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            if (_initialized) return true;
            return await Task.Run(() =>
            {
                lock (_stateLock)
                {
                    if (_initialized) return true;
                    try
                    {
                        // Sweep the temp directory for leftover frame dumps from previous runs so
                        // repeated captures across sessions do not fill the disk.
                        CleanupStaleTempFiles();

                        // The fallback and the HTTP server each fail on their own: a failure is
                        // logged and initialization goes on, so discovery still runs without one
                        // of them.
                        try { _mmfFallback.Initialize(); } catch (Exception ex) { BaseCameraDevice.Log.Warn("MmfLiveViewFallback initialization failed", ex); }
                        try { _httpServer.Start(); } catch (Exception ex) { BaseCameraDevice.Log.Warn("HttpLiveViewServer failed to start", ex); }

                        // Discovery runs before the watcher is hooked up, so cameras that are
                        // already plugged in are registered without waiting for a hotplug event.
                        DiscoverAllCamerasInternal();

                        try
                        {
                            _deviceWatcher = new Win32DeviceWatcher(800);
                            _deviceWatcher.DeviceArrived += OnDeviceWatcherArrived;
                            _deviceWatcher.DeviceRemoved += OnDeviceWatcherRemoved;
                            _deviceWatcher.PowerResumed += OnPowerResumed;
                            _deviceWatcher.Start();
                        }
                        catch (Exception ex) { BaseCameraDevice.Log.Warn("Win32DeviceWatcher failed to start in UniversalCameraManager", ex); }

                        // The first keep-alive tick fires 45 seconds after start and then every 45
                        // seconds on a timer thread.
                        _keepAliveTimer = new Timer(
                            _ => RunKeepAliveTick(),
                            null,
                            TimeSpan.FromSeconds(45),
                            TimeSpan.FromSeconds(45));

                        // Set only after every step above has run, so a failed attempt leaves the
                        // flag false and a later call tries again.
                        _initialized = true;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        BaseCameraDevice.Log.Error("UniversalCameraManager initialization failed", ex);
                        return false;
                    }
                }
            });
        }

        /// <summary>
        /// Always runs with the state lock held: every caller takes _stateLock first. Pruning comes
        /// before discovery, so a dead driver's id is freed and the same camera can be registered
        /// again in this pass.
        /// </summary>
        private void DiscoverAllCamerasInternal()
        {
            // The competing-process sweep runs only while no driver is registered, and at most
            // once every 15 seconds. For example, with a last sweep 9 s ago the elapsed value is
            // 9000 ms, below 15000, so the sweep is skipped; at 15 s it runs again and resets the
            // mark.
            if (_drivers.IsEmpty)
            {
                long nowTicks = System.Diagnostics.Stopwatch.GetTimestamp();
                if (_lastConflictSweepTicks == 0 || (nowTicks - _lastConflictSweepTicks) * 1000 / System.Diagnostics.Stopwatch.Frequency >= 15_000L)
                {
                    _lastConflictSweepTicks = nowTicks;
                    PtpConflictResolver.ReleaseCompetingProcesses(300);
                }
            }

            PruneDisconnectedDrivers();

            // 1. Discover Canon
            try
            {
                // Existing Canon drivers are passed in so discovery sees what is already
                // registered. Each driver it returns gets a Disconnected hook that removes it by
                // id and is then registered.
                var existingCanonDrivers = _drivers.Values.OfType<CanonDriver>().ToList();
                foreach (var driver in CanonDriver.DiscoverCameras(existingCanonDrivers))
                {
                    driver.Disconnected += (s, e) => UnregisterDriverById(driver.CameraId);
                    RegisterDriverInstance(driver);
                }
            }
            catch (Exception ex)
            {
                BaseCameraDevice.Log.Error("Error discovering Canon cameras", ex);
            }

            // 2. Discover Nikon and Sony via WPD
            try
            {
                // Brand discovery steps have separate try blocks, so a Canon failure does not stop
                // Nikon and Sony discovery, and the reverse.
                DiscoverNikonAndSonyCameras();
            }
            catch (Exception ex)
            {
                BaseCameraDevice.Log.Error("Error discovering Nikon/Sony cameras", ex);
            }
        }

        /// <summary>
        /// Used for both the WPD connect retry and the driver Init retry. Four attempts with 300 ms
        /// between failures means up to 900 ms of sleeping per step before giving up.
        /// </summary>
        private const int WpdReconnectAttempts = 4;

        private void DiscoverNikonAndSonyCameras()
        {
            // The shared collection is created on the first pass with automatic connection off,
            // because each device is connected in the loop below only after it passes the filters.
            // Later passes refresh the device list; a refresh failure is ignored and the old list
            // is used.
            if (PortableDeviceLib.PortableDeviceCollection.Instance == null)
            {
                PortableDeviceLib.PortableDeviceCollection.CreateInstance("CameraControl", 1.0f, 0.0f);
                PortableDeviceLib.PortableDeviceCollection.Instance.AutoConnectToPortableDevice = false;
            }
            else
            {
                try
                {
                    PortableDeviceLib.PortableDeviceCollection.Instance.RefreshDevices();
                }
                catch { }
            }

            var collection = PortableDeviceLib.PortableDeviceCollection.Instance;
            // Iterates a copy of the device list, so a refresh elsewhere cannot change the list
            // while it is being walked.
            foreach (var dev in collection.Devices.ToList())
            {
                string deviceId = dev.DeviceId ?? "";
                // Devices with a blank id, or an id containing vid_04a9, are not handled by this
                // pass.
                if (string.IsNullOrWhiteSpace(deviceId) || deviceId.IndexOf("vid_04a9", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                // The brand comes from substrings of the device id; a device that matches neither
                // substring is skipped before any connection is tried.
                bool isNikon = deviceId.IndexOf("vid_04b0", StringComparison.OrdinalIgnoreCase) >= 0;
                bool isSony = deviceId.IndexOf("vid_054c", StringComparison.OrdinalIgnoreCase) >= 0;

                if (!isNikon && !isSony)
                {
                    continue;
                }

                // Devices whose id starts with either of these two prefixes are skipped even
                // though they match the Nikon id.
                if (deviceId.StartsWith("\\\\?\\usb#vid_04b0&pid_0424", StringComparison.OrdinalIgnoreCase) ||
                    deviceId.StartsWith("\\\\?\\usb#vid_04b0&pid_0427", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A device whose serial is already a registered key is skipped before connecting,
                // so repeated passes do not reopen cameras that are already in use.
                string serial = CameraControl.Devices.StaticHelper.GetSerial(deviceId) ?? "";
                if (!string.IsNullOrWhiteSpace(serial) && _drivers.ContainsKey(serial.Trim()))
                {
                    continue;
                }

                bool connected = false;
                // A failed connect sleeps 300 ms and retries. Only the last failure is logged, and
                // a device that never connects is skipped for this pass.
                for (int i = 0; i < WpdReconnectAttempts; i++)
                {
                    try
                    {
                        dev.ConnectToDevice("CameraControl", 1.0f, 0.0f);
                        connected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (i == WpdReconnectAttempts - 1)
                        {
                            BaseCameraDevice.Log.Warn($"WPD ConnectToDevice failed for {deviceId}: {ex.Message}");
                        }
                        else
                        {
                            Thread.Sleep(300);
                        }
                    }
                }
                if (!connected)
                {
                    continue;
                }

                string model = (dev.Model ?? "").Trim();
                string manufRaw = (dev.Manufacturer ?? "").Trim();

                // Also skipped when a connected driver already reports the same model name,
                // ignoring case, so a second camera of the same model is not registered while the
                // first is connected.
                if (_drivers.Values.Any(d => d.IsConnected && string.Equals(d.Model, model, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // One descriptor, with the WPD id and serial, is shared by every Init attempt for
                // this device.
                var descriptor = new DeviceDescriptor
                {
                    WpdId = deviceId,
                    SerialNumber = serial
                };

                try
                {
                    if (isSony || manufRaw.Contains("Sony", StringComparison.OrdinalIgnoreCase))
                    {
                        // A new camera object is built on each attempt, so a failed Init never
                        // leaves state behind for the retry. The id is the trimmed serial, or a
                        // generated one: model "Test Model" with no serial becomes
                        // "sony_test_model".
                        for (int attempt = 0; attempt < WpdReconnectAttempts; attempt++)
                        {
                            var sonyCam = new SonyMtpCamera
                            {
                                SerialNumber = serial,
                                DeviceName = !string.IsNullOrWhiteSpace(model) ? model : "Sony Alpha Camera",
                                Manufacturer = "Sony"
                            };
                            if (sonyCam.Init(descriptor))
                            {
                                string camId = !string.IsNullOrWhiteSpace(serial)
                                    ? serial.Trim()
                                    : "sony_" + model.Replace(" ", "_").ToLowerInvariant();
                                var driver = new SonyDriver(sonyCam, camId);
                                // The disconnect hook captures the id rather than the driver, so
                                // it still works after the driver has left the registry;
                                // UnregisterDriverById does nothing if the id is already gone.
                                sonyCam.CameraDisconnected += (s, e) => UnregisterDriverById(camId);
                                RegisterDriverInstance(driver);
                                break;
                            }
                            else if (attempt < WpdReconnectAttempts - 1)
                            {
                                Thread.Sleep(300);
                            }
                        }
                    }
                    else if (isNikon || manufRaw.Contains("Nikon", StringComparison.OrdinalIgnoreCase))
                    {
                        // The driver class is chosen from the model name once, before the
                        // attempts; see ResolveNikonDriverType for the order of lookups.
                        Type targetDeviceClass = ResolveNikonDriverType(model);

                        for (int attempt = 0; attempt < WpdReconnectAttempts; attempt++)
                        {
                            // If the chosen type cannot be cast to NikonBase, the attempt counts
                            // as failed and waits like a failed Init.
                            if (Activator.CreateInstance(targetDeviceClass) is NikonBase nikonCam)
                            {
                                nikonCam.SerialNumber = serial;
                                nikonCam.DeviceName = !string.IsNullOrWhiteSpace(model) ? model : "Nikon Camera";
                                nikonCam.Manufacturer = "Nikon";

                                if (nikonCam.Init(descriptor))
                                {
                                    string camId = !string.IsNullOrWhiteSpace(serial)
                                        ? serial.Trim()
                                        : "nikon_" + model.Replace(" ", "_").ToLowerInvariant();
                                    var driver = new NikonDriver(nikonCam, camId);
                                    nikonCam.CameraDisconnected += (s, e) => UnregisterDriverById(camId);
                                    RegisterDriverInstance(driver);
                                    break;
                                }
                                else if (attempt < WpdReconnectAttempts - 1)
                                {
                                    Thread.Sleep(300);
                                }
                            }
                            else if (attempt < WpdReconnectAttempts - 1)
                            {
                                Thread.Sleep(300);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One catch covers both brands, so an exception from the driver code is logged
                    // and the loop moves on to the next device.
                    BaseCameraDevice.Log.Error($"Failed to initialize native driver for {manufRaw} {model}", ex);
                }
            }
        }

        /// <summary>
        /// Keys are matched without regard to case. Several models share one driver class, and any
        /// name not in the map reaches the fallbacks in ResolveNikonDriverType.
        /// </summary>
        private static readonly Dictionary<string, Type> NikonDeviceClassMap = new(StringComparer.OrdinalIgnoreCase)
        {
            {"D200", typeof(NikonD40)},
            {"D3", typeof(NikonD90)},
            {"D3S", typeof(NikonD90)},
            {"D3X", typeof(NikonD3X)},
            {"D300", typeof(NikonD300)},
            {"D300s", typeof(NikonD300)},
            {"D3200", typeof(NikonD3200)},
            {"D3300", typeof(NikonD600)},
            {"D3400", typeof(NikonD600)},
            {"D3500", typeof(NikonD600)},
            {"D4", typeof(NikonD4)},
            {"D4s", typeof(NikonD4)},
            {"D40", typeof(NikonD40)},
            {"D40x", typeof(NikonD40)},
            {"D5", typeof(NikonD500)},
            {"D50", typeof(NikonD40)},
            {"D500", typeof(NikonD500)},
            {"D5600", typeof(NikonD5200)},
            {"D5500", typeof(NikonD5200)},
            {"D5300", typeof(NikonD5200)},
            {"D5200", typeof(NikonD5200)},
            {"D5100", typeof(NikonD5100)},
            {"D5000", typeof(NikonD90)},
            {"D60", typeof(NikonD60)},
            {"D610", typeof(NikonD600)},
            {"D600", typeof(NikonD600)},
            {"D70", typeof(NikonD40)},
            {"D70s", typeof(NikonD40)},
            {"D700", typeof(NikonD700)},
            {"D750", typeof(NikonD600)},
            {"D780", typeof(NikonZ9)},
            {"D7000", typeof(NikonD7000)},
            {"D7100", typeof(NikonD600)},
            {"D7200", typeof(NikonD600)},
            {"D7500", typeof(NikonD500)},
            {"D80", typeof(NikonD80)},
            {"D800", typeof(NikonD800)},
            {"D800E", typeof(NikonD800)},
            {"D810", typeof(NikonD600)},
            {"D810A", typeof(NikonD600)},
            {"D850", typeof(NikonD850)},
            {"D90", typeof(NikonD90)},
            {"V1", typeof(NikonD5100)},
            {"V2", typeof(NikonD5100)},
            {"V3", typeof(NikonD600)},
            {"J3", typeof(NikonD600)},
            {"J4", typeof(NikonD600)},
            {"J5", typeof(NikonD600)},
            {"Df", typeof(NikonD600)},
            {"Z 5", typeof(NikonZ6)},
            {"Z 50", typeof(NikonZ6)},
            {"Z 6", typeof(NikonZ6)},
            {"Z 7", typeof(NikonZ7)},
            {"Z 6_2", typeof(NikonZ6)},
            {"Z 7_2", typeof(NikonZ7)},
            {"Z 9", typeof(NikonZ9)},
            {"Z Fc", typeof(NikonZ6)},
            {"Z 30", typeof(NikonZ9)},
            {"Z 8", typeof(NikonZ9)},
            {"Z f", typeof(NikonZ9)},
            {"Z 6_3", typeof(NikonZ9)},
            {"Z50_2", typeof(NikonZ9)}
        };

        /// <summary>
        /// Tries, in order: the trimmed name as a key; the name with "Nikon", "Corporation" and
        /// "DSC" removed (any case) and then trimmed; the first key found inside that stripped
        /// name; a Z6 class for stripped names starting with "Z"; and a D600 class otherwise. For
        /// example, "Nikon Z 6" fails the exact lookup, strips to "Z 6" and maps to NikonZ6. A
        /// blank name goes straight to the D600 class.
        /// </summary>
        private static Type ResolveNikonDriverType(string model)
        {
            if (string.IsNullOrWhiteSpace(model)) return typeof(NikonD600);
            if (NikonDeviceClassMap.TryGetValue(model.Trim(), out var type))
            {
                return type;
            }

            var normalized = System.Text.RegularExpressions.Regex
                .Replace(model, "Nikon|Corporation|DSC", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                .Trim();

            if (NikonDeviceClassMap.TryGetValue(normalized, out var normalizedType))
            {
                return normalizedType;
            }

            // The first key found inside the name wins, so a short key such as "D3" can match a
            // longer name that also contains a longer key.
            foreach (var kvp in NikonDeviceClassMap)
            {
                if (normalized.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Value;
                }
            }

            if (normalized.StartsWith("Z", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(NikonZ6);
            }

            return typeof(NikonD600);
        }

        /// <summary>
        /// A duplicate id returns at once, with no event. Only a new driver is stored.
        /// </summary>
        private void RegisterDriverInstance(ICameraDriver driver)
        {
            string id = driver.CameraId;
            if (_drivers.ContainsKey(id)) return;

            _drivers[id] = driver;

            // The new camera becomes active only when nothing is active or the active id has left
            // the registry; it never takes over a valid selection. The HTTP server's active id is
            // kept in step.
            lock (_stateLock)
            {
                if (_activeCameraId == null || !_drivers.ContainsKey(_activeCameraId))
                {
                    _activeCameraId = id;
                    _httpServer.ActiveCameraId = id;
                }
            }

            // Raised after the lock is released, so handlers can call back into the manager
            // without blocking other threads on the state lock.
            CameraStateChanged?.Invoke(this, new CameraConnectionEventArgs(driver.GetCameraInfo(), "connected"));
        }

        /// <summary>
        /// TryRemove makes this run once per registration, even when a disconnect event, a
        /// keep-alive failure and a stall timeout all fire for the same camera. The live loop is
        /// stopped before the driver is disposed, so the thread does not keep pulling frames from a
        /// disposed driver.
        /// </summary>
        private void UnregisterDriverById(string id)
        {
            if (_drivers.TryRemove(id, out var driver))
            {
                // The id is no longer a driver key, so the loop is stopped by id here rather than
                // resolved through StopLiveView.
                StopLiveViewLoop(id, driver);
                // The info is taken before disposal and marked disconnected, so the event reports
                // the camera that just left.
                var info = driver.GetCameraInfo();
                info.IsConnected = false;
                try { driver.Dispose(); } catch { }

                lock (_stateLock)
                {
                    if (_activeCameraId == id)
                    {
                        // When the removed camera was active, selection moves to some remaining
                        // key, or to null when none are left, and the server follows.
                        _activeCameraId = _drivers.Keys.FirstOrDefault();
                        _httpServer.ActiveCameraId = _activeCameraId;
                    }
                }

                CameraStateChanged?.Invoke(this, new CameraConnectionEventArgs(info, "disconnected"));
            }
        }

        /// <summary>
        /// Ids are copied into a list first, because UnregisterDriverById removes entries while the
        /// loop runs.
        /// </summary>
        private void PruneDisconnectedDrivers()
        {
            var toRemove = _drivers.Where(kvp => !kvp.Value.IsConnected).Select(kvp => kvp.Key).ToList();
            foreach (var id in toRemove)
            {
                UnregisterDriverById(id);
            }
        }

        /// <summary>
        /// An async void event handler: the work runs on the thread pool via
        /// ReenumerateCamerasAsync, so the watcher's callback is not blocked while discovery
        /// connects to devices.
        /// </summary>
        private async void OnDeviceWatcherArrived(object? sender, DeviceHotplugEventArgs e)
        {
            BaseCameraDevice.Log.Info($"Hotplug device arrived: Brand={e.BrandHint}, Path={e.DevicePath}, Readiness={e.ReadinessVerified}");
            await ReenumerateCamerasAsync();
        }

        /// <summary>
        /// With a known brand hint, only drivers whose Manufacturer string equals the hint's enum
        /// name are checked; an Unknown hint checks every driver. A KeepAlive that returns false or
        /// throws unregisters the driver here, unlike the timer tick, which only logs a throw.
        /// </summary>
        private async void OnDeviceWatcherRemoved(object? sender, DeviceHotplugEventArgs e)
        {
            BaseCameraDevice.Log.Info($"Hotplug device removed: Brand={e.BrandHint}, Path={e.DevicePath}");
            // Rather than tearing down every session on a removal notification, check each
            // matching driver's liveness first and only drop those that no longer respond.
            await Task.Run(() =>
            {
                var drivers = _drivers.ToArray();
                foreach (var kvp in drivers)
                {
                    // Stops partway if Dispose runs while this pass is iterating.
                    if (_disposed) break;
                    // Skip cameras with a capture in flight.
                    if (IsCapturePaused(kvp.Key)) continue;
                    if (e.BrandHint != CameraBrandHint.Unknown &&
                        !string.Equals(kvp.Value.Manufacturer, e.BrandHint.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    try
                    {
                        if (!kvp.Value.KeepAlive())
                        {
                            UnregisterDriverById(kvp.Key);
                        }
                    }
                    catch
                    {
                        UnregisterDriverById(kvp.Key);
                    }
                }
                // A final prune under the state lock catches drivers that reported IsConnected
                // false without failing KeepAlive.
                lock (_stateLock)
                {
                    PruneDisconnectedDrivers();
                }
            });
        }

        /// <summary>
        /// Resume only triggers a discovery pass; drivers that died during sleep are dropped by its
        /// prune step or by the next keep-alive failure.
        /// </summary>
        private async void OnPowerResumed(object? sender, EventArgs e)
        {
            if (_disposed) return;
            BaseCameraDevice.Log.Info("System power resume notification received; re-enumerating cameras.");
            await ReenumerateCamerasAsync();
        }

        /// <summary>
        /// Timer callback. Cameras with a capture in flight are skipped, because a busy camera may
        /// not answer KeepAlive. A false result unregisters the driver, while an exception is only
        /// logged and the driver stays until a later check.
        /// </summary>
        private void RunKeepAliveTick()
        {
            if (_disposed) return;
            if (Interlocked.Exchange(ref _keepAliveInFlight, 1) != 0)
            {
                return;
            }

            try
            {
                foreach (var kvp in _drivers.ToArray())
                {
                    if (_disposed) return;
                    if (IsCapturePaused(kvp.Key)) continue;
                    try
                    {
                        if (!kvp.Value.KeepAlive())
                        {
                            BaseCameraDevice.Log.Warn($"KeepAlive reported disconnected for camera {kvp.Key}; unregistering driver.");
                            UnregisterDriverById(kvp.Key);
                        }
                    }
                    catch (Exception ex)
                    {
                        BaseCameraDevice.Log.Warn($"KeepAlive check error for {kvp.Key}: {ex.Message}");
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception that escapes the loop does not leave the
                // flag set and block every later tick.
                Interlocked.Exchange(ref _keepAliveInFlight, 0);
            }
        }

        /// <summary>
        /// Purge capture dumps older than two hours from the <c>talteren_captures</c> folder and
        /// <c>IMG_*.jpg</c> files from the temp directory.
        /// </summary>
        private static void CleanupStaleTempFiles()
        {
            // The cutoff is two hours before now, in UTC, compared with each file's last write
            // time; a file written three hours ago is deleted, one written one hour ago stays.
            // Each file has its own try, so a locked file is left alone and the rest are still
            // checked.
            try
            {
                var cutoff = DateTime.UtcNow.AddHours(-2);
                var dir = Path.Combine(Path.GetTempPath(), "talteren_captures");
                if (Directory.Exists(dir))
                {
                    foreach (var file in Directory.EnumerateFiles(dir))
                    {
                        try
                        {
                            if (File.GetLastWriteTimeUtc(file) < cutoff)
                            {
                                File.Delete(file);
                            }
                        }
                        catch { }
                    }
                }
                // Only files matching IMG_*.jpg directly in the temp folder are checked;
                // subfolders are not searched.
                foreach (var file in Directory.EnumerateFiles(Path.GetTempPath(), "IMG_*.jpg"))
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(file) < cutoff) File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the pass on the thread pool under the state lock, so a call from a hotplug or power
        /// event waits for any pass already in progress instead of running beside it.
        /// </summary>
        public async Task ReenumerateCamerasAsync()
        {
            await Task.Run(() =>
            {
                lock (_stateLock)
                {
                    DiscoverAllCamerasInternal();
                }
            });
        }

        /// <summary>
        /// Every call runs a full discovery pass before taking the snapshot, so listing cameras can
        /// also connect new devices and drop dead ones.
        /// </summary>
        public IReadOnlyList<CameraInfo> GetConnectedCameras()
        {
            lock (_stateLock)
            {
                DiscoverAllCamerasInternal();
                return _drivers.Values.Select(d => d.GetCameraInfo()).ToList();
            }
        }

        /// <summary>
        /// Match order: exact id, then model name or "Model (Manufacturer)", with containment
        /// tested both ways; a blank id takes the active camera, then the first one. Returns null
        /// when a given id or name matches no driver, or when no driver is registered.
        /// </summary>
        private string? ResolveCameraId(string? cameraIdOrName)
        {
            // Example: with one driver keyed "12345" whose model is "Z 6", input "Nikon Z 6" is
            // not a key and does not equal the model or "Z 6 (Nikon)", but it contains "Z 6", so
            // "12345" is returned. The first driver that matches in enumeration order wins.
            if (!string.IsNullOrWhiteSpace(cameraIdOrName))
            {
                var trimmed = cameraIdOrName.Trim();
                if (_drivers.ContainsKey(trimmed)) return trimmed;
                foreach (var kvp in _drivers)
                {
                    var driver = kvp.Value;
                    var fullName = $"{driver.Model} ({driver.Manufacturer})";
                    if (string.Equals(driver.Model, trimmed, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(fullName, trimmed, StringComparison.OrdinalIgnoreCase) ||
                        trimmed.Contains(driver.Model, StringComparison.OrdinalIgnoreCase) ||
                        driver.Model.Contains(trimmed, StringComparison.OrdinalIgnoreCase))
                    {
                        return kvp.Key;
                    }
                }
                return null;
            }
            // Reached only for a blank input; a stale active id falls through to the first
            // registered key.
            if (_activeCameraId != null && _drivers.ContainsKey(_activeCameraId)) return _activeCameraId;
            return _drivers.Keys.FirstOrDefault();
        }

        /// <summary>
        /// An id that still matches nothing after a second discovery pass does not return null: the
        /// first registered driver is returned. The result is null only when no driver is
        /// registered at all.
        /// </summary>
        public ICameraDriver? GetDriver(string? cameraId = null)
        {
            lock (_stateLock)
            {
                // Drop drivers that report IsConnected == false, and rediscover when none are left.
                PruneDisconnectedDrivers();

                if (_drivers.IsEmpty)
                {
                    // Runs discovery only when the registry is empty, so the common call with
                    // connected cameras does not pay for a device scan.
                    DiscoverAllCamerasInternal();
                }

                // Prefer the requested camera (resolved by id or model).
                var resolved = ResolveCameraId(cameraId);
                if (resolved == null && !string.IsNullOrWhiteSpace(cameraId))
                {
                    // Client supplied an identifier we don't recognise yet.  Do a fresh discovery
                    // pass, then retry so newly connected cameras are found on first request.
                    DiscoverAllCamerasInternal();
                    resolved = ResolveCameraId(cameraId);
                }

                if (resolved != null && _drivers.TryGetValue(resolved, out var d))
                {
                    return d;
                }

                // Final fallback: first available driver
                return _drivers.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// A blank id, or one that matches no camera, returns false.
        /// </summary>
        public bool SelectCamera(string? cameraId)
        {
            if (string.IsNullOrWhiteSpace(cameraId)) return false;
            lock (_stateLock)
            {
                var resolved = ResolveCameraId(cameraId);
                if (resolved != null && _drivers.TryGetValue(resolved, out var d))
                {
                    _activeCameraId = resolved;
                    _httpServer.ActiveCameraId = resolved;
                    CameraStateChanged?.Invoke(this, new CameraConnectionEventArgs(d.GetCameraInfo(), "selected"));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Comparing with true turns a missing driver into false, the same as a failed set.
        /// </summary>
        public bool SetProperty(string? cameraId, string property, string value)
        {
            var driver = GetDriver(cameraId);
            return driver?.SetProperty(property, value) == true;
        }

        public string? GetProperty(string? cameraId, string property)
        {
            return GetDriver(cameraId)?.GetProperty(property);
        }

        public IReadOnlyList<string> GetPropertyChoices(string? cameraId, string property)
        {
            var driver = GetDriver(cameraId);
            return driver?.GetPropertyChoices(property) ?? Array.Empty<string>();
        }

        /// <summary>
        /// Each focus call resolves the camera through GetDriver, so it can trigger the same
        /// pruning and discovery, and a missing camera gives false.
        /// </summary>
        public bool FocusNear(string? cameraId, int level = 1) => GetDriver(cameraId)?.FocusNear(level) == true;
        public bool FocusFar(string? cameraId, int level = 1) => GetDriver(cameraId)?.FocusFar(level) == true;
        public bool AutoFocus(string? cameraId) => GetDriver(cameraId)?.AutoFocus() == true;

        public Dictionary<string, object> GetCapabilities(string? cameraId = null)
        {
            var driver = GetDriver(cameraId);
            // A missing camera gives a one-entry map with "connected" set to false rather than
            // null, so callers can always read the result.
            if (driver == null) return new Dictionary<string, object> { ["connected"] = false };
            return driver.GetCapabilities();
        }

        public void StartLiveView(string? cameraId = null)
        {
            // The first resolve runs without the lock; only if it fails does a discovery pass run
            // under the lock, followed by one more try. A camera that still cannot be resolved
            // returns quietly without an error.
            string? targetId = ResolveCameraId(cameraId);
            if (string.IsNullOrWhiteSpace(targetId))
            {
                lock (_stateLock)
                {
                    DiscoverAllCamerasInternal();
                    targetId = ResolveCameraId(cameraId);
                }
                if (string.IsNullOrWhiteSpace(targetId)) return;
            }

            if (!_drivers.TryGetValue(targetId!, out var driver)) return;

            // Starting live view also makes this camera the active one, so the HTTP server serves
            // its frames on the default stream.
            lock (_stateLock)
            {
                _activeCameraId = targetId;
                _httpServer.ActiveCameraId = targetId;
            }

            // If this camera already has a live pipeline, a repeated start call must not tear
            // down the running loop; only restart EVF on the driver if it has stopped.
            if (_liveViewCancelTokens.ContainsKey(targetId!))
            {
                if (!driver.IsLiveViewRunning)
                {
                    try { driver.StartLiveView(); } catch { }
                }
                return;
            }

            // Fresh start for this camera id.
            var cts = new CancellationTokenSource();
            var token = cts.Token;
            _liveViewCancelTokens[targetId!] = cts;
            try
            {
                driver.StartLiveView();
            }
            catch
            {
                _liveViewCancelTokens.TryRemove(targetId!, out _);
                cts.Dispose();
                throw;
            }

            // Background thread, so it never keeps the process alive. It runs until the token is
            // cancelled or the driver stops reporting connected, and it disposes its own token
            // source on the way out.
            new Thread(() =>
            {
                // Sony bodies are paced at 20 ms per frame; Canon/Nikon use 28 ms.
                int frameDelayMs = driver.Manufacturer.Equals("Sony", StringComparison.OrdinalIgnoreCase) ? 20 : 28;
                var frameSw = System.Diagnostics.Stopwatch.StartNew();
                var stallSw = System.Diagnostics.Stopwatch.StartNew();
                int stallAttempts = 0;
                try
                {
                    while (!token.IsCancellationRequested && driver.IsConnected)
                    {
                        // Hold off while a capture is in flight; the loop resumes once it completes.
                        if (IsCapturePaused(targetId!))
                        {
                            stallSw.Restart();
                            stallAttempts = 0;
                            Thread.Sleep(25);
                            continue;
                        }

                        frameSw.Restart();
                        bool frameSucceeded = false;
                        try
                        {
                            // Pooled live-view frame; the buffer is always released in the finally.
                            var pooled = driver.GetLiveViewFramePooled();
                            if (pooled != null)
                            {
                                try
                                {
                                    if (pooled.Length > 0)
                                    {
                                        frameSucceeded = true;
                                        stallSw.Restart();
                                        stallAttempts = 0;

                                        // A single counter is shared by every camera's thread, so
                                        // frame ids rise across all cameras and stay unique.
                                        long frameId = Interlocked.Increment(ref _globalFrameId);
                                        bool isActive = string.Equals(driver.CameraId, _activeCameraId, StringComparison.OrdinalIgnoreCase);

                                        // Always broadcast over HTTP (isActive just controls cache vs non-cache path).
                                        _httpServer.BroadcastFrame(driver.CameraId, pooled, frameId, isActive);

                                        // MMF fallback for non-HTTP consumers: only allocate and
                                        // dispatch the C# event when no HTTP clients are connected.
                                        if (_httpServer.ActiveClientCount == 0)
                                        {
                                            if (isActive)
                                            {
                                                _mmfFallback.WriteFrame(pooled.Buffer, pooled.Length, frameId);
                                            }
                                            var evt = LiveViewFrameReceived;
                                            if (evt != null)
                                            {
                                                // Copy out only for the event consumer
                                                var copy = new byte[pooled.Length];
                                                Buffer.BlockCopy(pooled.Buffer, 0, copy, 0, pooled.Length);
                                                evt.Invoke(this, new LiveViewFrameEventArgs(driver.CameraId, copy, frameId, DateTime.UtcNow));
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    pooled.Release();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            BaseCameraDevice.Log.Warn("LiveView loop error for " + driver.CameraId, ex);
                        }

                        // Checked before stall handling, so a stop request is never mistaken for a
                        // stall and does not trigger an EVF restart.
                        if (token.IsCancellationRequested) break;

                        // Stall detection & recovery
                        if (!frameSucceeded && !IsCapturePaused(targetId!) && stallSw.ElapsedMilliseconds >= 5000)
                        {
                            stallAttempts++;
                            stallSw.Restart();
                            BaseCameraDevice.Log.Warn($"LiveView stall detected for {driver.CameraId} (attempt {stallAttempts}/3); restarting EVF.");
                            try { driver.StartLiveView(); } catch { }
                            if (stallAttempts >= 3)
                            {
                                bool aliveAfterReset = false;
                                try { aliveAfterReset = driver.KeepAlive(); } catch { }
                                if (!aliveAfterReset)
                                {
                                    BaseCameraDevice.Log.Warn($"LiveView camera {driver.CameraId} unresponsive after 3 stall restarts; disconnecting.");
                                    UnregisterDriverById(targetId!);
                                    return;
                                }
                                stallAttempts = 0;
                            }
                        }

                        // Example with the 28 ms pace: a frame that took 10 ms sleeps max(4, 28 −
                        // 10) = 18 ms. One that took 60 ms is above 45, so the target becomes 40,
                        // and max(4, 40 − 60) gives a 4 ms sleep. A failed frame always sleeps 25
                        // ms.
                        long elapsed = frameSw.ElapsedMilliseconds;
                        // When the camera is slow to deliver a frame, subtract the time already
                        // spent from the pacing delay, keeping a small floor so the loop still yields.
                        int targetMs = elapsed > 45
                            ? Math.Max(frameDelayMs, 40)
                            : frameDelayMs;
                        int remainingDelay = frameSucceeded
                            ? (int)Math.Max(4L, targetMs - elapsed)
                            : 25;
                        Thread.Sleep(remainingDelay);
                    }
                }
                finally
                {
                    try { cts.Dispose(); } catch { }
                }
            })
            { Name = "TalterenLiveView_" + targetId, IsBackground = true, Priority = ThreadPriority.AboveNormal }.Start();
        }

        public void StopLiveView(string? cameraId = null)
        {
            // An id that is no longer registered still stops its loop.
            var targetId = ResolveCameraId(cameraId) ?? cameraId;
            if (string.IsNullOrWhiteSpace(targetId)) return;

            _drivers.TryGetValue(targetId, out var driver);
            StopLiveViewLoop(targetId, driver);
        }

        /// <summary>
        /// Removing the entry first means a repeat stop finds nothing to cancel.
        /// ObjectDisposedException is caught because the loop thread disposes its token source when
        /// it exits.
        /// </summary>
        private void StopLiveViewLoop(string id, ICameraDriver? driver)
        {
            if (_liveViewCancelTokens.TryRemove(id, out var cts))
            {
                try { cts.Cancel(); } catch (ObjectDisposedException) { }
            }

            // The driver's EVF is stopped even if no loop was registered for the id.
            driver?.StopLiveView();
        }

        /// <summary>
        /// A camera that cannot be resolved fails fast with duration 0, using "unknown" as the id
        /// when nothing was resolved. The pause count goes up before any wait and down in finally,
        /// and never below zero, so overlapping captures keep the camera paused until the last one
        /// ends.
        /// </summary>
        public async Task<CaptureResult> CapturePhotoAsync(string? cameraId, string outputPath, bool noAf = true, int timeoutMs = 15000)
        {
            var targetId = ResolveCameraId(cameraId);
            if (string.IsNullOrWhiteSpace(targetId) || !_drivers.TryGetValue(targetId, out var driver))
            {
                return CaptureResult.CreateFailure(targetId ?? "unknown", "Camera not found or not connected", 0);
            }

            _capturePauseCount.AddOrUpdate(targetId, 1, (_, c) => c + 1);
            try
            {
                // Give the live-view thread a moment to yield before the capture starts.
                if (_liveViewCancelTokens.ContainsKey(targetId))
                {
                    await Task.Delay(40);
                }

                return await driver.CapturePhotoAsync(outputPath, noAf, timeoutMs);
            }
            finally
            {
                _capturePauseCount.AddOrUpdate(targetId, 0, (_, c) => Math.Max(0, c - 1));
            }
        }

        /// <summary>
        /// Setting the flag first makes a running keep-alive tick or removal pass stop at its next
        /// check. Loops are cancelled and drivers disposed before the watcher is unhooked, and the
        /// HTTP server and shared memory are disposed last. A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            try { _keepAliveTimer?.Dispose(); _keepAliveTimer = null; } catch { }

            // Tokens are only cancelled here, not disposed; each loop thread disposes its own
            // token source when it sees the cancellation and exits.
            foreach (var kvp in _liveViewCancelTokens)
            {
                try { kvp.Value.Cancel(); } catch { }
            }
            _liveViewCancelTokens.Clear();

            // Drivers are disposed without a call to StopLiveView; no disconnected events are
            // raised for them.
            foreach (var driver in _drivers.Values)
            {
                try { driver.Dispose(); } catch { }
            }
            _drivers.Clear();

            if (_deviceWatcher != null)
            {
                try
                {
                    _deviceWatcher.DeviceArrived -= OnDeviceWatcherArrived;
                    _deviceWatcher.DeviceRemoved -= OnDeviceWatcherRemoved;
                    _deviceWatcher.PowerResumed -= OnPowerResumed;
                    _deviceWatcher.Dispose();
                    _deviceWatcher = null;
                }
                catch { }
            }

            try { _httpServer.Dispose(); } catch { }
            try { _mmfFallback.Dispose(); } catch { }
        }
    }
}
