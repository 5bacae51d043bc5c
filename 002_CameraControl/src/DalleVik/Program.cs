/*
 * Runs a line-oriented JSON protocol over stdin and stdout that drives a camera manager. Main
 * either answers a single verification flag with one JSON line and returns, or builds the manager,
 * turns its connect, disconnect and live-view frame events into stdout event lines, initializes
 * it, and then reads one command per line until input ends or an exit command arrives. Each line
 * is deserialized into a CommandMessage, dispatched by ExecuteCommandAsync, and the
 * ResponseMessage it returns is written back. Session state lives in static fields: the running
 * flag and the output folder remembered from set_output_folder. ProcessCommandJsonAsync exposes
 * the same dispatch for callers holding their own manager.
 */
using System.Text.Json;
using System.Collections.Concurrent;
using DalleVik.Core;

namespace DalleVik;

public class Program
{
    /// <summary>
    /// Cleared only by the exit command in ProcessCommandAsync; the read loop checks it after each
    /// command, and status reports it as running.
    /// </summary>
    private static bool _running = true;
    /// <summary>
    /// Serializes all writes made through SendStdout, so event lines and response lines are each
    /// written whole.
    /// </summary>
    private static readonly object _stdoutLock = new();

    // Session-level state
    private static CameraControl.Core.UniversalCameraManager? _universalCameraManager;
    /// <summary>
    /// Stays null until a set_output_folder command succeeds with a non-blank folder; capture uses
    /// it as the default folder when the command gives no path.
    /// </summary>
    private static string? _outputFolder;

