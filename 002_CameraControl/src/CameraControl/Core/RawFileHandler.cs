/*
 * Gets a displayable JPEG out of RAW camera output by finding embedded JPEGs between
 * start-of-image (FF D8 FF) and end-of-image (FF D9) markers. Only the largest one above 10 KB is
 * kept. Two scanners apply the same nesting rule: one works on a byte array in memory, the other
 * streams a file in 1 MB chunks and then copies the chosen byte range to a new file.
 * EnsureJpegForPhotobooth checks the first four bytes, leaves JPEGs alone, and otherwise runs the
 * file scanner on a RAW copy. If anything fails, it falls back to the original path.
 */
using System;
using System.IO;
using CameraControl.Devices;

namespace CameraControl.Core;

/// <summary>
/// Helper to handle RAW-only output cameras (such as Canon DSLR 4000D) by extracting the embedded JPEG preview.
/// </summary>
public static class RawFileHandler
{
    /// <summary>
    /// Checks if the given byte array represents a standard JPEG file.
    /// </summary>
    public static bool IsJpeg(byte[] data)
    {
        // Only the first three bytes are compared (SOI FF D8, then the FF of the next marker), but
        // more than three bytes are required. A null or 3-byte array therefore returns false.
        return data != null && data.Length > 3 &&
               data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
    }

    /// <summary>
    /// Checks if the given byte array represents a TIFF-based RAW file (like Canon .CR2 or Nikon .NEF).
    /// Both use TIFF signature: 'II' (0x49 0x49) or 'MM' (0x4D 0x4D) followed by 42.
    /// </summary>
    public static bool IsTiffOrRaw(byte[] data)
    {
        // A TIFF header is a byte-order mark followed by 42 in that byte order: 49 49 2A 00 for
        // little-endian, 4D 4D 00 2A for big-endian.
        if (data == null || data.Length < 4) return false;
        bool isLittleEndian = data[0] == 0x49 && data[1] == 0x49 && data[2] == 0x2A && data[3] == 0x00;
        bool isBigEndian = data[0] == 0x4D && data[1] == 0x4D && data[2] == 0x00 && data[3] == 0x2A;
        return isLittleEndian || isBigEndian;
    }

