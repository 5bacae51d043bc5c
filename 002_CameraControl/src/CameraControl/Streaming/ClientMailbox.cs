using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CameraControl.Streaming
{
    /// <summary>
    /// A single-slot, non-blocking mailbox dedicated to a single HTTP client.
    /// Ensures that slow clients never block the camera capture thread.
    /// </summary>
    public class ClientMailbox : IDisposable
    {
        /// <summary>
        /// The maximum count of 1 means any number of posts leave at most one pending wakeup, which
        /// pairs with the single frame slot.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0, 1);
        private PooledFrame? _latestFrame;
        private long _latestFrameId;
        private int _disposed;
        private long _droppedCount;

        public long DroppedCount => Interlocked.Read(ref _droppedCount);

        /// <summary>
        /// Posts a new JPEG frame to the mailbox. Non-blocking. If a frame is already pending, it is dropped.
        /// </summary>
        public void PostFrame(byte[] frameData, long frameId)
        {
            if (frameData == null || frameData.Length == 0) return;
            // The wrapper's own reference is released right after posting, and the mailbox keeps a
            // separate reference taken through TryAddRef.
            var pooled = PooledFrame.WrapNonPooled(frameData);
            PostFrame(pooled, frameId);
            pooled.Release();
        }

        /// <summary>
        /// Posts a pooled JPEG frame to the mailbox pipeline.
        /// </summary>
        public void PostFrame(PooledFrame frame, long frameId)
        {
            if (Volatile.Read(ref _disposed) != 0) return;
            // The mailbox holds its own reference, so a frame that can no longer be referenced is
            // skipped.
            if (!frame.TryAddRef()) return;

            // Swapping in the new frame replaces any unread one and releases it as a dropped
            // frame, so a slow reader only ever gets the newest frame.
            var old = Interlocked.Exchange(ref _latestFrame, frame);
            old?.Release();

            if (old != null)
            {
                Interlocked.Increment(ref _droppedCount);
            }

            Interlocked.Exchange(ref _latestFrameId, frameId);

            // If Dispose ran between the disposed check and the swap, the frame is taken back out
            // so its reference is not left in the slot.
            if (Volatile.Read(ref _disposed) != 0)
            {
                Interlocked.Exchange(ref _latestFrame, null)?.Release();
                return;
            }

            // Signal only when no wakeup is pending, and tolerate a concurrent Release having
            // filled the count or the semaphore having been disposed.
            if (_signal.CurrentCount == 0)
            {
                try
                {
                    _signal.Release();
                }
                catch (SemaphoreFullException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// Asynchronously waits for the next available frame.
        /// Returns a frame with an incremented reference count, or null if cancelled.
        /// </summary>
        public async Task<(PooledFrame? Frame, long FrameId)> WaitForNextFrameAsync(CancellationToken ct)
        {
            await _signal.WaitAsync(ct);

            // The caller owns the returned reference and must release it.
            var frame = Interlocked.Exchange(ref _latestFrame, null);
            long id = Interlocked.Read(ref _latestFrameId);
            return (frame, id);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                Interlocked.Exchange(ref _latestFrame, null)?.Release();
                try
                {
                    // Wakes a pending waiter so it finds an empty slot and gets a null frame.
                    _signal.Release();
                }
                catch { }
                _signal.Dispose();
            }
        }
    }
}
