using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace CameraControl.Streaming
{
    /// <summary>
    /// File-backed Memory-Mapped File (MMF) live-view publisher that serves
    /// as a fallback when local TCP/HTTP 127.0.0.1 ports are blocked.
    /// Publishes MJPEG frames in a local file mapping.
    /// </summary>
    public class MmfLiveViewFallback : IDisposable
    {
        public const int DefaultFileSize = 5 * 1024 * 1024; // 5MB buffer
        /// <summary>
        /// Layout: an int32 length at offset 0, an int32 frame id at offset 4, and the JPEG payload
        /// from offset 8.
        /// </summary>
        public const int HeaderSize = 8; // 4 bytes for frame length, 4 bytes for frame ID

        private readonly string _filePath;
        private readonly int _fileSize;
        private readonly object _lock = new object();
        private FileStream? _fileStream;
        private MemoryMappedFile? _mmf;
        private MemoryMappedViewAccessor? _accessor;
        private bool _isInitialized;
        private bool _disposed;

        public string FilePath => _filePath;
        public bool IsInitialized => _isInitialized && !_disposed;

        public MmfLiveViewFallback() : this(Path.Combine(Path.GetTempPath(), "talteren_liveview.bin"), DefaultFileSize) { }

        public MmfLiveViewFallback(string filePath, int fileSize = DefaultFileSize)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            // A size that is not larger than the header falls back to the default. For example, 8
            // gives 5 MB.
            _fileSize = fileSize > HeaderSize ? fileSize : DefaultFileSize;
        }

        public bool Initialize()
        {
            lock (_lock)
            {
                if (_disposed) return false;
                if (_isInitialized) return true;

                try
                {
                    // Ensure directory exists
                    string? dir = Path.GetDirectoryName(_filePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // Create the file, overwriting it if it already exists
                    _fileStream = new FileStream(
                        _filePath,
                        FileMode.Create,
                        FileAccess.ReadWrite,
                        FileShare.ReadWrite);
                    // Sized up front: Mono refuses a mapping larger than its file (.NET grows the file itself).
                    _fileStream.SetLength(_fileSize);

                    _mmf = MemoryMappedFile.CreateFromFile(
                        _fileStream,
                        null, // Named map is optional for file-backed
                        _fileSize,
                        MemoryMappedFileAccess.ReadWrite,
                        HandleInheritability.None,
                        false);

                    _accessor = _mmf.CreateViewAccessor(0, _fileSize, MemoryMappedFileAccess.ReadWrite);
                    _isInitialized = true;
                    return true;
                }
                catch (Exception)
                {
                    // Dispose marks the instance disposed, so after a failed initialization every
                    // later Initialize and WriteFrame returns false.
                    Dispose();
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a JPEG frame to the MMF file buffer.
        /// </summary>
        public bool WriteFrame(byte[] jpegData, long frameId)
        {
            if (jpegData == null || jpegData.Length == 0) return false;
            return WriteFrame(jpegData, jpegData.Length, frameId);
        }

        public bool WriteFrame(byte[] jpegData, int length, long frameId)
        {
            if (jpegData == null || length <= 0 || length > jpegData.Length) return false;

            lock (_lock)
            {
                if (_disposed) return false;
                // Initialization is lazy, and the nested lock is reentrant.
                if (!_isInitialized && !Initialize()) return false;
                if (_accessor == null) return false;

                // Ensure the frame fits within the allocated file boundaries
                int writeLength = Math.Min(length, _fileSize - HeaderSize);
                // The frame id is masked to 31 bits to fit a non-negative int32. For example,
                // 0x1_8000_0005 gives 5. With the default size, a frame longer than 5242872 bytes
                // is cut to that length.
                int headerFrameId = unchecked((int)(frameId & 0x7FFFFFFF));

                try
                {
                    // Step 0: Mark the slot empty while the pixel data is overwritten
                    _accessor.Write(0, 0);
                    // The zero length is ordered before the payload is overwritten, so a reader
                    // outside this lock sees an empty slot instead of a length that matches mixed
                    // data.
                    Thread.MemoryBarrier();

                    // Step 1: Write the JPEG pixel data before the length and ID
                    _accessor.WriteArray(HeaderSize, jpegData, 0, writeLength);

                    // Step 2: Write the actual length of the frame
                    _accessor.Write(0, writeLength);

                    // Step 3: Memory barrier so the writes above are ordered before the frame ID
                    Thread.MemoryBarrier();

                    // Step 4: Write the count/frameId LAST as a sequence guard so that readers 
                    // know the frame data is fully populated before exposing the frame ID.
                    _accessor.Write(4, headerFrameId);

                    return true;
                }
                catch (Exception)
                {
                    // On failure the header may be left with length 0, which readers treat as no
                    // frame.
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the latest frame from the file-backed MMF buffer.
        /// </summary>
        public (byte[]? FrameData, int FrameId) ReadLatestFrame()
        {
            lock (_lock)
            {
                if (_disposed || _accessor == null) return (null, 0);

                try
                {
                    // Reads take the same lock as writes, so the header ordering only matters to
                    // readers of the file that do not share this lock.
                    int len = _accessor.ReadInt32(0);
                    int id = _accessor.ReadInt32(4);

                    // A length of 0, meaning a write in progress or nothing written yet, or an
                    // out-of-range length returns no data but still returns the id.
                    if (len <= 0 || len > (_fileSize - HeaderSize))
                    {
                        return (null, id);
                    }

                    byte[] data = new byte[len];
                    _accessor.ReadArray(HeaderSize, data, 0, len);
                    return (data, id);
                }
                catch (Exception)
                {
                    return (null, 0);
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Dispose can be entered again from Initialize's catch while the lock is already
                // held.
                if (_disposed) return;
                _disposed = true;
                _isInitialized = false;

                // The view is disposed before the mapping, and the mapping before the file stream
                // that backs it.
                try { _accessor?.Dispose(); } catch { }
                try { _mmf?.Dispose(); } catch { }
                try { _fileStream?.Dispose(); } catch { }

                _accessor = null;
                _mmf = null;
                _fileStream = null;
            }
        }
    }
}