    /// <summary>
    /// Parses a RAW file (TIFF/CR2) to locate and extract the largest embedded JPEG preview image.
    /// If not found, returns null.
    /// </summary>
    public static byte[] ExtractLargestEmbeddedJpeg(byte[] rawBytes)
    {
        // Inputs under 1 KB are rejected at once. The result must exceed 10 KB anyway, so such
        // buffers could never yield one.
        if (rawBytes == null || rawBytes.Length < 1024) return null;

        int bestStart = -1;
        int bestSize = 0;

        int len = rawBytes.Length;
        int i = 0;
        // The candidate scan stops four bytes before the end, so the three-byte SOI check never
        // reads past the array.
        while (i < len - 4)
        {
            if (rawBytes[i] == 0xFF && rawBytes[i + 1] == 0xD8 && rawBytes[i + 2] == 0xFF)
            {
                int start = i;
                int end = start + 2;
                // depth counts inner SOI markers met inside the current candidate. lastEnd records
                // the EOI that closes the outer image, and nestedEnd remembers the latest EOI that
                // closed an inner one.
                int depth = 0;
                int lastEnd = -1;
                int nestedEnd = -1;

                while (end < len - 1)
                {
                    // An inner SOI raises depth, capped at 4. Once the cap is reached, further SOI
                    // bytes are stepped over one at a time. Skipping two bytes keeps the same FF
                    // D8 from being matched again.
                    if (end + 2 < len && rawBytes[end] == 0xFF && rawBytes[end + 1] == 0xD8 && rawBytes[end + 2] == 0xFF && depth < 4)
                    {
                        depth++;
                        end += 2;
                    }
                    else if (rawBytes[end] == 0xFF && rawBytes[end + 1] == 0xD9)
                    {
                        // Example: with SOI at 0, an inner SOI at 500 and an inner EOI at 2000,
                        // depth goes to 1 and back to 0, and nestedEnd becomes 2002. A later EOI
                        // at 50000, seen at depth 0, sets lastEnd to 50002.
                        if (depth > 0)
                        {
                            depth--;
                            nestedEnd = end + 2;
                            end += 2;
                        }
                        else
                        {
                            lastEnd = end + 2;
                            break;
                        }
                    }
                    else
                    {
                        end++;
                    }
                }

                // If the outer image never closes before the data ends, the end of the last closed
                // inner image is used. A truncated outer image still yields the span up to its
                // last complete inner JPEG.
                if (lastEnd <= start && nestedEnd > start)
                {
                    lastEnd = nestedEnd;
                }

                if (lastEnd > start)
                {
                    // The size includes the FF D9 marker. For example, SOI at 100 and EOI at 20098
                    // give 20100 - 100 = 20000 bytes. Only a strictly larger span replaces the
                    // best, so among equal sizes the earliest wins.
                    int jpegSize = lastEnd - start;
                    if (jpegSize > bestSize)
                    {
                        bestSize = jpegSize;
                        bestStart = start;
                    }
                    // Scanning resumes after the accepted span, so SOI markers inside it are not
                    // tried as separate candidates.
                    i = lastEnd;
                    continue;
                }
            }
            // There was no SOI here, or an SOI whose end was never found, so move on by one byte.
            i++;
        }

        // The winner must be strictly larger than 10240 bytes. A best match of exactly 10240
        // bytes, or no match at all, returns null.
        if (bestStart >= 0 && bestSize > 10240) // At least 10KB
        {
            byte[] jpeg = new byte[bestSize];
            Buffer.BlockCopy(rawBytes, bestStart, jpeg, 0, bestSize);
            return jpeg;
        }

        return null;
    }

