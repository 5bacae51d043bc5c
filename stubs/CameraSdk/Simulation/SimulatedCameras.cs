// Stand-in support, not a vendor SDK: the simulated cameras behind every SDK stand-in of this
// assembly (EDSDKLib, CameraControl.Devices, PortableDeviceLib).
//
// Which cameras are attached comes from the environment variable CAMERA_SIM:
//   entries separated by ';' (or new lines), each entry  maker|model|serial
//   maker is Canon, Nikon or Sony (any case); an entry without a serial gets "SIM<n>".
//   e.g. CAMERA_SIM="Canon|Canon EOS R6|CN001;Nikon|Nikon Z 6|NK001;Sony|ILCE-7M3|SN001"
// Unset or empty: no camera is attached.
// CAMERA_SIM="@/path/to/file" reads the same format from that file and reads it again every 300 ms:
// deleting a line unplugs that camera, adding one plugs it in.
// A test can also call SimulatedCameras.Plug(maker, model, serial) and SimulatedCameras.Unplug(serial).
// An unplug reaches the drivers through what they subscribe: the EDSDK state callback (Shutdown) for
// Canon, CameraDisconnected and IsConnected == false for Nikon and Sony.
//
// Each live-view frame and each capture is a JPEG drawn at that moment with System.Drawing (model,
// serial, time and a counter); a RAW capture is that JPEG inside a little-endian TIFF container.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CameraSdk.Simulation
{
    public static class SimulatedCameras
    {
        public const string SettingName = "CAMERA_SIM";

        private static readonly object Gate = new object();
        private static readonly List<SimCamera> Attached = new List<SimCamera>();
        private static string _lastSetting;
        private static Timer _filePoll;

        /// <summary>Cameras attached now, optionally of one maker.</summary>
        public static IReadOnlyList<SimCamera> List(string maker = null)
        {
            Refresh();
            lock (Gate)
            {
                return Attached.Where(c => maker == null || c.Maker.Equals(maker, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public static SimCamera Find(string serial)
        {
            Refresh();
            lock (Gate)
            {
                return Attached.FirstOrDefault(c => string.Equals(c.Serial, serial?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public static SimCamera Plug(string maker, string model, string serial)
        {
            Refresh();
            lock (Gate)
            {
                var existing = Attached.FirstOrDefault(c => string.Equals(c.Serial, serial, StringComparison.OrdinalIgnoreCase));
                if (existing != null) return existing;
                var cam = new SimCamera(NormalizeMaker(maker), model, serial);
                Attached.Add(cam);
                return cam;
            }
        }

        public static bool Unplug(string serial)
        {
            SimCamera cam;
            lock (Gate)
            {
                cam = Attached.FirstOrDefault(c => string.Equals(c.Serial, serial, StringComparison.OrdinalIgnoreCase));
                if (cam == null) return false;
                Attached.Remove(cam);
            }
            cam.Detach();
            return true;
        }

        /// <summary>Applies the setting when its text changed since the last look.</summary>
        private static void Refresh()
        {
            string text = ReadSetting();
            List<string[]> wanted;
            lock (Gate)
            {
                if (text == _lastSetting) return;
                _lastSetting = text;
                wanted = Parse(text);
            }
            var serials = new HashSet<string>(wanted.Select(w => w[2]), StringComparer.OrdinalIgnoreCase);
            foreach (var cam in List().Where(c => !serials.Contains(c.Serial)).ToList()) Unplug(cam.Serial);
            foreach (var w in wanted) Plug(w[0], w[1], w[2]);
        }

        private static string ReadSetting()
        {
            string value = Environment.GetEnvironmentVariable(SettingName) ?? "";
            if (!value.StartsWith("@")) return value;
            string path = value.Substring(1).Trim();
            lock (Gate)
            {
                if (_filePoll == null) _filePoll = new Timer(_ => Refresh(), null, 300, 300);
            }
            try { return File.Exists(path) ? File.ReadAllText(path) : ""; } catch (IOException) { return _lastSetting ?? ""; }
        }

        private static List<string[]> Parse(string text)
        {
            var result = new List<string[]>();
            foreach (var entry in text.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = entry.Split('|').Select(x => x.Trim()).ToArray();
                if (f.Length < 2 || f[0].Length == 0 || f[1].Length == 0) continue;
                result.Add(new[] { f[0], f[1], f.Length > 2 && f[2].Length > 0 ? f[2] : "SIM" + (result.Count + 1) });
            }
            return result;
        }

        private static string NormalizeMaker(string maker)
        {
            foreach (var known in new[] { "Canon", "Nikon", "Sony" })
            {
                if (maker.IndexOf(known, StringComparison.OrdinalIgnoreCase) >= 0) return known;
            }
            return maker;
        }
    }

    public sealed class SimCamera
    {
        /// <summary>libgdiplus (System.Drawing under Mono) is not safe to draw text from several threads at once.</summary>
        private static readonly object RenderGate = new object();
        private int _frames;
        private int _shots;

        public SimCamera(string maker, string model, string serial)
        {
            Maker = maker;
            Model = model;
            Serial = serial;
        }

        public string Maker { get; }
        public string Model { get; }
        public string Serial { get; }
        public int Battery { get; set; } = 87;
        public bool IsAttached { get; private set; } = true;

        /// <summary>Raised once, on a thread-pool thread, as a hardware notice arrives after the unplug.</summary>
        public event EventHandler Unplugged;

        /// <summary>Number of the next shot, 1 for the first.</summary>
        public int NextShotNumber => Volatile.Read(ref _shots) + 1;

        internal void Detach()
        {
            IsAttached = false;
            Task.Run(() => Unplugged?.Invoke(this, EventArgs.Empty));
        }

        public byte[] RenderLiveViewFrame()
        {
            return Render(640, 424, "LIVE VIEW  frame " + Interlocked.Increment(ref _frames));
        }

        /// <summary>A JPEG, or with raw the same JPEG inside a TIFF container (as RAW files carry their preview).</summary>
        public byte[] RenderCapture(bool raw)
        {
            byte[] jpeg = Render(1600, 1064, "CAPTURE  shot " + Interlocked.Increment(ref _shots));
            if (!raw) return jpeg;
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 }, 0, 8);
            ms.Write(new byte[1024], 0, 1024);
            ms.Write(jpeg, 0, jpeg.Length);
            ms.Write(new byte[1024], 0, 1024);
            return ms.ToArray();
        }

        private byte[] Render(int width, int height, string line)
        {
            lock (RenderGate)
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, height / 14f, GraphicsUnit.Pixel))
            {
                int hue = Maker == "Canon" ? 0 : Maker == "Nikon" ? 1 : 2;
                g.Clear(Color.FromArgb(hue == 0 ? 120 : 30, hue == 1 ? 110 : 30, hue == 2 ? 140 : 40));
                // A grid that moves with the counters, so consecutive images differ visibly.
                int shift = (_frames * 7 + _shots * 31) % 80;
                using (var pen = new Pen(Color.FromArgb(200, 220, 220, 220), 3))
                {
                    for (int x = -80 + shift; x < width; x += 80) g.DrawLine(pen, x, 0, x + height / 3, height);
                    for (int y = shift / 2; y < height; y += 60) g.DrawLine(pen, 0, y, width, y);
                }
                g.DrawString($"{Maker} {Model}\nserial {Serial}\n{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\n{line}", font, Brushes.White, width / 20f, height / 8f);
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
