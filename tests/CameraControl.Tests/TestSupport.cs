using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Xunit;

// The in-process manager, the program's sessions and the verify switches share fixed ports, the
// shared-memory file and the simulated cameras of this process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraControl.Tests;

/// <summary>A folder under the temp directory, deleted on dispose.</summary>
public sealed class TempFolder : IDisposable
{
    public TempFolder()
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        Directory.CreateDirectory(Path);
    }

    public string Path { get; }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        for (int i = 0; i < 5; i++)
        {
            try { if (Directory.Exists(Path)) Directory.Delete(Path, true); return; }
            catch (IOException) { Thread.Sleep(200); }
            catch (UnauthorizedAccessException) { Thread.Sleep(200); }
        }
    }
}

public static class Wait
{
    /// <summary>Polls until the value satisfies the check or the deadline passes; fails with what was awaited.</summary>
    public static T Until<T>(Func<T> read, Func<T, bool> ok, string what, int timeoutMs = 10000)
    {
        var sw = Stopwatch.StartNew();
        T value = read();
        while (!ok(value))
        {
            if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException($"Timed out after {timeoutMs} ms waiting for {what}");
            Thread.Sleep(25);
            value = read();
        }
        return value;
    }
}

public static class Jpeg
{
    public static bool Starts(byte[] data) => data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;

    public static bool IsFile(string path) => System.IO.File.Exists(path) && Starts(ReadShared(path));

    /// <summary>Reads a file another process or thread may still hold open.</summary>
    public static byte[] ReadShared(string path)
    {
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        var ms = new MemoryStream();
        fs.CopyTo(ms);
        return ms.ToArray();
    }
}

public static class JsonExt
{
    public static string Str(this JsonElement e, string name) =>
        e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;

    public static JsonElement Data(this JsonElement e) => e.GetProperty("data");

    public static bool Success(this JsonElement e) => e.GetProperty("success").GetBoolean();
}

/// <summary>
/// The program run under Mono as its host runs it: one JSON command a line on stdin, every response
/// and event collected line by line from stdout. The display is inherited from the test run (Xvfb);
/// TMPDIR points to a private folder so its shared-memory file and capture files stay there.
/// </summary>
public sealed class ProgramProcess : IDisposable
{
    private readonly Process _process;
    private readonly StreamWriter _stdin;
    private readonly List<string> _lines = new();
    private readonly StringBuilder _stderr = new();
    private readonly Thread _reader;

    public static string ExePath =>
        typeof(ProgramProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramExe").Value;

    /// <param name="cameraSim">the CAMERA_SIM setting for the program; null: no camera attached</param>
    public ProgramProcess(string tempDir, string? cameraSim, string? argument = null)
    {
        var psi = new ProcessStartInfo("mono", $"\"{ExePath}\"" + (argument == null ? "" : " " + argument))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = new UTF8Encoding(false),
            WorkingDirectory = tempDir,
        };
        psi.EnvironmentVariables.Remove("CAMERA_SIM");
        if (cameraSim != null) psi.EnvironmentVariables["CAMERA_SIM"] = cameraSim;
        psi.EnvironmentVariables["TMPDIR"] = tempDir;
        _process = Process.Start(psi)!;
        // A writer of our own: no byte-order mark in front of the first command.
        _stdin = new StreamWriter(_process.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_stderr) _stderr.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        _reader = new Thread(() =>
        {
            string? line;
            while ((line = _process.StandardOutput.ReadLine()) != null)
            {
                lock (_lines) { _lines.Add(line); Monitor.PulseAll(_lines); }
            }
            lock (_lines) Monitor.PulseAll(_lines);
        }) { IsBackground = true };
        _reader.Start();
    }

    public Process Process => _process;

    public int LineCount { get { lock (_lines) return _lines.Count; } }

    public string Stderr { get { lock (_stderr) return _stderr.ToString(); } }

    public void SendLine(string line) => _stdin.WriteLine(line);