    /// <summary>
    /// Extracts the largest embedded JPEG from a RAW/TIFF file directly on disk (zero-allocation sliding window).
    /// </summary>
    public static bool ExtractLargestEmbeddedJpegFromFile(string rawFilePath, string outputJpegPath)
    {
        // A blank path or a missing file returns false before any stream is opened.
        if (string.IsNullOrWhiteSpace(rawFilePath) || !File.Exists(rawFilePath))
        {
            return false;
        }

        long bestStart = -1;
        long bestSize = 0;

        using (var fs = new FileStream(rawFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536))
        {
            if (fs.Length < 1024)
            {
                return false;
            }

            int bufferSize = 1048576; // 1 MB chunks
            // Each pass reads up to bufferSize bytes after at most four carried-over bytes. The
            // extra 4 keeps the carried bytes plus a full read within the rented array.
            byte[] buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(bufferSize + 4); // +4 for overlap
            try
            {
                int leftover = 0;
                long globalOffset = 0;

                // The scanner state lives outside the read loop, so an image can start in one
                // chunk and close in a later one. candidateStart and lastFinishedEnd are absolute
                // file offsets, and depth counts open inner SOI markers.
                bool lookingForEnd = false;
                int depth = 0;
                long candidateStart = -1;
                long lastFinishedEnd = -1;

                long currentParsingPos = 0;

                while (true)
                {
                    // New data is appended after the leftover bytes carried to the front of the
                    // buffer from the previous chunk. A pass that reads nothing still scans that
                    // leftover tail before the loop ends.
                    int readBytes = fs.Read(buffer, leftover, bufferSize);
                    int totalBytes = leftover + readBytes;
                    if (totalBytes <= 0) break;

                    // Mark end of parsing loop: if we read bytes, leave 3 bytes padding for marker detection lookahead.
                    // If we read 0 bytes (EOF), process the remaining bytes.
                    int limit = readBytes > 0 ? totalBytes - 4 : totalBytes - 1;

                    // currentParsingPos is absolute, so subtracting the chunk's file offset gives
                    // where the previous pass stopped within this buffer. That position falls
                    // inside the carried-over bytes, so no byte is scanned twice and markers split
                    // across chunks are still seen.
                    int startPos = (int)(currentParsingPos - globalOffset);
                    if (startPos < 0) startPos = 0;

                    int i = startPos;
                    while (i < limit)
                    {
                        if (!lookingForEnd)
                        {
                            // Outside a candidate only SOI matters. Finding one records its
                            // absolute offset and resets the nesting state for the new image.
                            if (i + 2 < totalBytes && buffer[i] == 0xFF && buffer[i + 1] == 0xD8 && buffer[i + 2] == 0xFF)
                            {
                                lookingForEnd = true;
                                depth = 0;
                                candidateStart = globalOffset + i;
                                lastFinishedEnd = -1;
                                i += 2;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        else
                        {
                            // Inside a candidate the in-memory scanner's rule applies: an inner
                            // SOI raises depth up to 4, and an EOI closes either one inner level
                            // or, at depth 0, the outer image.
                            if (i + 2 < totalBytes && buffer[i] == 0xFF && buffer[i + 1] == 0xD8 && buffer[i + 2] == 0xFF && depth < 4)
                            {
                                depth++;
                                i += 2;
                            }
                            else if (i + 1 < totalBytes && buffer[i] == 0xFF && buffer[i + 1] == 0xD9)
                            {
                                // markerEnd is the absolute offset just past FF D9, so an image's
                                // size is markerEnd minus its start, whichever chunks it spanned.
                                long markerEnd = globalOffset + i + 2;
                                if (depth > 0)
                                {
                                    depth--;
                                    lastFinishedEnd = markerEnd;
                                    i += 2;
                                }
                                else
                                {
                                    // Found outer end
                                    long size = markerEnd - candidateStart;
                                    if (size > bestSize)
                                    {
                                        bestSize = size;
                                        bestStart = candidateStart;
                                    }
                                    lookingForEnd = false;
                                    candidateStart = -1;
                                    lastFinishedEnd = -1;
                                    i += 2;
                                }
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }

                    // The absolute stop position is saved so the next pass can resume exactly here
                    // after the buffer is shifted.
                    currentParsingPos = globalOffset + i;
                    if (readBytes == 0)
                    {
                        break; // Reached end of file
                    }

                    // Shift overlap
                    int overlap = Math.Min(4, totalBytes);
                    if (overlap > 0)
                    {
                        // The last four bytes (fewer if the chunk was smaller) move to the front,
                        // so a marker straddling the chunk boundary is seen whole on the next
                        // pass.
                        Buffer.BlockCopy(buffer, totalBytes - overlap, buffer, 0, overlap);
                    }

                    // globalOffset becomes the file offset of buffer[0] after the shift. For
                    // example, a first read of 1048576 bytes moves it to 1048572, the offset of
                    // the first carried byte.
                    globalOffset += totalBytes - overlap;
                    leftover = overlap;
                }

                // An image still open at end of file is accepted up to the last inner image it
                // closed, the same truncated-data rule as the in-memory scanner.
                if (lookingForEnd && lastFinishedEnd > candidateStart)
                {
                    long size = lastFinishedEnd - candidateStart;
                    if (size > bestSize)
                    {
                        bestSize = size;
                        bestStart = candidateStart;
                    }
                }
            }
            finally
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        // The same strict 10 KB floor as the in-memory version applies. Below it, no output file
        // or directory is created.
        if (bestStart < 0 || bestSize <= 10240) // At least 10KB
        {
            return false;
        }

        var directory = Path.GetDirectoryName(outputJpegPath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // A second read-only pass copies just the chosen byte range, so the whole RAW file is not
        // loaded into memory. FileMode.Create creates the output file or overwrites an existing
        // one.
        using (var fs = new FileStream(rawFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536))
        {
            fs.Seek(bestStart, SeekOrigin.Begin);
            byte[] outBuffer = System.Buffers.ArrayPool<byte>.Shared.Rent(65536);
            long toWrite = bestSize;
            try
            {
                using (var outFs = new FileStream(outputJpegPath, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
                {
                    // Data is copied in chunks no larger than the pooled array. A read returning
                    // zero stops the loop early, and toWrite then stays above zero.
                    while (toWrite > 0)
                    {
                        int chunk = (int)Math.Min(outBuffer.Length, toWrite);
                        int readBytes = fs.Read(outBuffer, 0, chunk);
                        if (readBytes <= 0) break;
                        outFs.Write(outBuffer, 0, readBytes);
                        toWrite -= readBytes;
                    }
                }
            }
            finally
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(outBuffer);
            }

            // The method reports success only when every byte of the chosen range reached the
            // output file.
            return toWrite == 0;
        }
    }

    /// <summary>
    /// Checks if the captured image file is a RAW format and, if so, extracts the embedded JPEG preview file.
    /// Returns the path to the JPEG file to use for display, or the original path if it's already a JPEG or extraction fails.
    /// </summary>
    public static string EnsureJpegForPhotobooth(string sourceFilePath, string defaultRawExtension = ".nef")
    {
        try
        {
            if (!File.Exists(sourceFilePath))
            {
                return sourceFilePath;
            }

            // Only the first four bytes are read to classify the file. A missing file, or one
            // shorter than four bytes, is returned unchanged.
            byte[] headerBytes = new byte[4];
            using (var fs = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fs.Read(headerBytes, 0, 4) < 4)
                {
                    return sourceFilePath;
                }
            }

            // Check if it is a standard JPEG
            if (headerBytes[0] == 0xFF && headerBytes[1] == 0xD8 && headerBytes[2] == 0xFF)
            {
                return sourceFilePath; // It's already a JPEG!
            }

            // Check if it is a TIFF or RAW file
            if (IsTiffOrRaw(headerBytes) || defaultRawExtension.Equals(".cr3", StringComparison.OrdinalIgnoreCase))
            {
                // This branch runs for a TIFF header, or for any non-JPEG file when the extension
                // is .cr3. The RAW copy and the JPEG sit beside the source, or in the temp folder
                // when the path has no directory, and share its base name.
                string folder = Path.GetDirectoryName(sourceFilePath) ?? Path.GetTempPath();
                string nameWithoutExt = Path.GetFileNameWithoutExtension(sourceFilePath);
                // Example: shots/img01.tmp with the default .nef is copied to shots/img01.nef, and
                // the JPEG goes to shots/img01.jpg. The copy is skipped when the source already
                // has that name, compared case-insensitively.
                string rawFilePath = Path.Combine(folder, nameWithoutExt + defaultRawExtension);
                if (!string.Equals(sourceFilePath, rawFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(sourceFilePath, rawFilePath, true);
                }

                string jpegFilePath = Path.Combine(folder, nameWithoutExt + ".jpg");

                // On success the JPEG path is returned and its size logged. On failure execution
                // falls through and the original path is returned.
                if (ExtractLargestEmbeddedJpegFromFile(rawFilePath, jpegFilePath))
                {
                    long size = new FileInfo(jpegFilePath).Length;
                    BaseCameraDevice.Log.Info($"Extracted embedded JPEG ({size} bytes) from RAW file {rawFilePath} to {jpegFilePath}");
                    return jpegFilePath;
                }
            }
        }
        catch (Exception ex)
        {
            // An exception, such as an IO error during the copy or extraction, is logged as a
            // warning, and the original path is returned instead of the error propagating.
            BaseCameraDevice.Log.Warn($"EnsureJpegForPhotobooth check encountered an issue: {ex.Message}");
        }

        return sourceFilePath;
    }
}
