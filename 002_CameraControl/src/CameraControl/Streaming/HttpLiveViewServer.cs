using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CameraControl.Streaming
{
    /// <summary>
    /// Local HTTP Server exposing active camera streams and modern health check endpoints.
    /// Clients read MJPEG frames dispatched directly via custom async mailboxes.
    /// </summary>
    public class HttpLiveViewServer : IDisposable
    {
        /// <summary>
        /// Used whenever the constructor receives zero or a negative port.
        /// </summary>
        public const int DefaultPort = 58432;

        private readonly object _syncLock = new object();
        private readonly int _port;
        private readonly Func<IEnumerable<CameraStreamStatus>>? _getCamerasFunc;
        private HttpListener? _listener;
        private CancellationTokenSource? _serverCts;
        private Task? _listenerLoopTask;
        private bool _isRunning;
        private bool _disposed;

        /// <summary>
        /// Per-camera subscribers, keyed case-insensitively by camera id and then by client Guid;
        /// an inner dictionary is created on the first request for that id.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<Guid, ClientMailbox>> _cameraSubscribers
            = new ConcurrentDictionary<string, ConcurrentDictionary<Guid, ClientMailbox>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Clients of /liveview and /liveview/active, fed from whichever camera counts as active in
        /// BroadcastFrame.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ClientMailbox> _activeSubscribers = new ConcurrentDictionary<Guid, ClientMailbox>();
        /// <summary>
        /// Ids seen in BroadcastFrame; only the keys are read, by the /cameras fallback listing.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _knownCameraIds = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// When null, frames from every camera feed the active subscribers.
        /// </summary>
        private string? _activeCameraId;

        private readonly object _latestFrameLock = new object();
        /// <summary>
        /// Newest frame per camera, used to prime a newly connected per-camera client so it gets an
        /// image before the next broadcast.
        /// </summary>
        private readonly Dictionary<string, (PooledFrame Frame, long Id)> _latestFrames
            = new Dictionary<string, (PooledFrame Frame, long Id)>(StringComparer.OrdinalIgnoreCase);
        private (PooledFrame Frame, long Id)? _latestActiveFrame;

        public int Port => _port;
        public bool IsRunning => _isRunning && !_disposed;
        public string? ActiveCameraId
        {
            get => _activeCameraId;
            set => _activeCameraId = value;
        }

        /// <summary>
        /// Sums the active subscribers and every per-camera dictionary, e.g. 2 active plus 1 on
        /// camera A and 3 on camera B gives 6; the sum is a snapshot, not an atomic count.
        /// </summary>
        public int ActiveClientCount => _activeSubscribers.Count + _cameraSubscribers.Values.Sum(dict => dict.Count);

        public HttpLiveViewServer(int port = DefaultPort, Func<IEnumerable<CameraStreamStatus>>? getCamerasFunc = null)
        {
            // For example, a port of 0 or -1 becomes 58432.
            _port = port <= 0 ? DefaultPort : port;
            _getCamerasFunc = getCamerasFunc;
        }

        public bool Start()
        {
            lock (_syncLock)
            {
                if (_disposed) return false;
                // Calling Start again while running is a no-op that reports success.
                if (_isRunning) return true;

                try
                {
                    _listener = new HttpListener();
                    _listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
                    _listener.Start();

                    _serverCts = new CancellationTokenSource();
                    _isRunning = true;

                    // The accept loop runs on a pool thread and observes the token captured here.
                    _listenerLoopTask = Task.Run(() => ListenLoopAsync(_serverCts.Token));
                    return true;
                }
                catch (Exception)
                {
                    Stop();
                    return false;
                }
            }
        }

        public void Stop()
        {
            lock (_syncLock)
            {
                // Stop does nothing unless running, so repeated calls and the call from Dispose
                // are harmless.
                if (!_isRunning) return;
                _isRunning = false;

                // Cancelling first makes streaming handlers' linked tokens fire, so their wait
                // loops exit.
                try { _serverCts?.Cancel(); } catch { }

                try
                {
                    _listener?.Stop();
                    _listener?.Close();
                }
                catch { }
                _listener = null;

                // Disposing a mailbox releases its semaphore with no frame, which ends the waiting
                // stream handler.
                foreach (var mbox in _activeSubscribers.Values)
                {
                    try { mbox.Dispose(); } catch { }
                }
                _activeSubscribers.Clear();

                foreach (var camDict in _cameraSubscribers.Values)
                {
                    foreach (var mbox in camDict.Values)
                    {
                        try { mbox.Dispose(); } catch { }
                    }
                    camDict.Clear();
                }
                _cameraSubscribers.Clear();

                // Releases the references taken by BroadcastFrame for the caches.
                lock (_latestFrameLock)
                {
                    foreach (var (frame, _) in _latestFrames.Values)
                    {
                        frame.Release();
                    }
                    _latestFrames.Clear();

                    if (_latestActiveFrame.HasValue)
                    {
                        _latestActiveFrame.Value.Frame.Release();
                        _latestActiveFrame = null;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience method for broadcasting a raw JPEG byte array.
        /// </summary>
        public void BroadcastFrame(string cameraId, byte[] frameBytes, long frameId, bool? isActive = null)
        {
            if (frameBytes == null || frameBytes.Length == 0 || string.IsNullOrWhiteSpace(cameraId)) return;

            // The wrapper's own reference is released in finally after the overload has taken the
            // references it keeps, so cached and posted copies outlive this call.
            var pooled = PooledFrame.WrapNonPooled(frameBytes);
            try
            {
                BroadcastFrame(cameraId, pooled, frameId, isActive);
            }
            finally
            {
                pooled.Release();
            }
        }

        /// <summary>
        /// Streams a PooledFrame directly with a shared reference, guaranteeing zero-copy distribution.
        /// </summary>
        public void BroadcastFrame(string cameraId, PooledFrame frame, long frameId, bool? isActive = null)
        {
            if (frame == null || frame.Length == 0 || string.IsNullOrWhiteSpace(cameraId)) return;

            // Unlocked early exit; the state is checked again under the lock because Stop can run
            // in between.
            if (!_isRunning) return;

            _knownCameraIds.TryAdd(cameraId, true);

            // An explicit isActive wins; otherwise the ids are compared ignoring case, so active
            // id "CamA" matches broadcast id "cama".
            bool isCameraActive = isActive ?? (_activeCameraId != null && _activeCameraId.Equals(cameraId, StringComparison.OrdinalIgnoreCase));

            lock (_latestFrameLock)
            {
                if (!_isRunning) return;

                // The cache takes its own reference before dropping the previous one; if TryAddRef
                // returns false the cached entry is left as it was.
                if (frame.TryAddRef())
                {
                    if (_latestFrames.TryGetValue(cameraId, out var previous))
                    {
                        previous.Frame.Release();
                    }
                    _latestFrames[cameraId] = (frame, frameId);
                }

                // With no active camera set, every camera's frame lands here, so the active view
                // shows whichever camera broadcast last.
                if (isCameraActive || _activeCameraId == null)
                {
                    if (frame.TryAddRef())
                    {
                        if (_latestActiveFrame.HasValue)
                        {
                            _latestActiveFrame.Value.Frame.Release();
                        }
                        _latestActiveFrame = (frame, frameId);
                    }
                }
            }

            // Skips posting with no clients; the caches are already updated, so later clients are
            // still primed.
            if (ActiveClientCount == 0) return;

            if (_cameraSubscribers.TryGetValue(cameraId, out var camMailboxes))
            {
                foreach (var kvp in camMailboxes)
                {
                    // PostFrame does not block: it replaces any pending frame and counts the drop,
                    // so a slow client only ever receives the newest frame.
                    kvp.Value.PostFrame(frame, frameId);
                }
            }

            if (isCameraActive || _activeCameraId == null)
            {
                foreach (var kvp in _activeSubscribers)
                {
                    kvp.Value.PostFrame(frame, frameId);
                }
            }
        }

        private async Task ListenLoopAsync(CancellationToken ct)
        {
            // GetContextAsync does not observe the token; on Stop the listener is stopped, and the
            // resulting HttpListenerException or ObjectDisposedException ends the loop.
            while (!ct.IsCancellationRequested && _isRunning && _listener != null && _listener.IsListening)
            {
                try
                {
                    var context = await _listener.GetContextAsync();
                    // Each request runs on its own task so that long-lived streams do not hold up
                    // accepting new connections.
                    _ = Task.Run(() => HandleRequestAsync(context, ct), ct);
                }
                catch (HttpListenerException) { break; }
                catch (ObjectDisposedException) { break; }
                catch (OperationCanceledException) { break; }
                catch (Exception) { }
            }
        }

        private async Task HandleRequestAsync(HttpListenerContext context, CancellationToken ct)
        {
            var request = context.Request;
            var response = context.Response;

            // CORS headers go on every response, including preflight, 404 and stream replies.
            ApplyCorsHeaders(response);

            // Preflight requests get 204 with no body.
            if (request.HttpMethod.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 204;
                response.Close();
                return;
            }

            // Trailing slashes are trimmed, so "/health/" matches "/health"; a bare "/" trims to
            // empty and is reset here.
            string path = (request.Url?.AbsolutePath ?? "/").TrimEnd('/');
            if (string.IsNullOrEmpty(path)) path = "/";

            try
            {
                if (path.Equals("/health", StringComparison.OrdinalIgnoreCase))
                {
                    await HandleHealthAsync(response);
                    return;
                }

                if (path.Equals("/cameras", StringComparison.OrdinalIgnoreCase))
                {
                    await HandleCamerasAsync(response);
                    return;
                }

                if (path.Equals("/liveview", StringComparison.OrdinalIgnoreCase) ||
                    path.Equals("/liveview/active", StringComparison.OrdinalIgnoreCase))
                {
                    await HandleLiveViewStreamAsync(context, null, ct);
                    return;
                }

                // For example "/liveview/CamA" streams camera "CamA"; "/liveview/active" was
                // matched above, so it never reaches this branch as an id.
                if (path.StartsWith("/liveview/", StringComparison.OrdinalIgnoreCase))
                {
                    string cameraId = path.Substring("/liveview/".Length).Trim();
                    await HandleLiveViewStreamAsync(context, cameraId, ct);
                    return;
                }

                response.StatusCode = 404;
                byte[] notFoundBytes = Encoding.UTF8.GetBytes("{\"error\":\"Endpoint not found\"}");
                response.ContentType = "application/json";
                response.ContentLength64 = notFoundBytes.Length;
                await response.OutputStream.WriteAsync(notFoundBytes, 0, notFoundBytes.Length, ct);
                response.Close();
            }
            catch (Exception)
            {
                // Setting the status can throw once the response has already started; that failure
                // is swallowed along with the original one.
                try
                {
                    response.StatusCode = 500;
                    response.Close();
                }
                catch { }
            }
        }

        private async Task HandleHealthAsync(HttpListenerResponse response)
        {
            response.StatusCode = 200;
            response.ContentType = "application/json";
            var healthData = new
            {
                status = "ok",
                server = "HttpLiveViewServer",
                port = _port,
                activeClients = ActiveClientCount,
                activeCameraId = _activeCameraId
            };
            string json = JsonSerializer.Serialize(healthData);
            byte[] buffer = Encoding.UTF8.GetBytes(json);
            response.ContentLength64 = buffer.Length;
            await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            response.Close();
        }

        private async Task HandleCamerasAsync(HttpListenerResponse response)
        {
            response.StatusCode = 200;
            response.ContentType = "application/json";

            IEnumerable<CameraStreamStatus> cameras;
            if (_getCamerasFunc != null)
            {
                try
                {
                    // An exception from the callback produces an empty JSON array rather than a
                    // 500.
                    cameras = _getCamerasFunc();
                }
                catch
                {
                    cameras = Enumerable.Empty<CameraStreamStatus>();
                }
            }
            else
            {
                // Without a callback, entries are built from the ids seen in BroadcastFrame with
                // fixed field values; the lazy Select runs during serialization.
                cameras = _knownCameraIds.Keys.Select(id => new CameraStreamStatus
                {
                    Id = id,
                    Model = id,
                    Manufacturer = "Universal",
                    IsConnected = true,
                    IsLiveViewRunning = true,
                    StreamUrl = $"http://127.0.0.1:{_port}/liveview/{id}"
                });
            }

            string json = JsonSerializer.Serialize(cameras);
            byte[] buffer = Encoding.UTF8.GetBytes(json);
            response.ContentLength64 = buffer.Length;
            await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
            response.Close();
        }

        /// <summary>
        /// Terminates each JPEG part of the multipart stream.
        /// </summary>
        private static readonly byte[] CrlfBytes = Encoding.ASCII.GetBytes("\r\n");

        private async Task HandleLiveViewStreamAsync(HttpListenerContext context, string? cameraId, CancellationToken ct)
        {
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = "multipart/x-mixed-replace; boundary=--frame";
            response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
            response.Headers["Pragma"] = "no-cache";
            response.Headers["Expires"] = "0";
            response.Headers["Connection"] = "close";
            // Chunked transfer because the stream has no known length.
            response.SendChunked = true;

            var mailbox = new ClientMailbox();
            Guid subId = Guid.NewGuid();

            if (string.IsNullOrEmpty(cameraId))
            {
                // Registering before priming means a frame broadcast in between is still posted;
                // priming under _latestFrameLock keeps a concurrent BroadcastFrame from releasing
                // the cached frame before PostFrame takes its reference.
                _activeSubscribers[subId] = mailbox;
                // Prime with the latest active camera frame if present
                lock (_latestFrameLock)
                {
                    if (_latestActiveFrame.HasValue)
                    {
                        mailbox.PostFrame(_latestActiveFrame.Value.Frame, _latestActiveFrame.Value.Id);
                    }
                }
            }
            else
            {
                // The id does not need to be known yet; the client simply waits until that camera
                // broadcasts.
                var camMailboxes = _cameraSubscribers.GetOrAdd(cameraId, _ => new ConcurrentDictionary<Guid, ClientMailbox>());
                camMailboxes[subId] = mailbox;
                // Prime with the latest frame for this specific camera if present
                lock (_latestFrameLock)
                {
                    if (_latestFrames.TryGetValue(cameraId, out var savedFrame))
                    {
                        mailbox.PostFrame(savedFrame.Frame, savedFrame.Id);
                    }
                }
            }

            // When either token fires, WaitForNextFrameAsync or the writes throw
            // OperationCanceledException, which the outer catch absorbs before cleanup.
            using var requestCts = CancellationTokenSource.CreateLinkedTokenSource(ct, _serverCts?.Token ?? CancellationToken.None);

            try
            {
                var outStream = response.OutputStream;
                while (!requestCts.IsCancellationRequested && _isRunning)
                {
                    // The returned frame carries a reference taken in PostFrame that this handler
                    // must release.
                    var (pooledFrame, _) = await mailbox.WaitForNextFrameAsync(requestCts.Token);
                    // A null frame arrives when the mailbox is disposed, because Dispose releases
                    // the semaphore after clearing the slot.
                    if (pooledFrame == null) break;

                    try
                    {
                        int len = pooledFrame.Length;
                        if (len > 0)
                        {
                            ReadOnlySpan<byte> boundaryPrefix = "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: "u8;
                            ReadOnlySpan<byte> headerEnd = "\r\n\r\n"u8;

                            // Reserves room for the prefix, up to 16 digits of length (an int
                            // needs at most 10), the header end, the image and a CRLF; for a
                            // 50000-byte image that is 51+16+4+50000+2 = 50073 bytes, of which
                            // 50062 are written.
                            int totalRequired = boundaryPrefix.Length + 16 + headerEnd.Length + len + CrlfBytes.Length;
                            byte[] scratch = ArrayPool<byte>.Shared.Rent(totalRequired);

                            try
                            {
                                int pos = 0;
                                boundaryPrefix.CopyTo(scratch.AsSpan(pos));
                                pos += boundaryPrefix.Length;

                                // The return value is not checked because the 16 reserved bytes
                                // always fit an int.
                                Utf8Formatter.TryFormat(len, scratch.AsSpan(pos), out int written);
                                pos += written;

                                headerEnd.CopyTo(scratch.AsSpan(pos));
                                pos += headerEnd.Length;

                                // Only len bytes are copied, since the frame's buffer can be
                                // longer than the image.
                                Buffer.BlockCopy(pooledFrame.Buffer, 0, scratch, pos, len);
                                pos += len;

                                Buffer.BlockCopy(CrlfBytes, 0, scratch, pos, CrlfBytes.Length);
                                pos += CrlfBytes.Length;

                                // Header and image go out in one write, and the flush pushes the
                                // chunk to the client right away.
                                await outStream.WriteAsync(scratch, 0, pos, requestCts.Token);
                                await outStream.FlushAsync(requestCts.Token);
                            }
                            finally
                            {
                                ArrayPool<byte>.Shared.Return(scratch);
                            }
                        }
                    }
                    finally
                    {
                        // Releases the mailbox reference even when formatting or writing throws.
                        pooledFrame.Release();
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Unregistering before disposal stops broadcasts from posting into this mailbox;
                // Dispose then releases any pending frame.
                if (string.IsNullOrEmpty(cameraId))
                {
                    _activeSubscribers.TryRemove(subId, out _);
                }
                else
                {
                    if (_cameraSubscribers.TryGetValue(cameraId, out var dict))
                    {
                        dict.TryRemove(subId, out _);
                    }
                }
                mailbox.Dispose();
                // Closing can throw if the client already disconnected.
                try { response.Close(); } catch { }
            }
        }

        private static void ApplyCorsHeaders(HttpListenerResponse response)
        {
            response.Headers["Access-Control-Allow-Origin"] = "*";
            response.Headers["Access-Control-Allow-Methods"] = "GET, OPTIONS";
            response.Headers["Access-Control-Allow-Headers"] = "*";
            response.Headers["Cross-Origin-Resource-Policy"] = "cross-origin";
        }

        public void Dispose()
        {
            lock (_syncLock)
            {
                // _disposed is set before Stop runs; Stop's nested lock on _syncLock succeeds
                // because the same thread already holds it.
                if (_disposed) return;
                _disposed = true;
                Stop();
                // The token source is disposed only after Stop has cancelled it.
                _serverCts?.Dispose();
                _serverCts = null;
            }
        }
    }
}