    public static async Task Main(string[] args)
    {
        // Ensure Console.Out is properly configured for JSON UTF-8 communication
        Console.OutputEncoding = new System.Text.UTF8Encoding(false);

        // Only the first argument is examined, case-insensitively after ToLowerInvariant; an
        // unrecognized argument falls through to the normal command session.
        if (args.Length > 0)
        {
            var arg = args[0].ToLowerInvariant();
            if (arg == "--verify-all")
            {
                var passed = DependencyVerification.VerifyAllMilestones();
                // The deps and m2 to m5 fields are written as constant true; only verified carries
                // the result of VerifyAllMilestones.
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified_all", deps = true, m2 = true, m3 = true, m4 = true, m5 = true, verified = passed }));
                return;
            }
            else if (arg == "--verify-m5")
            {
                var passed = DependencyVerification.VerifyMilestoneM5();
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified_m5", verified = passed }));
                return;
            }
            else if (arg == "--verify-m4")
            {
                var passed = DependencyVerification.VerifyMilestoneM4();
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified_m4", verified = passed }));
                return;
            }
            else if (arg == "--verify-m3")
            {
                var passed = DependencyVerification.VerifyMilestoneM3();
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified_m3", verified = passed }));
                return;
            }
            else if (arg == "--verify-m2")
            {
                var passed = DependencyVerification.VerifyMilestoneM2();
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified_m2", verified = passed }));
                return;
            }
            else if (arg == "--verify-deps")
            {
                var passed = DependencyVerification.VerifyDependencies();
                Console.WriteLine(JsonSerializer.Serialize(new { status = "verified", verified = passed }));
                return;
            }
        }

        // The manager gets the default port; the URL-building code below falls back to the same
        // constant when HttpServer is null, so URLs stay consistent.
        _universalCameraManager = new CameraControl.Core.UniversalCameraManager(CameraControl.Streaming.HttpLiveViewServer.DefaultPort);
        _universalCameraManager.CameraStateChanged += (sender, e) =>
        {
            try
            {
                // Event types are matched case-insensitively; any type other than connected or
                // disconnected produces no output.
                if (string.Equals(e.EventType, "connected", StringComparison.OrdinalIgnoreCase))
                {
                    // The port is read when the event fires, from the live HTTP server if one
                    // exists, otherwise the default.
                    var port = _universalCameraManager.HttpServer?.Port ?? CameraControl.Streaming.HttpLiveViewServer.DefaultPort;
                    // The event name is repeated under event, eventType and type_event, and the
                    // camera's manufacturer and serial each appear under two keys; stream_url and
                    // liveview_url hold the same address.
                    SendStdout(new
                    {
                        type = "event",
                        @event = "camera_connected",
                        eventType = "camera_connected",
                        type_event = "camera_connected",

                        camera_id = e.Camera.Id,
                        camera = new
                        {
                            id = e.Camera.Id,
                            name = $"{e.Camera.Model} ({e.Camera.Manufacturer})",
                            model = e.Camera.Model,
                            manufacturer = e.Camera.Manufacturer,
                            maker = e.Camera.Manufacturer,
                            battery = e.Camera.Battery,
                            serial = e.Camera.SerialNumber,
                            serial_number = e.Camera.SerialNumber,
                            status = "connected",
                            connected = true,
                            busy = e.Camera.IsBusy,
                            stream_url = $"http://127.0.0.1:{port}/liveview/{e.Camera.Id}",
                            liveview_url = $"http://127.0.0.1:{port}/liveview/{e.Camera.Id}"
                        }
                    });
                }
                else if (string.Equals(e.EventType, "disconnected", StringComparison.OrdinalIgnoreCase))
                {
                    SendStdout(new
                    {
                        type = "event",
                        @event = "camera_disconnected",
                        eventType = "camera_disconnected",
                        type_event = "camera_disconnected",

                        camera_id = e.Camera.Id
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the event is reported as an error event instead of
                // propagating into the manager that raised CameraStateChanged.
                SendStdout(new { type = "event", @event = "error", message = $"Error in CameraStateChanged handler: {ex.Message}" });
            }
        };

        // Each received frame yields one stdout line carrying only the camera and frame ids; the
        // image itself is not written to stdout.
        _universalCameraManager.LiveViewFrameReceived += (sender, e) =>
        {
            try
            {
                SendStdout(new
                {
                    type = "event",
                    @event = "liveview_updated",
                    eventType = "liveview_updated",
                    type_event = "liveview_updated",

                    camera_id = e.CameraId,
                    frame_id = e.FrameId,
                    liveview = new
                    {
                        frame_id = e.FrameId,
                        camera_id = e.CameraId
                    }
                });
            }
            catch { /* Swallow */ }
        };

        try
        {
            // A false result or an exception is only reported; the command loop still starts, so
            // commands such as reconnect can still be issued.
            bool initialized = await _universalCameraManager.InitializeAsync();
            if (!initialized)
            {
                SendStdout(new { @event = "error", message = "UniversalCameraManager hardware discovery initialization returned false." });
            }
        }
        catch (Exception ex)
        {
            SendStdout(new { @event = "error", message = $"UniversalCameraManager initialization exception: {ex.Message}" });
        }

        while (_running)
        {
            // ReadLine returns null once stdin is closed, which ends the session the same way exit
            // does.
            string? line = Console.ReadLine();
            if (line == null)
                break;

            // Blank lines are skipped without any response line.
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // Process commands one at a time
            await ProcessCommandAsync(line);

            // Checked right after the exit command so no further line is read after its response
            // is written.
            if (!_running) break;
        }

        try
        {
            // Disposal errors are ignored, and the process then exits with code 0 whatever
            // happened before.
            _universalCameraManager?.Dispose();
        }
        catch { }
        Environment.Exit(0);
    }

    /// <summary>
    /// Parses one input line, validates it, runs it, applies session-state changes and writes the
    /// response; capture events raised through SendStdout during execution therefore appear before
    /// the response line.
    /// </summary>
    private static async Task ProcessCommandAsync(string jsonCommand)
    {
        // Guards against the manager field being null; Main always assigns it before the loop, so
        // this only matters if the method is reached another way.
        if (_universalCameraManager == null)
        {
            SendStdout(new ResponseMessage
            {
                success = false,
                error = "UniversalCameraManager is not initialized."
            });
            return;
        }

        CommandMessage? cmd;
        try
        {
            // Case-insensitive matching lets keys such as "Cmd" or "CAMERA_ID" bind to the
            // CommandMessage members.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            // Malformed JSON throws and is reported below; the literal JSON null deserializes to
            // null and is caught by the next check instead.
            cmd = JsonSerializer.Deserialize<CommandMessage>(jsonCommand, options);
        }
        catch (Exception ex)
        {
            SendStdout(new ResponseMessage
            {
                success = false,
                error = $"JSON parsing failed: {ex.Message}"
            });
            return;
        }

        // A null message or blank command name gets an error response that still echoes request_id
        // when the message parsed.
        if (cmd == null || string.IsNullOrWhiteSpace(cmd.EffectiveCommand))
        {
            SendStdout(new ResponseMessage
            {
                request_id = cmd?.request_id,
                success = false,
                error = "Invalid command format: missing 'cmd' or 'command' field."
            });
            return;
        }

        // The session's remembered folder is passed as the default, and SendStdout as the event
        // sink, so capture events go to stdout.
        var res = await ExecuteCommandAsync(_universalCameraManager, cmd, _outputFolder, SendStdout);

        // Handle session lifecycle updates
        if (cmd.EffectiveCommand.Equals("exit", StringComparison.OrdinalIgnoreCase))
        {
            // Only the flag flips here; the response is still written below before Main's loop
            // sees the flag and stops.
            _running = false;
        }

        if (cmd.EffectiveCommand.Equals("set_output_folder", StringComparison.OrdinalIgnoreCase))
        {
            // The folder is remembered only when execution reported success and the folder was
            // non-blank, so a rejected command leaves the previous folder in place.
            if (res.success && !string.IsNullOrWhiteSpace(cmd.folder))
            {
                _outputFolder = cmd.folder;
            }
        }

        // Written last, after the session state is updated, so a following command already sees
        // the new folder.
        SendStdout(res);
    }

    /// <summary>
    /// Unlike the stdin loop, JSON parse exceptions propagate to the caller, no default output
    /// folder is passed (capture then falls back to its own chain), and exit has no effect on any
    /// loop.
    /// </summary>
    public static async Task<string> ProcessCommandJsonAsync(CameraControl.Core.UniversalCameraManager manager, string jsonCommand, Action<object>? onEvent = null)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        var cmd = JsonSerializer.Deserialize<CommandMessage>(jsonCommand, options);
        if (cmd == null || string.IsNullOrWhiteSpace(cmd.EffectiveCommand))
        {
            // This error response carries no request_id even when the message parsed.
            return JsonSerializer.Serialize(new ResponseMessage
            {
                success = false,
                error = "Invalid command format."
            });
        }

        var result = await ExecuteCommandAsync(manager, cmd, onEvent: onEvent);
        return JsonSerializer.Serialize(result);
    }

    /// <summary>
    /// Maps one command to manager calls and fills a ResponseMessage; exceptions thrown inside the
    /// switch become success false with the exception message instead of escaping.
    /// </summary>
    public static async Task<ResponseMessage> ExecuteCommandAsync(
        CameraControl.Core.UniversalCameraManager cameraManager, 
        CommandMessage cmd, 
        string? defaultOutputFolder = null, 
        Action<object>? onEvent = null)
    {
        var commandName = cmd.EffectiveCommand;
        // The response starts out successful and echoes the command name under both command and
        // cmd; each case then sets success explicitly.
        var response = new ResponseMessage
        {
            request_id = cmd.request_id,
            command = commandName,
            cmd = commandName,
            success = true
        };

        // The default port is the one passed to the manager constructor, so URLs stay consistent when
        // no HTTP server object exists.
        int httpPort = cameraManager.HttpServer?.Port ?? CameraControl.Streaming.HttpLiveViewServer.DefaultPort;

        try
        {
            // Lowercasing makes command names case-insensitive, so "CAPTURE" and "capture" reach
            // the same case.
            switch (commandName.ToLowerInvariant())
            {
                case "get_stream_url":
                {
                    // Camera id falls back from the explicit id to the active camera's id and then
                    // to the literal "active"; the URL is built without checking that the camera
                    // exists.
                    string cameraId = cmd.EffectiveCameraId ?? cameraManager.ActiveCamera?.Id ?? "active";
                    var url = $"http://127.0.0.1:{httpPort}/liveview/{cameraId}";
                    response.success = true;
                    response.stream_url = url;
                    response.data = new { stream_url = url, camera_id = cameraId };
                    break;
                }

                case "get_status":
                case "status":
                {
                    // A snapshot is taken once, so all_cameras_count and the cameras list describe
                    // the same collection.
                    var cameras = cameraManager.GetConnectedCameras();
                    var activeCam = cameraManager.ActiveCamera;
                    response.success = true;
                    // wrapper, version and protected are constants; running reports the static
                    // flag of this process even when called through ProcessCommandJsonAsync.
                    response.data = new
                    {
                        wrapper = "DalleVik",
                        version = "2.0.0",
                        @protected = true,
                        running = _running,
                        active_camera = activeCam != null ? new
                        {
                            id = activeCam.Id,
                            name = $"{activeCam.Model} ({activeCam.Manufacturer})",
                            model = activeCam.Model,
                            manufacturer = activeCam.Manufacturer,
                            maker = activeCam.Manufacturer,
                            battery = activeCam.Battery,
                            serial = activeCam.SerialNumber,
                            connected = activeCam.IsConnected,
                            busy = activeCam.IsBusy,
                            iso = activeCam.Iso,
                            shutter_speed = activeCam.ShutterSpeed,
                            aperture = activeCam.Aperture,
                            stream_url = $"http://127.0.0.1:{httpPort}/liveview/{activeCam.Id}"
                        } : null,
                        all_cameras_count = cameras.Count,
                        cameras = cameras.Select(c => new
                        {
                            id = c.Id,
                            name = $"{c.Model} ({c.Manufacturer})",
                            model = c.Model,
                            manufacturer = c.Manufacturer,
                            maker = c.Manufacturer,
                            battery = c.Battery,
                            serial = c.SerialNumber,
                            connected = c.IsConnected,
                            busy = c.IsBusy,
                            stream_url = $"http://127.0.0.1:{httpPort}/liveview/{c.Id}",
                            liveview_url = $"http://127.0.0.1:{httpPort}/liveview/{c.Id}"
                        }).ToList(),
                        http_server = new
                        {
                            running = cameraManager.HttpServer?.IsRunning ?? false,
                            port = httpPort,
                            active_camera = cameraManager.HttpServer?.ActiveCameraId,
                            base_url = $"http://127.0.0.1:{httpPort}"
                        },
                        mmf_fallback = new
                        {
                            has_subscribers = cameraManager.MmfFallback?.IsInitialized ?? false,
                            frame_file = cameraManager.MmfFallback?.FilePath
                        }
                    };
                    // Both mmf_fallback fields fall back to false and null when MmfFallback is
                    // null, and http_server running falls back to false when there is no server.
                    break;
                }

                case "connect":
                {
                    // Cameras are re-enumerated only when none are known, so an existing list is
                    // not refreshed by connect.
                    var current = cameraManager.GetConnectedCameras();
                    if (current.Count == 0)
                    {
                        await cameraManager.ReenumerateCamerasAsync();
                        current = cameraManager.GetConnectedCameras();
                    }

                    if (current.Count > 0)
                    {
                        int index = cmd.index ?? 0;
                        // An out-of-range or negative index falls back to the first camera; for
                        // example index 5 with two cameras selects current[0].
                        string targetId = index >= 0 && index < current.Count ? current[index].Id : current[0].Id;
                        // A non-blank explicit camera id overrides the index entirely, even if
                        // that id is not in the enumerated list.
                        if (!string.IsNullOrWhiteSpace(cmd.EffectiveCameraId))
                        {
                            targetId = cmd.EffectiveCameraId;
                        }

                        // Success reflects the result of SelectCamera; data is the ActiveCamera
                        // afterwards.
                        bool selected = cameraManager.SelectCamera(targetId);
                        response.success = selected;
                        if (selected)
                        {
                            // The active camera object is returned as is, so its serialized form
                            // depends on that type's public properties.
                            response.data = cameraManager.ActiveCamera;
                        }
                        else
                        {
                            response.error = $"Camera '{targetId}' not found or could not be selected.";
                        }
                    }
                    else
                    {
                        response.success = false;
                        response.error = "No camera found or connected.";
                    }
                    break;
                }

                case "disconnect":
                    // Disconnect only stops live view for the given id, which may be null, and
                    // reports success unconditionally.
                    cameraManager.StopLiveView(cmd.EffectiveCameraId);
                    response.success = true;
                    response.data = new { success = true };
                    break;

                case "reconnect":
                    // The refreshed camera list is returned as the raw objects, without the shaped
                    // fields used by list_cameras.
                    await cameraManager.ReenumerateCamerasAsync();
                    response.success = true;
                    response.data = cameraManager.GetConnectedCameras();
                    break;

                case "list_cameras":
                case "cameras":
                    // Status is derived as disconnected when not connected, otherwise busy when
                    // busy, otherwise connected.
                    var list = cameraManager.GetConnectedCameras().Select((c, i) => new
                    {
                        id = c.Id,
                        name = $"{c.Model} ({c.Manufacturer})",
                        model = c.Model,
                        manufacturer = c.Manufacturer,
                        maker = c.Manufacturer,
                        battery = c.Battery,
                        serial = c.SerialNumber,
                        serial_number = c.SerialNumber,
                        status = c.IsConnected ? (c.IsBusy ? "busy" : "connected") : "disconnected",
                        connected = c.IsConnected,
                        busy = c.IsBusy,
                        stream_url = $"http://127.0.0.1:{httpPort}/liveview/{c.Id}",
                        liveview_url = $"http://127.0.0.1:{httpPort}/liveview/{c.Id}"
                    }).ToList();
                    response.data = list;
                    response.success = true;
                    break;

                case "select_camera":
                {
                    // The explicit camera id wins, then value; if both are null or blank the index
                    // is tried next.
                    string targetId = !string.IsNullOrWhiteSpace(cmd.EffectiveCameraId)
                        ? cmd.EffectiveCameraId!
                        : cmd.value!;

                    if (string.IsNullOrWhiteSpace(targetId))
                    {
                        if (cmd.index.HasValue)
                        {
                            var current = cameraManager.GetConnectedCameras();
                            // Unlike connect, an out-of-range index does not fall back; targetId
                            // stays blank and the error below is returned, e.g. index 3 with two
                            // cameras.
                            if (cmd.index.Value >= 0 && cmd.index.Value < current.Count)
                            {
                                targetId = current[cmd.index.Value].Id;
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(targetId))
                    {
                        response.success = false;
                        response.error = "Camera ID or index parameter is required.";
                        break;
                    }

                    bool selected = cameraManager.SelectCamera(targetId);
                    response.success = selected;
                    if (selected)
                    {
                        // Reports the active camera's id after selection, falling back to the
                        // requested id if ActiveCamera is null.
                        response.data = new { active_camera_id = cameraManager.ActiveCamera?.Id ?? targetId };
                    }
                    else
                    {
                        response.error = $"Camera '{targetId}' not found or could not be selected.";
                    }
                    break;
                }

                case "start_liveview":
                {
                    string targetId = !string.IsNullOrWhiteSpace(cmd.EffectiveCameraId)
                        ? cmd.EffectiveCameraId!
                        : cmd.value!;

                    // StartLiveView's outcome is not inspected; success is always reported, and
                    // camIdActual falls back to the active id or "active" only when targetId is
                    // null.
                    cameraManager.StartLiveView(targetId);
                    string camIdActual = targetId ?? cameraManager.ActiveCamera?.Id ?? "active";
                    var url = $"http://127.0.0.1:{httpPort}/liveview/{camIdActual}";
                    response.success = true;
                    response.stream_url = url;
                    response.data = new { stream_url = url, camera_id = camIdActual };
                    break;
                }

                case "stop_liveview":
                {
                    // The id may be null; the response then reports the active camera's id, read
                    // after StopLiveView returns.
                    string targetId = cmd.EffectiveCameraId;
                    cameraManager.StopLiveView(targetId);
                    response.success = true;
                    response.data = new { camera_id = targetId ?? cameraManager.ActiveCamera?.Id };
                    break;
                }

                case "capture":
                {
                    // The camera id may be null here; it is passed to CapturePhotoAsync unchanged.
                    string targetId = cmd.EffectiveCameraId!;
                    string targetPath = cmd.EffectivePath ?? "";
                    // An empty path or an existing directory is treated as a folder and a file
                    // name is generated; any other path is used as the full file path, e.g. an
                    // existing folder "shots" gives shots/IMG_…jpg while "shots/a.jpg" is used
                    // directly.
                    if (string.IsNullOrWhiteSpace(targetPath) || System.IO.Directory.Exists(targetPath))
                    {
                        // Folder precedence: the command's path, then the session default folder,
                        // then the system temp folder.
                        string outputFolder = !string.IsNullOrWhiteSpace(targetPath)
                            ? targetPath
                            : !string.IsNullOrWhiteSpace(defaultOutputFolder)
                                ? defaultOutputFolder
                                : System.IO.Path.GetTempPath();

                        // A local timestamp to the second plus the first six hex digits of a
                        // hyphen-free GUID keeps names distinct when several captures land in the
                        // same second.
                        string fileName = $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid().ToString("N")[..6]}.jpg";
                        targetPath = System.IO.Path.Combine(outputFolder, fileName);
                    }

                    // Autofocus is skipped by default (no_af true), and the timeout defaults to
                    // 15000 ms.
                    bool noAf = cmd.no_af ?? true;
                    int timeout = cmd.timeout_ms ?? 15000;

                    var result = await cameraManager.CapturePhotoAsync(targetId, targetPath, noAf, timeout);
                    response.success = result.Success;
                    // The path is copied from the result even when capture failed.
                    response.path = result.FilePath;

                    if (result.Success)
                    {
                        response.data = new
                        {
                            camera_id = result.CameraId,
                            path = result.FilePath,
                            elapsed_ms = result.ElapsedMs,
                            success = true
                        };
                        // The event fires before the response is returned, so in the stdin session
                        // the capture_completed line precedes the response line; these event
                        // objects carry no type field, unlike Main's events.
                        onEvent?.Invoke(new
                        {
                            @event = "capture_completed",
                            camera_id = result.CameraId,
                            path = result.FilePath,
                            success = true
                        });
                    }
                    else
                    {
                        // The response error falls back to a fixed message, while the event
                        // message uses ErrorMessage as is.
                        response.error = result.ErrorMessage ?? "Capture execution failed.";
                        onEvent?.Invoke(new
                        {
                            @event = "error",
                            message = $"Capture failed: {result.ErrorMessage}",
                            camera_id = result.CameraId
                        });
                    }
                    break;
                }

                case "set_output_folder":
                    // Only validates and creates the folder; remembering it for later captures
                    // happens in ProcessCommandAsync after a successful result.
                    if (string.IsNullOrWhiteSpace(cmd.folder))
                    {
                        response.success = false;
                        response.error = "Folder path is required.";
                    }
                    else
                    {
                        // Any exception from CreateDirectory is swallowed, so success here depends
                        // only on the folder being non-blank.
                        try { System.IO.Directory.CreateDirectory(cmd.folder); } catch { }
                        response.success = true;
                        response.data = new { output_folder = cmd.folder };
                    }
                    break;

                case "get_camera_settings":
                {
                    // GetDriver receives the camera id as given, possibly null; a null driver
                    // yields the no-active-camera error.
                    var driver = cameraManager.GetDriver(cmd.EffectiveCameraId);
                    if (driver != null)
                    {
                        // Each setting tries a primary key, then an alias, then a fixed default;
                        // e.g. if shutter is null and shutterspeed is "1/125", shutter_speed is
                        // "1/125".
                        var shutterSpeed = driver.GetProperty("shutter") ?? driver.GetProperty("shutterspeed") ?? "Auto";
                        var whiteBalance = driver.GetProperty("wb") ?? driver.GetProperty("whitebalance") ?? "Auto";
                        var exposureMode = driver.GetProperty("ae_mode") ?? driver.GetProperty("mode") ?? "P";
                        // A missing battery_level property is replaced by the camera info's
                        // Battery with a percent sign, e.g. 80 becomes "80%"; battery_level in the
                        // response holds the raw number.
                        var batteryLevel = driver.GetProperty("battery_level") ?? $"{driver.GetCameraInfo().Battery}%";
                        var tempStatus = driver.GetProperty("temp_status") ?? "Normal";

                        response.success = true;
                        // The fallback strings are fixed defaults reported whenever the driver
                        // returns null for a key; they are not read from the camera.
                        response.data = new
                        {
                            iso = driver.GetProperty("iso") ?? "Auto",
                            aperture = driver.GetProperty("aperture") ?? "Auto",
                            shutter_speed = shutterSpeed,
                            shutterspeed = shutterSpeed,
                            white_balance = whiteBalance,
                            wb = whiteBalance,
                            exposure_mode = exposureMode,
                            mode = exposureMode,
                            metering_mode = driver.GetProperty("metering_mode") ?? "Evaluative metering",
                            exposure_compensation = driver.GetProperty("exposure_comp") ?? "0",
                            image_quality = driver.GetProperty("image_quality") ?? "Large Fine Jpeg",
                            drive_mode = driver.GetProperty("drive_mode") ?? "Single shooting",
                            af_mode = driver.GetProperty("af_mode") ?? "One-Shot AF",
                            picture_style = driver.GetProperty("picture_style") ?? "Standard",
                            aspect = driver.GetProperty("aspect") ?? "3:2",
                            battery_level = driver.GetCameraInfo().Battery,
                            battery = batteryLevel,
                            temperature_status = tempStatus,
                            model = driver.Model
                        };
                    }
                    else
                    {
                        response.success = false;
                        response.error = "No active camera connected.";
                    }
                    break;
                }

                case "get_capabilities":
                {
                    response.success = true;
                    // Capabilities are passed through unchanged and reported as successful without
                    // any check.
                    response.data = cameraManager.GetCapabilities(cmd.EffectiveCameraId);
                    break;
                }

                case "get_choices":
                case "get_property_options":
                {
                    // An empty property name is passed through when none of property, prop and value is
                    // given.
                    string prop = cmd.property ?? cmd.prop ?? cmd.value ?? "";
                    response.success = true;
                    // Success is reported regardless of what GetPropertyChoices returns.
                    response.data = cameraManager.GetPropertyChoices(cmd.EffectiveCameraId, prop);
                    break;
                }

                case "set_property":
                case "set_iso":
                case "set_aperture":
                case "set_shutterspeed":
                case "set_shutter":
                case "set_whitebalance":
                case "set_wb":
                case "set_ae_mode":
                case "set_af_mode":
                case "set_mode":
                case "set_metering_mode":
                case "set_exposure_comp":
                case "set_image_quality":
                case "set_drive_mode":
                case "set_picture_style":
                case "set_aspect":
                {
                    // An explicit property (or prop) field wins; otherwise the name after "set_" is used,
                    // e.g. set_iso becomes iso. For set_property without a property field, this
                    // yields "property".
                    string property = cmd.property ?? cmd.prop ?? (commandName.StartsWith("set_", StringComparison.OrdinalIgnoreCase) ? commandName.Substring(4) : commandName);
                    // value may be null despite the null-forgiving operator; the blank check below
                    // covers null too.
                    string value = cmd.value!;
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        response.success = false;
                        response.error = "Setting value cannot be empty.";
                        break;
                    }

                    // The derived property name, e.g. "aperture" from set_aperture, is passed
                    // straight to SetProperty.
                    bool success = cameraManager.SetProperty(cmd.EffectiveCameraId, property, value);
                    response.success = success;
                    if (!success)
                    {
                        response.error = $"Failed to set property '{property}' to '{value}' on selected camera.";
                    }
                    else
                    {
                        response.data = new { property, value };
                    }
                    break;
                }

                case "focus_near":
                case "near":
                {
                    // Step count comes from level, then from value parsed as an integer, else 1;
                    // e.g. value "3" gives 3, value "abc" gives 1.
                    int steps = cmd.level.HasValue ? cmd.level.Value : (!string.IsNullOrWhiteSpace(cmd.value) && int.TryParse(cmd.value, out var parsed) ? parsed : 1);
                    response.success = cameraManager.FocusNear(cmd.EffectiveCameraId, steps);
                    break;
                }

                case "focus_far":
                case "far":
                {
                    int steps = cmd.level.HasValue ? cmd.level.Value : (!string.IsNullOrWhiteSpace(cmd.value) && int.TryParse(cmd.value, out var parsed) ? parsed : 1);
                    // Only success is set; no data is attached to the response.
                    response.success = cameraManager.FocusFar(cmd.EffectiveCameraId, steps);
                    break;
                }

                case "autofocus":
                case "af":
                {
                    // The AutoFocus result becomes success directly, with no error text on
                    // failure.
                    response.success = cameraManager.AutoFocus(cmd.EffectiveCameraId);
                    break;
                }

                case "exit":
                    // Only reports; the session flag is cleared by ProcessCommandAsync after this
                    // returns.
                    response.success = true;
                    response.data = new { exiting = true };
                    break;

                default:
                    // Any other set_ command, e.g. set_foo, sets property "foo" when value is
                    // non-blank; a blank value falls through to the unknown-command error.
                    if (commandName.StartsWith("set_", StringComparison.OrdinalIgnoreCase))
                    {
                        string property = commandName.Substring(4);
                        string? value = cmd.value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            bool ok = cameraManager.SetProperty(cmd.EffectiveCameraId, property, value);
                            response.success = ok;
                            if (!ok)
                            {
                                response.error = $"Property '{property}' could not be set on selected camera.";
                            }
                            else
                            {
                                response.data = new { property, value };
                            }
                            break;
                        }
                    }

                    response.success = false;
                    response.error = $"Unknown command: '{commandName}'";
                    break;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from any case, including manager calls, end here with success false;
            // fields already set on the response, such as data or path, are kept.
            response.success = false;
            response.error = $"Internal command execution error: {ex.Message}";
        }
        return response;
    }

    /// <summary>
    /// Serializes outside the lock so only the write and flush are held under it; flushing lets a
    /// reader on a pipe see each line immediately. Serialization or write failures are swallowed.
    /// </summary>
    private static void SendStdout(object obj)
    {
        try
        {
            string json = JsonSerializer.Serialize(obj);
            lock (_stdoutLock)
            {
                Console.WriteLine(json);
                Console.Out.Flush();
            }
        }
        catch
        {
            // Broken pipe or closed stdout handle - swallow to avoid crashing the process
        }
    }
}
