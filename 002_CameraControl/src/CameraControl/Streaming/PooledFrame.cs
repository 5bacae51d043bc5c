using System;
using System.Buffers;
using System.Threading;

namespace CameraControl.Streaming
{
    /// <summary>
    /// Represents a shared byte buffer from ArrayPool with reference counting.
    /// Allows letting multiple consumers share a Live View frame without copying.
    /// </summary>
    public sealed class PooledFrame
    {
        /// <summary>
        /// Starts at one because the creator holds the first reference; Release must be called once
        /// for it and once for every successful TryAddRef.
        /// </summary>
        private int _refCount = 1;

        /// <summary>
        /// The pooled buffer array.
        /// </summary>
        public byte[] Buffer { get; }

        /// <summary>
        /// The actual length of valid data in the buffer.
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// Gets whether this frame's buffer is owned by ArrayPool.
        /// </summary>
        public bool IsPooled { get; }

        private PooledFrame(byte[] buffer, int length, bool isPooled)
        {
            Buffer = buffer;
            Length = length;
            IsPooled = isPooled;
        }

        /// <summary>
        /// Rents a buffer from the shared array pool.
        /// </summary>
        public static PooledFrame Rent(int length)
        {
            // Zero or negative lengths get a shared empty array that is never returned to the
            // pool, so Release on it does nothing.
            if (length <= 0)
            {
                return new PooledFrame(Array.Empty<byte>(), 0, false);
            }

            // ArrayPool may hand back a larger array than requested, so consumers must read only
            // Length bytes, never Buffer.Length.
            byte[] rented = ArrayPool<byte>.Shared.Rent(length);
            return new PooledFrame(rented, length, true);
        }

        /// <summary>
        /// Wraps an existing non-pooled byte array.
        /// </summary>
        public static PooledFrame WrapNonPooled(byte[] data)
        {
            // A null array becomes an empty frame with Length 0 instead of throwing.
            return new PooledFrame(data ?? Array.Empty<byte>(), data?.Length ?? 0, false);
        }

        /// <summary>
        /// Attempts to increment the reference count. Returns false if already disposed.
        /// </summary>
        public bool TryAddRef()
        {
            int count;
            do
            {
                // Compare-and-swap loop so a frame whose count already hit zero can never be
                // revived after its buffer went back to the pool.
                count = Volatile.Read(ref _refCount);
                if (count <= 0)
                {
                    return false;
                }
            }
            while (Interlocked.CompareExchange(ref _refCount, count + 1, count) != count);

            return true;
        }

        /// <summary>
        /// Decrements the reference count. Returns the buffer to ArrayPool when it reaches zero.
        /// </summary>
        public void Release()
        {
            // Only the call that moves the count from one to zero returns the buffer; extra
            // Release calls drive it negative and return nothing.
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                if (IsPooled)
                {
                    // The array is not cleared, so the next renter may see stale frame bytes
                    // beyond what it writes.
                    ArrayPool<byte>.Shared.Return(Buffer, clearArray: false);
                }
            }
        }
    }
}
