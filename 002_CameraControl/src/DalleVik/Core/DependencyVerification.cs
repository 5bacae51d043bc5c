/*
 * Runs a staged self-check of the camera stack. Each stage returns true on success, or writes one
 * reason to standard error and returns false. Early stages resolve vendor SDK types and use
 * reflection to inspect DTOs, driver interfaces and manager members. Later stages exercise hotplug
 * polling and debouncing, the memory-mapped and mailbox frame paths, a live HTTP MJPEG server on
 * loopback, and the JSON command dispatcher. VerifyAllMilestones runs the five stages in order and
 * stops at the first failure; the async stages are started through Task.Run and blocked on from
 * synchronous wrappers, bind fixed local ports, and remove their temporary files and folders in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CameraControl.Devices;
using CameraControl.Devices.Canon;
using CameraControl.Devices.Nikon;
using CameraControl.Devices.Sony;
using PortableDeviceLib;
using Canon.Eos.Framework;
using CameraControl.Core;
using CameraControl.Drivers;
using CameraControl.Hotplug;
using CameraControl.Streaming;

namespace DalleVik.Core
{
    /// <summary>
    /// Only static methods and no fields, so the stages share no data and each can be called on its
    /// own, though VerifyAllMilestones fixes an order.
    /// </summary>
    public static class DependencyVerification
    {
        /// <summary>
        /// Passes when every listed SDK and device type resolves. typeof produces a Type object for
        /// any type that compiles and loads, so the outcome rests on each referenced assembly
        /// loading. A missing assembly appears as an exception when the method is prepared, and
        /// when called from VerifyAllMilestones its catch reports that as a failure.
        /// </summary>
        public static bool VerifyDependencies()
        {
            // The types cover the shared device interface and manager plus classes from each
            // vendor-specific namespace, so one call touches every vendor assembly.
            Type iCameraDeviceType = typeof(ICameraDevice);
            Type cameraDeviceManagerType = typeof(CameraDeviceManager);
            Type canonEosType = typeof(CanonEos);
            Type nikonBaseType = typeof(NikonBase);
            Type sonyMtpCameraType = typeof(SonyMtpCamera);
            Type stillImageDeviceType = typeof(StillImageDevice);
            Type eosCameraType = typeof(EosCamera);

            return iCameraDeviceType != null &&
                   cameraDeviceManagerType != null &&
                   canonEosType != null &&
                   nikonBaseType != null &&
                   sonyMtpCameraType != null &&
                   stillImageDeviceType != null &&
                   eosCameraType != null;
        }

        /// <summary>
        /// Checks the second stage by shape and behaviour: required property names on two DTOs,
        /// interface implementation by the manager and the three drivers, DTO construction, and the
        /// process-name matcher of PtpConflictResolver. Stops at the first mismatch and names it on
        /// standard error.
        /// </summary>
        public static bool VerifyMilestoneM2()
        {
            // 1. Assert DTOs properties exist
            Type cameraInfoType = typeof(CameraControl.Core.CameraInfo);
            Type captureResultType = typeof(CameraControl.Core.CaptureResult);
            
            // GetProperty matches the exact, case-sensitive name among public properties, so
            // renaming or recasing any of these eleven members fails the check even if the class
            // still compiles.
            string[] cameraInfoProps = new[] { "Id", "Model", "Manufacturer", "SerialNumber", "Battery", "IsConnected", "IsBusy", "CurrentMode", "Iso", "ShutterSpeed", "Aperture" };
            foreach (string prop in cameraInfoProps)
            {
                // Only presence is tested; the property's type, setter accessibility and whether
                // it is static are not checked.
                PropertyInfo? p = cameraInfoType.GetProperty(prop);
                if (p == null)
                {
                    // The first missing name is reported and the rest of the list is skipped.
                    Console.Error.WriteLine("Missing CameraInfo property: " + prop);
                    return false;
                }
            }

            // Five result fields are required, under the same lookup rule as above.
            string[] captureResultProps = new[] { "Success", "FilePath", "ErrorMessage", "ElapsedMs", "CameraId" };
            foreach (string prop in captureResultProps)
            {
                PropertyInfo? p = captureResultType.GetProperty(prop);
                if (p == null)
                {
                    Console.Error.WriteLine("Missing CaptureResult property: " + prop);
                    return false;
                }
            }

            // 2. Assert Interfaces and Classes exist
            Type iUniversalCameraManagerType = typeof(IUniversalCameraManager);
            // IsAssignableFrom on the interface type asks whether the class can be assigned to it,
            // which holds when it implements the interface directly or through a base class.
            Type universalCameraManagerType = typeof(UniversalCameraManager);
            Type iCameraDriverType = typeof(ICameraDriver);
            Type canonDriverType = typeof(CanonDriver);
            Type nikonDriverType = typeof(NikonDriver);
            Type sonyDriverType = typeof(SonyDriver);

            if (!iUniversalCameraManagerType.IsAssignableFrom(universalCameraManagerType))
            {
                Console.Error.WriteLine("UniversalCameraManager does not implement IUniversalCameraManager");
                return false;
            }
            // All three drivers share one message, so a failure here does not say which driver
            // lacks the interface.
            if (!iCameraDriverType.IsAssignableFrom(canonDriverType) || 
                !iCameraDriverType.IsAssignableFrom(nikonDriverType) || 
                !iCameraDriverType.IsAssignableFrom(sonyDriverType))
            {
                Console.Error.WriteLine("Drivers do not implement ICameraDriver");
                return false;
            }

            // 3. Simple DTO behavior check
            var info = new CameraControl.Core.CameraInfo("test_1", "Z 6", "Nikon", "123456");
            // CreateSuccess receives camera id, output path and elapsed milliseconds; the check
            // below expects Success to be set and 125 to come back unchanged as ElapsedMs.
            var result = CameraControl.Core.CaptureResult.CreateSuccess("test_1", @"D:\test.jpg", 125);

            // info.Id must equal the first constructor argument; the other three constructor
            // values are not compared.
            if (info.Id != "test_1" || !result.Success || result.ElapsedMs != 125)
            {
                Console.Error.WriteLine("DTO behavior verification failed");
                return false;
            }

            // 4. PtpConflictResolver matching logic check (no actual killing)
            if (!PtpConflictResolver.IsCompetingProcessName("EOS Utility", null) ||
                !PtpConflictResolver.IsCompetingProcessName("EOS Utility 3.exe", null) ||
                !PtpConflictResolver.IsCompetingProcessName("EU3Launcher", null) ||
                !PtpConflictResolver.IsCompetingProcessName("EOSWebcamUtility", null) ||
                !PtpConflictResolver.IsCompetingProcessName("CameraWindow", null) ||
                !PtpConflictResolver.IsCompetingProcessName("Remote", () => @"C:\Program Files\Sony\Imaging Edge Desktop\Remote.exe") ||
                PtpConflictResolver.IsCompetingProcessName("Remote", () => @"C:\Windows\System32\mstsc.exe") ||
                PtpConflictResolver.IsCompetingProcessName("explorer", null))
            {
                // Reached when any expectation above fails. Five names must match with no path
                // provider, with or without an .exe suffix. The generic name Remote must match
                // when its provider returns a path inside a vendor program folder and must not
                // match for the system-folder path. explorer must not match. Passing lambdas lets
                // the check supply an executable path without a real process.
                Console.Error.WriteLine("PtpConflictResolver matching verification failed");
                return false;
            }

            // Reached only when all four groups pass.
            return true;
        }

        /// <summary>
        /// Checks the hotplug stage: interface constants, brand detection from device paths, the
        /// three readiness pollers driven by fake probes, a live notification window, debounce
        /// collapsing of simulated events, and the manager's hotplug members. Everything runs
        /// inside one try, so any exception, including one from reflection or window creation,
        /// becomes a logged false result.
        /// </summary>
        public static bool VerifyMilestoneM3()
        {
            try
            {
                // 1. Type Presence
                Type watcherType = typeof(Win32DeviceWatcher);
                // As in the dependency check, reaching the null test means these hotplug types
                // resolved.
                Type argsType = typeof(DeviceHotplugEventArgs);
                Type eventTypeEnum = typeof(HotplugEventType);
                Type hintEnum = typeof(CameraBrandHint);

                if (watcherType == null || argsType == null || eventTypeEnum == null || hintEnum == null)
                {
                    Console.Error.WriteLine("Milestone M3 types missing");
                    return false;
                }

                // 2. Device Interface GUID Check
                if (Win32DeviceWatcher.GUID_DEVINTERFACE_WPD != new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33") ||
                    Win32DeviceWatcher.GUID_DEVINTERFACE_IMAGE != new Guid("6BDD1FC6-810F-11D0-BEC7-08002BE2092F"))
                {
                    // The two constants must equal these exact values; Guid comparison is by
                    // value, so letter case in the literals does not matter.
                    Console.Error.WriteLine("Milestone M3 device interface GUID mismatch");
                    return false;
                }

                // 3. Brand Hint Detection
                string canonPath = @"\\?\USB#VID_04A9&PID_32FD#123#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
                // The four paths differ only in their vendor, product and serial segments, and
                // their trailing interface segment is the first constant above in lower case.
                // canonPath is reused for the arrival simulation and nikonPath for the removal
                // simulation.
                string nikonPath = @"\\?\USB#VID_04B0&PID_0442#456#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
                string sonyPath = @"\\?\USB#VID_054C&PID_0BD4#789#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
                string noBrandPath = @"\\?\USB#VID_1234&PID_5678#000#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";

                // Unknown is required for the fourth path, so the detector must fall back when the
                // vendor segment is not one it recognises.
                if (Win32DeviceWatcher.DetectBrandHint(canonPath) != CameraBrandHint.Canon ||
                    Win32DeviceWatcher.DetectBrandHint(nikonPath) != CameraBrandHint.Nikon ||
                    Win32DeviceWatcher.DetectBrandHint(sonyPath) != CameraBrandHint.Sony ||
                    Win32DeviceWatcher.DetectBrandHint(noBrandPath) != CameraBrandHint.Unknown)
                {
                    Console.Error.WriteLine("Brand hint detection failed");
                    return false;
                }

                // 4. Nikon readiness loop test
                int nikonAttempts = 0;
                // The fake status probe counts its calls and switches to a second status code on
                // its third call. The check requires the poller to accept that code as ready and
                // to stop calling at once, so exactly three calls occur.
                bool nikonOk = Win32DeviceWatcher.PollNikonDeviceReady(() => {
                    nikonAttempts++;
                    return nikonAttempts >= 3 ? 0x2001ul : 0x2019ul;
                }, null, 30, 1);
                // Both conditions matter: returning true before the ready code, or calling again
                // after it, would change nikonAttempts from 3.
                if (!nikonOk || nikonAttempts != 3)
                {
                    Console.Error.WriteLine($"Nikon readiness loop test failed: ready={nikonOk}, attempts={nikonAttempts}");
                    return false;
                }

                // A probe stuck on the not-ready code must end in false. If the poller had no
                // limit, this call would not return and the stage would hang.
                bool nikonNotReady = Win32DeviceWatcher.PollNikonDeviceReady(() => 0x2019ul, null, 5, 1);
                if (nikonNotReady)
                {
                    Console.Error.WriteLine("Nikon readiness exhaustion test failed");
                    return false;
                }

                // 5. Canon session rebind test
                int canonAttempts = 0;
                // Same pattern for the session poller: zero on the third call counts as ready, and
                // the earlier nonzero code must lead to another try. IntPtr.Zero is passed for the
                // pointer argument.
                bool canonOk = Win32DeviceWatcher.PollCanonSessionReady(() => {
                    canonAttempts++;
                    return canonAttempts >= 3 ? 0u : 0xA102u;
                }, IntPtr.Zero, 8, 1);
                if (!canonOk || canonAttempts != 3)
                {
                    Console.Error.WriteLine($"Canon readiness loop test failed: ready={canonOk}, attempts={canonAttempts}");
                    return false;
                }

                // A constant nonzero code different from the one above must also end in false
                // rather than be reported as ready.
                bool canonNotReady = Win32DeviceWatcher.PollCanonSessionReady(() => 0x81u, IntPtr.Zero, 4, 1);
                if (canonNotReady)
                {
                    Console.Error.WriteLine("Canon readiness exhaustion test failed");
                    return false;
                }

                // 6. Sony SDK handshake test
                int sonyAttempts = 0;
                // Here the probe returns a bool directly; true on the third call must end the loop
                // after exactly three calls.
                bool sonyOk = Win32DeviceWatcher.PollSonySdioHandshake(() => {
                    sonyAttempts++;
                    return sonyAttempts >= 3;
                }, null, 35, 1);
                if (!sonyOk || sonyAttempts != 3)
                {
                    Console.Error.WriteLine($"Sony readiness loop test failed: ready={sonyOk}, attempts={sonyAttempts}");
                    return false;
                }

                // A probe that never succeeds must exhaust the poller and return false.
                bool sonyNotReady = Win32DeviceWatcher.PollSonySdioHandshake(() => false, null, 5, 1);
                if (sonyNotReady)
                {
                    Console.Error.WriteLine("Sony readiness exhaustion test failed");
                    return false;
                }

                // 7. Window Initialization and Registration
                using (var watcher = new Win32DeviceWatcher(100))
                {
                    // Start must have created the message window by the time it returns, because
                    // IsWindowCreated and WindowHandle are read straight after it.
                    watcher.Start();
                    if (!watcher.IsRunning || !watcher.IsWindowCreated || watcher.WindowHandle == IntPtr.Zero)
                    {
                        Console.Error.WriteLine("Win32DeviceWatcher window initialization failed");
                        return false;
                    }
                    // At least two notification registrations are required; a watcher that
                    // registered fewer fails even though its window exists.
                    if (watcher.RegisteredNotificationCount < 2)
                    {
                        Console.Error.WriteLine($"Insufficient notification registrations: {watcher.RegisteredNotificationCount}");
                        return false;
                    }

                    // 8. Simulate rapid device arrival collapsing in debounce window
                    int arrivedCount = 0;
                    // Holds the most recent event args so the brand carried through the debounce
                    // path can be checked afterwards.
                    DeviceHotplugEventArgs? lastArrived = null;
                    // Attached before any simulated arrival so none can be missed. Interlocked
                    // guards the count because the debounced event may be raised on a timer thread
                    // rather than this one.
                    watcher.DeviceArrived += (s, e) => {
                        System.Threading.Interlocked.Increment(ref arrivedCount);
                        lastArrived = e;
                    };

                    // Simulate 5 rapid arrivals
                    for (int i = 0; i < 5; i++)
                    {
                        // Five calls 10 ms apart span roughly 50 ms, inside the watcher's debounce
                        // window, so a working debounce collapses them into one DeviceArrived
                        // event.
                        watcher.SimulateDeviceArrival(canonPath, CameraBrandHint.Canon, debounce: true);
                        // The sleeps spread the calls in time, so the check covers events arriving
                        // in sequence and not only in the same instant.
                        System.Threading.Thread.Sleep(10);
                    }

                    // 250 ms leaves more than twice the window for the single delayed event to
                    // fire before counting.
                    System.Threading.Thread.Sleep(250); // Wait for debounce (100ms) to fire

                    // Exactly one event is required: zero means the debounce never fired, and more
                    // than one means the arrivals were not merged. The brand must also survive the
                    // merge.
                    if (arrivedCount != 1 || lastArrived == null || lastArrived.BrandHint != CameraBrandHint.Canon)
                    {
                        Console.Error.WriteLine($"Debounce arrival collapsing failed: arrivedCount={arrivedCount}");
                        return false;
                    }

                    // 9. Simulate rapid device removal collapsing
                    int removedCount = 0;
                    // Attached only now, so the arrival phase cannot affect removedCount.
                    watcher.DeviceRemoved += (s, e) => System.Threading.Interlocked.Increment(ref removedCount);

                    // Simulate 4 rapid removals
                    for (int i = 0; i < 4; i++)
                    {
                        // Four removals of a different device path, again 10 ms apart, must also
                        // collapse into one DeviceRemoved event.
                        watcher.SimulateDeviceRemoval(nikonPath, CameraBrandHint.Nikon, debounce: true);
                        System.Threading.Thread.Sleep(10);
                    }

                    // Same settling margin as the arrival phase.
                    System.Threading.Thread.Sleep(250);

                    if (removedCount != 1)
                    {
                        Console.Error.WriteLine($"Debounce removal collapsing failed: removedCount={removedCount}");
                        return false;
                    }

                    // Stop runs only on the success path; on an early return, the using block's
                    // Dispose releases the watcher instead.
                    watcher.Stop();
                }

                // 10. Assert UniversalCameraManager API integrations exist
                Type managerType = typeof(UniversalCameraManager);
                // GetMethod with only a name throws AmbiguousMatchException when more than one
                // public method has that name. The catch below turns that into a false result, as
                // with a missing member.
                if (managerType.GetProperty("DeviceWatcher") == null ||
                    managerType.GetMethod("ReenumerateCamerasAsync") == null)
                {
                    Console.Error.WriteLine("UniversalCameraManager hotplug integration members missing");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Both message and stack trace are written so a failure deep in the watcher can be
                // located; the stage still reports false instead of throwing.
                Console.Error.WriteLine("VerifyMilestoneM3 exception: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Synchronous entry for the streaming stage. Any exception from the async body, such as an
        /// HTTP timeout or a missing JSON property, is logged and turned into false.
        /// </summary>
        public static bool VerifyMilestoneM4()
        {
            // Starting the async body through Task.Run makes its continuations resume on pool
            // threads rather than a captured synchronization context, so blocking here with
            // GetResult cannot wait on itself. GetResult also rethrows the original exception
            // rather than an AggregateException, which keeps the logged message direct.
            try
            {
                // Run on a background thread
                return System.Threading.Tasks.Task.Run(VerifyMilestoneM4Async).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("VerifyMilestoneM4 exception: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Exercises the streaming pieces from smallest to largest: type and member presence, a
        /// memory-mapped frame round trip, the mailbox's keep-latest rule, then a real HTTP server
        /// on loopback with JSON endpoints, CORS headers and MJPEG streams, and finally the
        /// manager's ownership of the server and fallback. Each step returns false on the first
        /// mismatch, and using declarations release resources even on early return.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> VerifyMilestoneM4Async()
        {
            // 1. Assert types and properties
            Type httpLiveViewServerType = typeof(HttpLiveViewServer);
            // As in the earlier stages, these null checks pass once the types resolve.
            Type clientMailboxType = typeof(ClientMailbox);
            Type mmfFallbackType = typeof(MmfLiveViewFallback);
            Type statusType = typeof(CameraStreamStatus);
            Type iUniversalType = typeof(IUniversalCameraManager);

            if (httpLiveViewServerType == null ||
                clientMailboxType == null ||
                mmfFallbackType == null ||
                statusType == null)
            {
                Console.Error.WriteLine("Milestone M4 streaming types missing");
                return false;
            }
            // The members are looked up on the interface type, so the properties must be declared
            // on the interface itself, not only on the implementing class.
            if (iUniversalType.GetProperty("HttpServer") == null ||
                iUniversalType.GetProperty("MmfFallback") == null)
            {
                Console.Error.WriteLine("IUniversalCameraManager missing HttpServer or MmfFallback properties");
                return false;
            }

            // 2. Memory-Mapped File Fallback ring buffer unit test
            string tempMmfPath = Path.Combine(Path.GetTempPath(), $"talteren_test_mmf_{Guid.NewGuid():N}.bin");
            // A fresh GUID in "N" format gives 32 hex digits without hyphens, so repeated or
            // parallel runs do not collide on one backing file.
            try
            {
                // The size argument is 5242880 bytes, which is 5 × 1024 × 1024; the 14-byte frame
                // below fits many times over.
                using (var mmf = new MmfLiveViewFallback(tempMmfPath, 5242880))
                {
                    // Both the return value and IsInitialized must agree that the mapping is ready
                    // before any frame is written.
                    if (!mmf.Initialize() || !mmf.IsInitialized)
                    {
                        Console.Error.WriteLine("MmfLiveViewFallback initialization failed");
                        return false;
                    }

                    byte[] testData = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00, 0x01, 0xFF, 0xD9 };
                    // The frame is written with id 42, so the read below can tell it apart from a
                    // default or stale id.
                    if (!mmf.WriteFrame(testData, 42))
                    {
                        Console.Error.WriteLine("MmfLiveViewFallback WriteFrame returned false");
                        return false;
                    }

                    // ReadLatestFrame returns bytes and id together. The exact byte sequence is
                    // demanded back, so a length off by even one byte fails SequenceEqual.
                    var (data, frameId) = mmf.ReadLatestFrame();
                    if (data == null || frameId != 42 || !data.SequenceEqual(testData))
                    {
                        Console.Error.WriteLine("MmfLiveViewFallback ReadLatestFrame data mismatch");
                        return false;
                    }
                }
            }
            finally
            {
                // Runs after the using block has disposed the fallback object. A failed delete is
                // swallowed, so cleanup cannot turn a pass into an exception.
                try { if (File.Exists(tempMmfPath)) File.Delete(tempMmfPath); } catch { }
            }

            // 3. ClientMailbox behavior test
            using (var mailbox = new ClientMailbox())
            {
                // Three frames are posted before anyone waits, so the mailbox must keep only the
                // newest and count the others as dropped.
                mailbox.PostFrame(new byte[] { 1, 2, 3 }, 101);
                mailbox.PostFrame(new byte[] { 4, 5, 6 }, 102);
                mailbox.PostFrame(new byte[] { 7, 8, 9 }, 103);

                // The one-second token bounds the wait, so a mailbox that yields no frame cannot
                // hang the stage.
                using (var mbCts = new System.Threading.CancellationTokenSource(1000))
                {
                    // The returned frame is pooled and must be released exactly once; the finally
                    // does this on both the pass and fail paths.
                    var (readPooled, readId) = await mailbox.WaitForNextFrameAsync(mbCts.Token);
                    try
                    {
                        // Length is checked before Buffer[0] is read. A first byte of 7 identifies
                        // the frame posted with id 103, confirming that the id and the bytes
                        // belong together.
                        if (readPooled == null || readId != 103 || readPooled.Length < 1 || readPooled.Buffer[0] != 7)
                        {
                            Console.Error.WriteLine("ClientMailbox failed to return freshest frame");
                            return false;
                        }
                    }
                    finally
                    {
                        // The null-conditional call skips the release when the wait produced no
                        // frame.
                        readPooled?.Release();
                    }

                    // Two of the three posts were superseded before the read, so the count must be
                    // exactly 2.
                    if (mailbox.DroppedCount != 2)
                    {
                        Console.Error.WriteLine($"ClientMailbox DroppedCount mismatch: {mailbox.DroppedCount} (expected 2)");
                        return false;
                    }
                }
            }

            // 4. HttpLiveViewServer endpoints and active streams test
            int testPort = 58432;
            // The server receives these statuses through a lambda that returns this list; /cameras
            // is expected below to report both entries.
            var testStatuses = new List<CameraStreamStatus>
            {
                new CameraStreamStatus
                {
                    // Each StreamUrl is built from testPort, so the URLs point at the server
                    // started below.
                    Id = "canon_r5_test",
                    Model = "Canon EOS R5",
                    Manufacturer = "Canon",
                    IsConnected = true,
                    IsLiveViewRunning = true,
                    StreamUrl = $"http://127.0.0.1:{testPort}/liveview/canon_r5_test"
                },
                new CameraStreamStatus
                {
                    Id = "sony_a74_test",
                    Model = "Sony ILCE-7M4",
                    Manufacturer = "Sony",
                    IsConnected = true,
                    IsLiveViewRunning = true,
                    StreamUrl = $"http://127.0.0.1:{testPort}/liveview/sony_a74_test"
                }
            };

            // A fixed port makes the stage depend on that port being free on this machine.
            using var server = new HttpLiveViewServer(testPort, () => testStatuses);
            if (!server.Start() || !server.IsRunning)
            {
                Console.Error.WriteLine($"HttpLiveViewServer failed to start on port {testPort}");
                return false;
            }

            // A five-second client timeout bounds the plain requests; the streaming requests below
            // also take streamCts.
            using var httpClient = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };

            // 4a. Test /health endpoint
            var healthResp = await httpClient.GetAsync($"http://127.0.0.1:{testPort}/health");
            // Only a success status is required here; the payload is checked separately.
            if (!healthResp.IsSuccessStatusCode)
            {
                Console.Error.WriteLine($"/health returned HTTP {healthResp.StatusCode}");
                return false;
            }
            // The CORS header is looked up in the response headers, which is where HttpClient
            // places it, not in the content headers.
            if (!healthResp.Headers.Contains("Access-Control-Allow-Origin"))
            {
                Console.Error.WriteLine("/health missing CORS header Access-Control-Allow-Origin");
                return false;
            }
            string healthText = await healthResp.Content.ReadAsStringAsync();
            // GetProperty throws if a field is missing, and GetString or GetInt32 throw on the
            // wrong JSON kind. Both cases end in the wrapper's catch rather than this branch.
            using (var healthDoc = System.Text.Json.JsonDocument.Parse(healthText))
            {
                var root = healthDoc.RootElement;
                // The port in the payload must match testPort, showing that the server reports the
                // port it was started on.
                if (root.GetProperty("status").GetString() != "ok" ||
                    root.GetProperty("server").GetString() != "HttpLiveViewServer" ||
                    root.GetProperty("port").GetInt32() != testPort)
                {
                    Console.Error.WriteLine("/health returned unexpected payload: " + healthText);
                    return false;
                }
            }

            // 4b. Test /cameras endpoint
            var camsResp = await httpClient.GetAsync($"http://127.0.0.1:{testPort}/cameras");
            if (!camsResp.IsSuccessStatusCode)
            {
                Console.Error.WriteLine($"/cameras returned HTTP {camsResp.StatusCode}");
                return false;
            }
            string camsText = await camsResp.Content.ReadAsStringAsync();
            using (var camsDoc = System.Text.Json.JsonDocument.Parse(camsText))
            {
                var rootArray = camsDoc.RootElement;
                // The root must be a JSON array holding exactly the two statuses given to the
                // server.
                if (rootArray.ValueKind != System.Text.Json.JsonValueKind.Array || rootArray.GetArrayLength() != 2)
                {
                    Console.Error.WriteLine("/cameras unexpected array count: " + camsText);
                    return false;
                }
            }

            // 4c. Test CORS Preflight OPTIONS /liveview/canon_r5_test
            var optionsReq = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Options, $"http://127.0.0.1:{testPort}/liveview/canon_r5_test");
            // A preflight needs only the headers; the body is not read.
            var optionsResp = await httpClient.SendAsync(optionsReq);
            if (!optionsResp.Headers.Contains("Access-Control-Allow-Origin") ||
                !optionsResp.Headers.Contains("Access-Control-Allow-Methods"))
            {
                Console.Error.WriteLine("OPTIONS preflight missing required CORS headers");
                return false;
            }

            // 4d. Test MJPEG streaming with pushed broadcast frames
            server.ActiveCameraId = "canon_r5_test"; // mark canon_r5 as active

            // The frame is broadcast before either client connects. The reads below therefore
            // require the server to hand a joining client the last broadcast frame. With
            // ActiveCameraId set just above, the /liveview/active stream must receive it too. Its
            // 8-byte length is what the reads wait for.
            byte[] frame1 = new byte[] { 0xFF, 0xD8, 0x11, 0x22, 0x33, 0x44, 0xFF, 0xD9 }; // 8 bytes total
            server.BroadcastFrame("canon_r5_test", frame1, 201, isActive: true);

            // Open MJPEG streams for Canon (by path) and Active (by path)
            using var streamCts = new System.Threading.CancellationTokenSource(5000);
            // ResponseHeadersRead makes GetAsync return once headers arrive. With the default
            // option, it would try to buffer the endless multipart body and wait until timeout.
            var canonStreamResp = await httpClient.GetAsync($"http://127.0.0.1:{testPort}/liveview/canon_r5_test", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, streamCts.Token);
            var activeStreamResp = await httpClient.GetAsync($"http://127.0.0.1:{testPort}/liveview/active", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, streamCts.Token);

            // MediaType excludes parameters such as the boundary, so only the bare media type is
            // compared.
            if (canonStreamResp.StatusCode != System.Net.HttpStatusCode.OK ||
                canonStreamResp.Content.Headers.ContentType?.MediaType != "multipart/x-mixed-replace")
            {
                Console.Error.WriteLine($"Canon stream header invalid: {canonStreamResp.Content.Headers.ContentType}");
                return false;
            }
            if (activeStreamResp.StatusCode != System.Net.HttpStatusCode.OK ||
                activeStreamResp.Content.Headers.ContentType?.MediaType != "multipart/x-mixed-replace")
            {
                Console.Error.WriteLine($"Active stream header invalid: {activeStreamResp.Content.Headers.ContentType}");
                return false;
            }

            // Read first frame from Canon stream
            var canonStream = await canonStreamResp.Content.ReadAsStreamAsync();
            // Reads until the part header for the 8-byte frame appears; the text may also hold the
            // frame bytes and anything after them. The checks then demand the boundary line,
            // content type and length line in that text.
            string canonText1 = await ReadUntilContainsAsync(canonStream, "Content-Length: 8", streamCts.Token);
            if (!canonText1.Contains("--frame") || !canonText1.Contains("Content-Type: image/jpeg") || !canonText1.Contains("Content-Length: 8"))
            {
                Console.Error.WriteLine("Canon stream chunk missing headers: " + canonText1);
                return false;
            }

            // Read first frame from Active stream
            string activeText1 = await ReadUntilContainsAsync(await activeStreamResp.Content.ReadAsStreamAsync(), "Content-Length: 8", streamCts.Token);
            // Only the boundary and content type are checked here; the length line was already the
            // stop condition of the read.
            if (!activeText1.Contains("--frame") || !activeText1.Contains("Content-Type: image/jpeg"))
            {
                Console.Error.WriteLine("Active stream chunk missing headers: " + activeText1);
                return false;
            }

            // Broadcast a second frame on Canon stream to verify continuous push
            byte[] frame2 = new byte[] { 0xFF, 0xD8, 0x99, 0x88, 0x77, 0x66, 0x55, 0xFF, 0xD9 }; // 9 bytes total
            // Broadcast after both streams are open, so this frame must be pushed live rather than
            // replayed. Its 9 bytes give a distinct length line to wait for.
            server.BroadcastFrame("canon_r5_test", frame2, 202, isActive: true);

            // Continues on the same stream object, so bytes consumed by the first read are not
            // seen again and the search matches only the new part.
            string canonText2 = await ReadUntilContainsAsync(canonStream, "Content-Length: 9", streamCts.Token);
            if (!canonText2.Contains("--frame") || !canonText2.Contains("Content-Length: 9"))
            {
                Console.Error.WriteLine("Live second frame missing: " + canonText2);
                return false;
            }

            // 4e. Test a non-live broadcast on another camera
            byte[] frame3 = new byte[] { 0xFF, 0xD8, 0x55, 0x66, 0xFF, 0xD9 }; // 6 bytes total
            // Sent for a different camera id with isActive false. The second camera's own path
            // must still stream it even though it is not the active camera.
            server.BroadcastFrame("sony_a74_test", frame3, 301, isActive: false);

            // Open MJPEG for Sony
            var sonyStreamResp = await httpClient.GetAsync($"http://127.0.0.1:{testPort}/liveview/sony_a74_test", System.Net.Http.HttpCompletionOption.ResponseHeadersRead, streamCts.Token);
            var sonyStream = await sonyStreamResp.Content.ReadAsStreamAsync();
            // Waiting for the 6-byte length line confirms the late-joining client got this frame
            // and not one of the first camera's.
            string sonyText1 = await ReadUntilContainsAsync(sonyStream, "Content-Length: 6", streamCts.Token);
            if (!sonyText1.Contains("--frame") || !sonyText1.Contains("Content-Length: 6"))
            {
                Console.Error.WriteLine("Sony stream chunk missing headers: " + sonyText1);
                return false;
            }

            // The token is cancelled and the server stopped explicitly here, because the using
            // declarations would dispose them only at method exit.
            streamCts.Cancel();
            server.Stop();

            // Verify UniversalCameraManager integrates them
            using (var manager = new UniversalCameraManager(testPort + 2)) // 58434
            {
                // The manager must build its own HTTP server and memory-mapped fallback. It uses a
                // port two above the test server's, so the two do not compete even though the
                // first is not yet disposed.
                if (manager.HttpServer == null || manager.MmfFallback == null)
                {
                    Console.Error.WriteLine("UniversalCameraManager failed to instantiate HttpServer or MmfFallback");
                    return false;
                }
                // The manager's server must carry the exact port passed to the manager.
                if (manager.HttpServer.Port != testPort + 2)
                {
                    Console.Error.WriteLine("UniversalCameraManager HttpServer port mismatch");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accumulates ASCII text from the stream in 256-byte reads until the target appears, the
        /// token is cancelled, or the stream ends, then returns everything read so far. The target
        /// may straddle two reads, so the whole accumulated text is searched on each pass. A
        /// cancelled or ended stream returns without the target, which is why callers check the
        /// result.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> ReadUntilContainsAsync(Stream stream, string target, System.Threading.CancellationToken token)
        {
            var sb = new System.Text.StringBuilder();
            byte[] buf = new byte[256];
            while (!sb.ToString().Contains(target) && !token.IsCancellationRequested)
            {
                // Passing the token lets a blocked read be cancelled; that can raise
                // OperationCanceledException, which the wrapper logs as a failure.
                int read = await stream.ReadAsync(buf, 0, buf.Length, token);
                // Zero means the server closed the stream; the partial text is returned as it is.
                if (read <= 0) break;
                // ASCII decoding turns every byte above 127 into a question mark, which does not
                // matter because only the text headers are searched.
                sb.Append(System.Text.Encoding.ASCII.GetString(buf, 0, read));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same synchronous wrapper as the streaming stage, here for the command protocol stage.
        /// </summary>
        public static bool VerifyMilestoneM5()
        {
            try
            {
                // Run on a background thread
                return System.Threading.Tasks.Task.Run(VerifyMilestoneM5Async).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("VerifyMilestoneM5 exception: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Runs the five stages in order and stops at the first failure, so later stages run only
        /// after all earlier ones pass. Returns true only when all five pass. The catch picks up
        /// exceptions from stages that have no try of their own, namely the dependency and DTO
        /// checks.
        /// </summary>
        public static bool VerifyAllMilestones()
        {
            try
            {
                Console.WriteLine("[VerifyAll] Starting full solution milestone verification...");

                // M1
                bool m1 = VerifyDependencies();
                // Progress goes to standard output and each stage's failure detail to standard
                // error, so together they show which stage failed and why.
                Console.WriteLine("[VerifyAll] M1 (Dependencies & Runtime Types): " + (m1 ? "PASSED" : "FAILED"));
                // The failed stage has already written its reason before this return.
                if (!m1) return false;

                // M2
                bool m2 = VerifyMilestoneM2();
                Console.WriteLine("[VerifyAll] M2 (Universal Camera Manager & Drivers): " + (m2 ? "PASSED" : "FAILED"));
                if (!m2) return false;

                // M3
                bool m3 = VerifyMilestoneM3();
                Console.WriteLine("[VerifyAll] M3 (Win32 Hotplug Auto-Detection): " + (m3 ? "PASSED" : "FAILED"));
                if (!m3) return false;

                // M4
                bool m4 = VerifyMilestoneM4();
                Console.WriteLine("[VerifyAll] M4 (Multi-Camera & Low-Latency HTTP Server): " + (m4 ? "PASSED" : "FAILED"));
                if (!m4) return false;

                // M5
                bool m5 = VerifyMilestoneM5();
                Console.WriteLine("[VerifyAll] M5 (JSON-RPC CLI Protocol & Verification): " + (m5 ? "PASSED" : "FAILED"));
                if (!m5) return false;

                // Printed only after the fifth stage passes.
                Console.WriteLine("[VerifyAll] ALL MILESTONES (M1-M5) SUCCESSFULLY VERIFIED.");
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[VerifyAll] Exception during verification: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Checks the command protocol: alias parsing of incoming JSON, the shape of outgoing event
        /// JSON, dispatch of each command through a short-lived manager, JSON round trip, reference
        /// counting of pooled frames, and embedded image extraction from a synthetic raw file.
        /// Returns false at the first mismatch.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> VerifyMilestoneM5Async()
        {
            // 1. Verify JSON protocol case-insensitive parsing aliases
            string jsonCmd1 = "{\"cmd\": \"list_cameras\"}";
            // Each sample uses one field from an alias pair, so the Effective properties must pick
            // whichever member of the pair is present.
            string jsonCmd2 = "{\"command\": \"cameras\"}";
            string jsonCmd3 = "{\"cmd\": \"select_camera\", \"camera_id\": \"canon_001\"}";
            string jsonCmd4 = "{\"command\": \"select_camera\", \"id\": \"sony_002\"}";
            // The escapes are doubled for C# and then for JSON: the literal holds D:\\photo.jpg as
            // JSON text, which parses to the single-backslash path D:\photo.jpg compared below.
            string jsonCmd5 = "{\"cmd\": \"capture\", \"output_path\": \"D:\\\\photo.jpg\", \"no_af\": false, \"timeout_ms\": 5000}";
            string jsonCmd6 = "{\"command\": \"capture\", \"path\": \"D:\\\\snap.jpg\"}";

            // Case-insensitive matching lets differently cased keys bind to the same members.
            var opts = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // A null result from any Deserialize call makes the null-conditional comparisons below
            // fail, so it is reported as a parse failure rather than throwing.
            var req1 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd1, opts);
            var req2 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd2, opts);
            var req3 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd3, opts);
            var req4 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd4, opts);
            var req5 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd5, opts);
            var req6 = System.Text.Json.JsonSerializer.Deserialize<CommandMessage>(jsonCmd6, opts);

            // The alias value is kept as sent: "cameras" must come back as "cameras", not be
            // rewritten to list_cameras during parsing.
            if (req1?.EffectiveCommand != "list_cameras" || req2?.EffectiveCommand != "cameras")
            {
                Console.Error.WriteLine("Command name parsing failed for cmd / command");
                return false;
            }
            if (req3?.EffectiveCameraId != "canon_001" || req4?.EffectiveCameraId != "sony_002")
            {
                Console.Error.WriteLine("Camera ID parsing failed for camera_id / id");
                return false;
            }
            // no_af and timeout_ms are compared directly; a missing timeout would not equal 5000.
            if (req5?.EffectivePath != @"D:\photo.jpg" || req5?.no_af != false || req5?.timeout_ms != 5000)
            {
                Console.Error.WriteLine("Capture parameter parsing failed for output_path / no_af / timeout");
                return false;
            }
            // The fallback from output_path to path is checked on a message that carries only
            // path.
            if (req6?.EffectivePath != @"D:\snap.jpg")
            {
                Console.Error.WriteLine("Capture path fallback parsing failed for path");
                return false;
            }

            // 2. Verify event serialization generates correct lowercase snake_case event names
            string evtConnectedJson = System.Text.Json.JsonSerializer.Serialize(new { @event = "camera_connected", camera_id = "test_cam", camera = new { camera_id = "test_cam", model = "Nikon" } });
            // The anonymous type uses @event because event is a C# keyword; the @ is not part of
            // the serialized name. With no naming policy, the other names are written exactly as
            // declared. The default output has no spaces, which the exact substring checks rely
            // on.
            if (!evtConnectedJson.Contains("\"event\":\"camera_connected\"") || !evtConnectedJson.Contains("test_cam"))
            {
                Console.Error.WriteLine("Event camera_connected JSON serialization mismatch");
                return false;
            }

            string evtDisconnectedJson = System.Text.Json.JsonSerializer.Serialize(new { @event = "camera_disconnected", camera_id = "test_cam" });
            if (!evtDisconnectedJson.Contains("\"event\":\"camera_disconnected\""))
            {
                Console.Error.WriteLine("Event camera_disconnected JSON serialization mismatch");
                return false;
            }

            string evtLiveviewJson = System.Text.Json.JsonSerializer.Serialize(new { @event = "liveview_updated", camera_id = "test_cam", frame_id = 99L });
            // frame_id is declared as a long, and the check expects the plain number 99 in the
            // text.
            if (!evtLiveviewJson.Contains("\"event\":\"liveview_updated\"") || !evtLiveviewJson.Contains("\"frame_id\":99"))
            {
                Console.Error.WriteLine("Event liveview_updated JSON serialization mismatch");
                return false;
            }

            string evtCaptureJson = System.Text.Json.JsonSerializer.Serialize(new { @event = "capture_completed", camera_id = "test_cam", path = @"D:\img.jpg", success = true });
            // The boolean must appear as the unquoted JSON literal true.
            if (!evtCaptureJson.Contains("\"event\":\"capture_completed\"") || !evtCaptureJson.Contains("\"success\":true"))
            {
                Console.Error.WriteLine("Event capture_completed JSON serialization mismatch");
                return false;
            }

            string evtErrorJson = System.Text.Json.JsonSerializer.Serialize(new { @event = "error", message = "Connection lost" });
            if (!evtErrorJson.Contains("\"event\":\"error\"") || !evtErrorJson.Contains("Connection lost"))
            {
                Console.Error.WriteLine("Event error JSON serialization mismatch");
                return false;
            }

            // 3. Test command dispatch handler on a temporary UCM instance
            int testPort = 58437;
            // The manager gets its own port and is disposed at the end of the block; the command
            // checks below expect no camera to be connected.
            using (var manager = new UniversalCameraManager(testPort))
            {
                // 3a. Status command
                var statusRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "get_status" });
                // The response must echo the command name under both cmd and command and mark
                // itself with type "response".
                if (!statusRes.success || statusRes.type != "response" || statusRes.cmd != "get_status" || statusRes.command != "get_status")
                {
                    Console.Error.WriteLine($"get_status command execution failed: success={statusRes.success}, err={statusRes.error}");
                    return false;
                }

                // 3b. List cameras aliases
                var listRes1 = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "list_cameras" });
                // Only success and a non-null data payload are required; the camera list may be
                // empty.
                if (!listRes1.success || listRes1.data == null)
                {
                    Console.Error.WriteLine($"list_cameras command execution failed: success={listRes1.success}");
                    return false;
                }

                // The alias is sent through the command field this time, covering the other half
                // of the pair.
                var listRes2 = await Program.ExecuteCommandAsync(manager, new CommandMessage { command = "cameras" });
                if (!listRes2.success || listRes2.data == null)
                {
                    Console.Error.WriteLine($"cameras command execution failed: success={listRes2.success}");
                    return false;
                }

                // 3c. Stream URL query
                var urlRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "get_stream_url" });
                // IsNullOrWhiteSpace guards the Contains call. The URL must include the port given
                // to the manager's constructor and the liveview path.
                if (!urlRes.success || string.IsNullOrWhiteSpace(urlRes.stream_url) || !urlRes.stream_url.Contains($":{testPort}/liveview/"))
                {
                    Console.Error.WriteLine($"get_stream_url command execution failed: {urlRes.stream_url}");
                    return false;
                }

                // 3d. Start/Stop liveview aliases
                var startRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "start_liveview" });
                // Starting and stopping live view must both succeed even with no camera attached.
                if (!startRes.success)
                {
                    Console.Error.WriteLine($"start_liveview command execution failed: {startRes.error}");
                    return false;
                }
                var stopRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "stop_liveview" });
                if (!stopRes.success)
                {
                    Console.Error.WriteLine($"stop_liveview command execution failed: {stopRes.error}");
                    return false;
                }

                // 3e. Select camera failures when ID does not exist
                var selectFail = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "select_camera", camera_id = "missing_id_99" });
                // An id that matches no camera must produce success false.
                if (selectFail.success)
                {
                    Console.Error.WriteLine("select_camera should fail on non-existent camera ID");
                    return false;
                }

                // 3f. Capture failures when no camera connected
                var captureFail = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "capture" });
                // With no camera connected, capture must produce success false.
                if (captureFail.success)
                {
                    Console.Error.WriteLine("capture should fail when no camera is connected");
                    return false;
                }

                // 3g. Exit command
                var exitRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "exit" });
                // The exit command must report success when dispatched directly.
                if (!exitRes.success)
                {
                    Console.Error.WriteLine("exit command should succeed");
                    return false;
                }

                // 3h. Unknown command fallback
                var unknownRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "unknown_command_test" });
                // An unrecognised name must fail and carry an error containing "Unknown command".
                // The null check on error comes first, so Contains cannot throw.
                if (unknownRes.success || unknownRes.error == null || !unknownRes.error.Contains("Unknown command"))
                {
                    Console.Error.WriteLine("unknown command should return success=false and descriptive error");
                    return false;
                }

                // 3i. Request ID echo
                var echoRes = await Program.ExecuteCommandAsync(manager, new CommandMessage { cmd = "get_capabilities", request_id = "cap_req_1" });
                // request_id must be copied unchanged from request to response, and the
                // capabilities command must return data.
                if (!echoRes.success || echoRes.request_id != "cap_req_1" || echoRes.data == null)
                {
                    Console.Error.WriteLine("get_capabilities command execution or request_id echo failed");
                    return false;
                }

                // 3j. Round-trip deserialization / serialization check using ProcessCommandJsonAsync
                string rawJson = "{\"cmd\": \"get_status\", \"request_id\": \"req_verify_42\"}";
                // ProcessCommandJsonAsync takes raw request text and returns the response as JSON
                // text, so parsing, dispatch and serialization are checked together. The response
                // keys must be written as success, cmd and request_id.
                string resJson = await Program.ProcessCommandJsonAsync(manager, rawJson);
                using (var doc = System.Text.Json.JsonDocument.Parse(resJson))
                {
                    if (!doc.RootElement.GetProperty("success").GetBoolean() ||
                        doc.RootElement.GetProperty("cmd").GetString() != "get_status" ||
                        doc.RootElement.GetProperty("request_id").GetString() != "req_verify_42")
                    {
                        Console.Error.WriteLine("ProcessCommandJsonAsync round-trip verification failed: " + resJson);
                        return false;
                    }
                }

                // 4. Verify ref-counted PooledFrame behavior
                var frame = CameraControl.Streaming.PooledFrame.Rent(128);
                // Rent hands out a frame holding one reference, so TryAddRef must succeed and
                // raise the count to two.
                if (!frame.TryAddRef())
                {
                    Console.Error.WriteLine("PooledFrame.TryAddRef failed on active frame");
                    return false;
                }
                frame.Release(); // 2 -> 1
                frame.Release(); // 1 -> 0
                // Once the count has reached zero, the frame must refuse new references, so a
                // released buffer cannot be picked up again through an old handle.
                if (frame.TryAddRef())
                {
                    Console.Error.WriteLine("PooledFrame.TryAddRef should return false after refcount reaches 0");
                    return false;
                }

                // 5. Verify embedded JPEG extraction from a raw file
                string verifyDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"talteren_raw_verify_{Guid.NewGuid():N}");
                // A fresh folder per run holds the sample file, and the finally deletes it
                // recursively.
                System.IO.Directory.CreateDirectory(verifyDir);
                try
                {
                    string testNef = System.IO.Path.Combine(verifyDir, "sample.nef");
                    // The sample is assembled in memory and written in one step; Position after
                    // each write gives the offsets used below.
                    var rawMs = new System.IO.MemoryStream();
                    // Local helper that appends a whole array to rawMs.
                    void Write(byte[] bytes) => rawMs.Write(bytes, 0, bytes.Length);
                    // An eight-byte header starts the file, followed by 512 zero bytes, so the
                    // embedded block begins at offset 520.
                    Write(new byte[] { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 });
                    Write(new byte[512]); // padding
                    
                    // Position is 8 + 512 = 520 here, the start of the block the handler is
                    // expected to extract.
                    int embeddedOffset = (int)rawMs.Position;
                    // These four bytes open the outer block.
                    Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 });
                    // This nine-byte inner block ends with the same two bytes as the final write
                    // below. An extractor that stopped at the first such pair would yield 4 + 9 =
                    // 13 bytes instead of the full block.
                    Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0x01, 0x02, 0x03, 0xFF, 0xD9 });
                    byte[] payload = new byte[12000];
                    for (int i = 0; i < payload.Length; i++)
                    {
                        // Masking with 0x7F keeps every payload byte between 0 and 127. The
                        // payload therefore never contains 0xFF, the first byte of each inserted
                        // sequence, and cannot create a false boundary.
                        payload[i] = (byte)(i & 0x7F);
                    }
                    Write(payload);
                    // This closing pair ends both the outer block and the file.
                    Write(new byte[] { 0xFF, 0xD9 });
                    // The expected size is 4 + 9 + 12000 + 2 = 12015 bytes, from offset 520 to the
                    // end of the file.
                    int expectedSize = (int)rawMs.Position - embeddedOffset;
                    
                    // The file must exist on disk, because the handler takes a path rather than a
                    // stream.
                    System.IO.File.WriteAllBytes(testNef, rawMs.ToArray());
                    
                    // Invoke streaming RawFileHandler
                    string resultPath = CameraControl.Core.RawFileHandler.EnsureJpegForPhotobooth(testNef, ".nef");
                    
                    // The returned path must end in .jpg in any letter case, and that file must
                    // exist.
                    if (!resultPath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || !System.IO.File.Exists(resultPath))
                    {
                        Console.Error.WriteLine("Streaming RawFileHandler did not produce .jpg output: " + resultPath);
                        return false;
                    }
                    
                    var fi = new System.IO.FileInfo(resultPath);
                    // The output must be exactly the 12015 bytes of the outer block. A shorter
                    // result means the extractor stopped early, for example at the inner closing
                    // pair; a longer one means it kept surrounding data.
                    if (fi.Length != expectedSize)
                    {
                        Console.Error.WriteLine($"Streaming RawFileHandler nested-EXIF size mismatch: expected={expectedSize}, actual={fi.Length}");
                        return false;
                    }
                }
                finally
                {
                    // Deletion errors are swallowed, so a locked leftover file cannot turn a
                    // passing check into an exception.
                    try
                    {
                        System.IO.Directory.Delete(verifyDir, true);
                    }
                    catch { }
                }
            }

            // Reached only after every protocol, frame and extraction check has passed.
            return true;
        }
    }
}