    /// <summary>The first stdout line from index <paramref name="from"/> on that parses as JSON and matches.</summary>
    public JsonElement WaitForLine(Func<JsonElement, bool> match, int from, string what, int timeoutMs = 20000)
    {
        var sw = Stopwatch.StartNew();
        int i = from;
        lock (_lines)
        {
            while (true)
            {
                for (; i < _lines.Count; i++)
                {
                    JsonElement e;
                    try { e = JsonDocument.Parse(_lines[i]).RootElement; } catch (JsonException) { continue; }
                    if (match(e)) return e;
                }
                long left = timeoutMs - sw.ElapsedMilliseconds;
                if (left <= 0 || (_process.HasExited && !_reader.IsAlive && i >= _lines.Count))
                    throw new TimeoutException($"No {what} within {timeoutMs} ms. Last output:\n{string.Join("\n", _lines.Skip(Math.Max(0, _lines.Count - 5)).Select(l => l.Length > 300 ? l.Substring(0, 300) : l))}\nstderr:\n{Stderr}");
                Monitor.Wait(_lines, (int)Math.Min(left, 250));
            }
        }
    }

    /// <summary>Sends one command line and returns the next response line (events are skipped).</summary>
    public JsonElement Send(string json, int timeoutMs = 20000)
    {
        int from = LineCount;
        SendLine(json);
        return WaitForLine(e => e.ValueKind == JsonValueKind.Object && e.Str("type") == "response", from, "response to " + json, timeoutMs);
    }

    public static bool IsEvent(JsonElement e, string name, string? cameraId = null) =>
        e.ValueKind == JsonValueKind.Object && e.Str("type") == "event" && e.Str("event") == name &&
        (cameraId == null || e.Str("camera_id") == cameraId);

    public bool WaitForExit(int timeoutMs)
    {
        if (!_process.WaitForExit(timeoutMs)) return false;
        _process.WaitForExit(); // drains the redirected streams
        _reader.Join(5000);
        return true;
    }

    public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

    public void Dispose()
    {
        try
        {
            if (!_process.HasExited)
            {
                try { SendLine("{\"command\":\"exit\"}"); } catch (IOException) { }
                if (!_process.WaitForExit(5000)) _process.Kill();
                _process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException) { }
        try { _stdin.Dispose(); } catch (IOException) { }
        _process.Dispose();
    }
}

public static class Mjpeg
{
    /// <summary>
    /// Opens the multipart stream at the URL and returns the response content type and the first
    /// part's JPEG bytes (read by its Content-Length).
    /// </summary>
    public static async Task<(string ContentType, byte[] Frame)> ReadFirstFrameAsync(string url, int timeoutMs = 10000)
    {
        using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMilliseconds(timeoutMs) };
        var work = Task.Run(async () =>
        {
            using var resp = await http.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
            resp.EnsureSuccessStatusCode();
            string contentType = resp.Content.Headers.ContentType?.ToString() ?? "";
            using var stream = await resp.Content.ReadAsStreamAsync();
            var header = new List<byte>();
            while (!EndsWithBlankLine(header))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException("stream ended inside a part header");
                header.Add((byte)b);
            }
            string text = Encoding.ASCII.GetString(header.ToArray());
            Assert.Contains("--frame", text);
            Assert.Contains("Content-Type: image/jpeg", text);
            var lengthLine = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Single(l => l.StartsWith("Content-Length:"));
            int length = int.Parse(lengthLine.Substring("Content-Length:".Length).Trim());
            var frame = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = await stream.ReadAsync(frame, read, length - read);
                if (n <= 0) throw new EndOfStreamException("stream ended inside a frame");
                read += n;
            }
            return (contentType, frame);
        });
        if (await Task.WhenAny(work, Task.Delay(timeoutMs)) != work)
        {
            http.CancelPendingRequests();
            throw new TimeoutException("No MJPEG frame from " + url + " within " + timeoutMs + " ms");
        }
        return await work;
    }

    private static bool EndsWithBlankLine(List<byte> b) =>
        b.Count >= 4 && b[b.Count - 4] == '\r' && b[b.Count - 3] == '\n' && b[b.Count - 2] == '\r' && b[b.Count - 1] == '\n' &&
        Encoding.ASCII.GetString(b.ToArray()).Contains("Content-Length");
}
