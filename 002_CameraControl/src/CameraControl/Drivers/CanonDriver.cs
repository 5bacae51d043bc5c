/*
 * Drives cameras through the EDSDK library and sends every SDK call to one background STA thread
 * that runs a Windows Forms message loop. Static members start that thread, initialize the SDK and
 * list attached cameras, making one driver for each camera whose session opens. Each driver offers
 * live view frames, property reads and writes through code-to-text tables, lens focus, capture,
 * keepalive and diagnostics. Capture is split between the caller and SDK callbacks: the caller
 * presses the shutter and pumps SDK events, an object event queues a download onto the camera
 * thread, and that download completes a shared task completion source the caller awaits.
 * Keepalive, discovery or a shutdown state event can each find the camera gone; they then clear
 * the connected flags, close the session and raise Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EDSDKLib;
using CameraControl.Core;
using CameraControl.Streaming;
using CameraControl.Devices;

namespace CameraControl.Drivers
{
    /// <summary>
    /// Wraps one camera reference found during discovery. The instance owns that handle from a
    /// successful session open until CloseSessionInternal releases it and sets it to zero. The
    /// constructor is private, so instances come only from DiscoverCameras. Most members pass their
    /// SDK work through Execute so that it runs on the shared camera thread.
    /// </summary>
    public class CanonDriver : ICameraDriver, IDisposable
    {
        /// <summary>
        /// Signals that a newly started camera thread has stored its synchronization context. As an
        /// auto-reset event, each Set releases a single WaitOne, so each thread start pairs with
        /// one wait.
        /// </summary>
        private static readonly AutoResetEvent _threadStartedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards thread creation and SDK initialization. Monitor locks are reentrant, so
        /// EnsureStaAndSdkInitialized can hold this lock while ExecuteStatic reaches
        /// EnsureThreadOnly, which may take it again on the same thread.
        /// </summary>
        private static readonly object _sdkLock = new object();
        /// <summary>
        /// Becomes true only on the camera thread, after EdsInitializeSDK returns OK. A failed
        /// initialization leaves it false, so the next EnsureStaAndSdkInitialized call tries again.
        /// </summary>
        private static bool _sdkInitialized = false;

        /// <summary>
        /// The capture retry loop and KeepAlive both treat this code like EDS_ERR_DEVICE_BUSY, as a
        /// passing state rather than a failure.
        /// </summary>
        private const uint ErrObjectNotReady = 0xA102;

        /// <summary>
        /// Imported straight from EDSDK.dll with no parameters. Every call site ignores its uint
        /// result and wraps it in try/catch together with Application.DoEvents, to pump pending SDK
        /// callbacks on the camera thread.
        /// </summary>
        [DllImport("EDSDK.dll", EntryPoint = "EdsGetEvent")]
        private static extern uint EdsGetEvent();

        /// <summary>
        /// Maps raw ISO property codes to display text. SetProperty searches it by value, while
        /// GetProperty and GetPropertyChoices search it by key, so any text added here becomes both
        /// readable and settable.
        /// </summary>
        static readonly Dictionary<uint, string> IsoMap = new Dictionary<uint, string>
        {
            { 0x00000000, "Auto" },
            { 0x00000028, "6" },
            { 0x00000030, "12" },
            { 0x00000038, "25" },
            { 0x00000040, "50" },
            { 0x00000048, "100" },
            { 0x0000004b, "125" },
            { 0x0000004d, "160" },
            { 0x00000050, "200" },
            { 0x00000053, "250" },
            { 0x00000055, "320" },
            { 0x00000058, "400" },
            { 0x0000005b, "500" },
            { 0x0000005d, "640" },
            { 0x00000060, "800" },
            { 0x00000063, "1000" },
            { 0x00000065, "1250" },
            { 0x00000068, "1600" },
            { 0x0000006b, "2000" },
            { 0x0000006d, "2500" },
            { 0x00000070, "3200" },
            { 0x00000073, "4000" },
            { 0x00000075, "5000" },
            { 0x00000078, "6400" },
            { 0x0000007b, "8000" },
            { 0x0000007d, "10000" },
            { 0x00000080, "12800" },
            { 0x00000083, "16000" },
            { 0x00000085, "20000" },
            { 0x00000088, "25600" },
            { 0x0000008b, "32000" },
            { 0x0000008d, "40000" },
            { 0x00000090, "51200" },
            { 0x00000093, "64000" },
            { 0x00000095, "80000" },
            { 0x00000098, "102400" },
            { 0x000000a0, "204800" },
            { 0x000000a8, "409600" },
            { 0x000000b0, "819200" }
        };

        /// <summary>
        /// Maps aperture codes to text. Some strings repeat: "1.2" for both 0x0C and 0x0D, and
        /// "Auto" for 0x00 and 0xFF. SetProperty writes the first matching entry the dictionary
        /// enumerates, and GetPropertyChoices removes the repeats with Distinct.
        /// </summary>
        static readonly Dictionary<uint, string> AvMap = new Dictionary<uint, string>
        {
            { 0x00, "Auto" },
            { 0x08, "1.0" },
            { 0x0B, "1.1" },
            { 0x0C, "1.2" },
            { 0x0D, "1.2" },
            { 0x10, "1.4" },
            { 0x13, "1.6" },
            { 0x14, "1.8" },
            { 0x15, "1.8" },
            { 0x18, "2.0" },
            { 0x1B, "2.2" },
            { 0x1C, "2.5" },
            { 0x1D, "2.5" },
            { 0x20, "2.8" },
            { 0x23, "3.2" },
            { 0x80, "3.3" },
            { 0x85, "3.4" },
            { 0x24, "3.5" },
            { 0x25, "3.5" },
            { 0x28, "4.0" },
            { 0x2B, "4.5" },
            { 0x2C, "4.5" },
            { 0x2D, "5.0" },
            { 0x30, "5.6" },
            { 0x33, "6.3" },
            { 0x34, "6.7" },
            { 0x35, "7.1" },
            { 0x38, "8.0" },
            { 0x3B, "9.0" },
            { 0x3C, "9.5" },
            { 0x3D, "10" },
            { 0x40, "11" },
            { 0x43, "13" },
            { 0x44, "13" },
            { 0x45, "14" },
            { 0x48, "16" },
            { 0x4B, "18" },
            { 0x4C, "19" },
            { 0x4D, "20" },
            { 0x50, "22" },
            { 0x53, "25" },
            { 0x54, "27" },
            { 0x55, "29" },
            { 0x58, "32" },
            { 0x5B, "36" },
            { 0x5C, "38" },
            { 0x5D, "40" },
            { 0x60, "45" },
            { 0x63, "51" },
            { 0x64, "54" },
            { 0x65, "57" },
            { 0x68, "64" },
            { 0x6B, "72" },
            { 0x6C, "76" },
            { 0x6D, "80" },
            { 0x70, "91" },
            { 0xFF, "Auto" }
        };

        /// <summary>
        /// Maps shutter speed codes to text. Whole seconds and longer are plain numbers such as
        /// "30", and shorter times are fractions such as "1/125"; callers must pass the exact
        /// string to set one. SetProperty never writes the "Auto" entry, and GetPropertyChoices
        /// removes it.
        /// </summary>
        static readonly Dictionary<uint, string> TvMap = new Dictionary<uint, string>
        {
            { 0x00000004, "Auto" },
            { 0x0000000C, "Bulb" },
            { 0x00000010, "30" },
            { 0x00000013, "25" },
            { 0x00000014, "20" },
            { 0x00000015, "20" },
            { 0x00000018, "15" },
            { 0x0000001B, "13" },
            { 0x0000001C, "10" },
            { 0x0000001D, "10" },
            { 0x00000020, "8" },
            { 0x00000023, "6" },
            { 0x00000024, "6" },
            { 0x00000025, "5" },
            { 0x00000028, "4" },
            { 0x0000002B, "3.2" },
            { 0x0000002C, "3" },
            { 0x0000002D, "2.5" },
            { 0x00000030, "2" },
            { 0x00000033, "1.6" },
            { 0x00000034, "1.5" },
            { 0x00000035, "1.3" },
            { 0x00000038, "1" },
            { 0x0000003B, "0.8" },
            { 0x0000003C, "0.7" },
            { 0x0000003D, "0.6" },
            { 0x00000040, "0.5" },
            { 0x00000043, "0.4" },
            { 0x00000044, "0.3" },
            { 0x00000045, "0.3" },
            { 0x00000048, "1/4" },
            { 0x0000004B, "1/5" },
            { 0x0000004C, "1/6" },
            { 0x0000004D, "1/6" },
            { 0x00000050, "1/8" },
            { 0x00000053, "1/10" },
            { 0x00000054, "1/10" },
            { 0x00000055, "1/13" },
            { 0x00000058, "1/15" },
            { 0x0000005B, "1/20" },
            { 0x0000005C, "1/20" },
            { 0x0000005D, "1/25" },
            { 0x00000060, "1/30" },
            { 0x00000063, "1/40" },
            { 0x00000064, "1/45" },
            { 0x00000065, "1/50" },
            { 0x00000068, "1/60" },
            { 0x0000006B, "1/80" },
            { 0x0000006C, "1/90" },
            { 0x0000006D, "1/100" },
            { 0x00000070, "1/125" },
            { 0x00000073, "1/160" },
            { 0x00000074, "1/180" },
            { 0x00000075, "1/200" },
            { 0x00000078, "1/250" },
            { 0x0000007B, "1/320" },
            { 0x0000007C, "1/350" },
            { 0x0000007D, "1/400" },
            { 0x00000080, "1/500" },
            { 0x00000083, "1/640" },
            { 0x00000084, "1/750" },
            { 0x00000085, "1/800" },
            { 0x00000088, "1/1000" },
            { 0x0000008B, "1/1250" },
            { 0x0000008C, "1/1500" },
            { 0x0000008D, "1/1600" },
            { 0x00000090, "1/2000" },
            { 0x00000093, "1/2500" },
            { 0x00000094, "1/3000" },
            { 0x00000095, "1/3200" },
            { 0x00000098, "1/4000" },
            { 0x0000009B, "1/5000" },
            { 0x0000009C, "1/6000" },
            { 0x0000009D, "1/6400" },
            { 0x000000A0, "1/8000" },
            { 0x000000A3, "1/10000" },
            { 0x000000A4, "1/12000" },
            { 0x000000A5, "1/12800" },
            { 0x000000A8, "1/16000" },
            { 0x000000AB, "1/20000" },
            { 0x000000AC, "1/24000" },
            { 0x000000AD, "1/25600" },
            { 0x000000B0, "1/32000" },
            { 0x000000B3, "1/40000" },
            { 0x000000B4, "1/48000" },
            { 0x000000B5, "1/51200" },
            { 0x000000B8, "1/64000" }
        };

        /// <summary>
        /// Maps white balance codes to text. When a SetProperty write of one of these codes
        /// succeeds, the same code is also sent to PropID_Evf_WhiteBalance.
        /// </summary>
        static readonly Dictionary<uint, string> WbMap = new Dictionary<uint, string>
        {
            { 0x00000000, "Auto" },
            { 0x00000001, "Daylight" },
            { 0x00000002, "Cloudy" },
            { 0x00000003, "Tungsten" },
            { 0x00000004, "Fluorescent" },
            { 0x00000005, "Flash" },
            { 0x00000006, "Custom" },
            { 0x00000008, "Shade" },
            { 0x00000009, "ColorTemp" }
        };

        /// <summary>
        /// Maps mode codes for reads of both PropID_AEModeSelect and PropID_AEMode. GetCapabilities
        /// compares the resulting text with "M", "Tv" and "Av" to decide whether shutter speed and
        /// aperture are writable, so renaming those entries changes that logic.
        /// </summary>
        static readonly Dictionary<uint, string> AeModeMap = new Dictionary<uint, string>
        {
            { 0x00, "P" },
            { 0x01, "Tv" },
            { 0x02, "Av" },
            { 0x03, "M" },
            { 0x37, "Fv" },
            { 0x04, "Bulb" },
            { 0x05, "A-DEP" },
            { 0x06, "DEP" },
            { 0x07, "C1" },
            { 0x08, "Lock" },
            { 0x09, "GreenMode" },
            { 0x0A, "Night Portrait" },
            { 0x0B, "Sports" },
            { 0x0C, "Portrait" },
            { 0x0D, "Landscape" },
            { 0x0E, "Close-up" },
            { 0x0F, "No Strobo" },
            { 0x10, "C2" },
            { 0x11, "C3" },
            { 0x13, "Creative Auto" },
            { 0x14, "Movies" },
            { 0x15, "Photo In Movie" },
            { 0x16, "Scene Intelligent Auto" },
            { 0x17, "Handheld Night Scene" },
            { 0x18, "HDR Backlight Control" },
            { 0x19, "SCN" },
            { 0x1A, "Kids" },
            { 0x1B, "Food" },
            { 0x1C, "Candlelight" },
            { 0x1D, "Creative filters" },
            { 0x1E, "Grainy B/W" },
            { 0x1F, "Soft focus" },
            { 0x20, "Toy camera effect" },
            { 0x21, "Fish-eye effect" },
            { 0x22, "Water painting effect" },
            { 0x23, "Miniature effect" },
            { 0x24, "HDR art standard" },
            { 0x25, "HDR art vivid" },
            { 0x26, "HDR art bold" },
            { 0x27, "HDR art embossed" },
            { 0x28, "Dream" },
            { 0x29, "Old Movies" },
            { 0x2A, "Memory" },
            { 0x2B, "Dramatic B&W" },
            { 0x2C, "Miniature effect movie" },
            { 0x2D, "Panning" },
            { 0x2E, "Group Photo" },
            { 0x31, "HDR Movie" },
            { 0x32, "Self Portrait" },
            { 0x33, "Plus Movie Auto" },
            { 0x34, "Smooth skin" },
            { 0x35, "Panorama" },
            { 0x36, "Silent Mode" },
            { 0x38, "Art bold effect" },
            { 0x39, "Fireworks" },
            { 0x3A, "Star portrait" },
            { 0x3B, "Star nightscape" },
            { 0x3C, "Star trails" },
            { 0x3D, "Star time-lapse movie" },
            { 0x3E, "Background blur" }
        };

        /// <summary>
        /// Maps drive mode codes to text. GetProperty shows an unknown code read back from the
        /// camera as "Single shooting".
        /// </summary>
        static readonly Dictionary<uint, string> DriveModeMap = new Dictionary<uint, string>
        {
            { 0x00000000, "Single shooting" },
            { 0x00000001, "Medium speed continuous" },
            { 0x00000004, "High speed continuous" },
            { 0x00000005, "Low speed continuous" },
            { 0x00000006, "Single Silent(Soft) shooting" },
            { 0x00000007, "Self-timer:Continuous" },
            { 0x00000010, "Self-timer:10 sec" },
            { 0x00000011, "Self-timer:2 sec" },
            { 0x00000012, "High speed continuous +" },
            { 0x00000013, "Silent single shooting" },
            { 0x00000014, "Silent(Soft) contin shooting" },
            { 0x00000015, "Silent HS continuous" },
            { 0x00000016, "Silent(Soft) LS continuous" },
        };

        /// <summary>
        /// Maps metering codes to text. GetProperty reports an unknown code as "Evaluative
        /// metering".
        /// </summary>
        static readonly Dictionary<uint, string> MeteringModeMap = new Dictionary<uint, string>
        {
            { 0x00000001, "Spot metering" },
            { 0x00000003, "Evaluative metering" },
            { 0x00000004, "Partial metering" },
            { 0x00000005, "Center-weighted average" },
        };

        /// <summary>
        /// Maps AF mode codes to text. GetProperty reports an unknown code as "One-Shot AF".
        /// </summary>
        static readonly Dictionary<uint, string> AfModeMap = new Dictionary<uint, string>
        {
            { 0x00000000, "One-Shot AF" },
            { 0x00000001, "AI Servo AF" },
            { 0x00000002, "AI Focus AF" },
            { 0x00000003, "Manual Focus" },
        };

        /// <summary>
        /// Lists both positive and negative exposure compensation steps. Text passed to SetProperty
        /// must match an entry exactly, apart from case, including sign and spacing such as "+1
        /// 1/3" or "-2/3". GetProperty reads unknown codes back as "0".
        /// </summary>
        static readonly Dictionary<uint, string> ExposureCompMap = new Dictionary<uint, string>
        {
            { 0x28, "+5" },
            { 0x25, "+4 2/3" }, { 0x24, "+4 1/2" }, { 0x23, "+4 1/3" },
            { 0x20, "+4" },
            { 0x1d, "+3 2/3" }, { 0x1C, "+3 1/2" }, { 0x1B, "+3 1/3" },
            { 0x18, "+3" },
            { 0x15, "+2 2/3" }, { 0x14, "+2 1/2" }, { 0x13, "+2 1/3" },
            { 0x10, "+2" },
            { 0x0d, "+1 2/3" }, { 0x0C, "+1 1/2" }, { 0x0B, "+1 1/3" },
            { 0x08, "+1" },
            { 0x05, "+2/3" }, { 0x04, "+1/2" }, { 0x03, "+1/3" },
            { 0x00, "0" },
            { 0xfd, "-1/3" }, { 0xfc, "-1/2" }, { 0xfb, "-2/3" },
            { 0xf8, "-1" },
            { 0xf5, "-1 1/3" }, { 0xf4, "-1 1/2" }, { 0xf3, "-1 2/3" },
            { 0xf0, "-2" },
            { 0xed, "-2 1/3" }, { 0xec, "-2 1/2" }, { 0xeb, "-2 2/3" },
            { 0xe8, "-3" },
            { 0xe5, "-3 1/3" }, { 0xe4, "-3 1/2" }, { 0xe3, "-3 2/3" },
            { 0xe0, "-4" },
            { 0xdd, "-4 1/3" }, { 0xdc, "-4 1/2" }, { 0xdb, "-4 2/3" },
            { 0xd8, "-5" },
        };

        /// <summary>
        /// Maps image quality codes to text. GetProperty reads unknown codes back as "Large Fine
        /// Jpeg". SetProperty matches the whole string ignoring case, so "raw + large fine jpeg"
        /// selects the same code as the listed text.
        /// </summary>
        static readonly Dictionary<uint, string> ImageQualityMap = new Dictionary<uint, string>
        {
            { 0x0010FF0F, "Large Jpeg" },
            { 0x0110FF0F, "Middle Jpeg" },
            { 0x0510FF0F, "Middle1 Jpeg" },
            { 0x0513FF0F, "Middle1 Fine Jpeg" },
            { 0x0512FF0F, "Middle1 Normal Jpeg" },
            { 0x0610FF0F, "Middle2 Jpeg" },
            { 0x0613FF0F, "Middle2 Fine Jpeg" },
            { 0x0612FF0F, "Middle2 Normal Jpeg" },
            { 0x0210FF0F, "Small Jpeg" },
            { 0x0E10FF0F, "Small1 Jpeg" },
            { 0x0F10FF0F, "Small2 Jpeg" },
            { 0x0013FF0F, "Large Fine Jpeg" },
            { 0x0012FF0F, "Large Normal Jpeg" },
            { 0x0113FF0F, "Middle Fine Jpeg" },
            { 0x0112FF0F, "Middle Normal Jpeg" },
            { 0x0213FF0F, "Small Fine Jpeg" },
            { 0x0212FF0F, "Small Normal Jpeg" },
            { 0x0E13FF0F, "Small1 Fine Jpeg" },
            { 0x0E12FF0F, "Small1 Normal Jpeg" },
            { 0x0F13FF0F, "Small2 Fine Jpeg" },
            { 0x1013FF0F, "Small3 Fine Jpeg" },
            { 0x0064FF0F, "RAW" },
            { 0x00640013, "RAW + Large Fine Jpeg" },
            { 0x00640012, "RAW + Large Normal Jpeg" },
            { 0x00640113, "RAW + Middle Fine Jpeg" },
            { 0x00640112, "RAW + Middle Normal Jpeg" },
            { 0x00640213, "RAW + Small Fine Jpeg" },
            { 0x00640212, "RAW + Small Normal Jpeg" },
            { 0x00640E13, "RAW + Small1 Fine Jpeg" },
            { 0x00640E12, "RAW + Small1 Normal Jpeg" },
            { 0x00640F13, "RAW + Small2 Jpeg" },
            { 0x00641013, "RAW + Small3 Jpeg" },
            { 0x00640010, "RAW + Large Jpeg" },
            { 0x00640110, "RAW + Middle Jpeg" },
            { 0x00640510, "RAW + Middle1 Jpeg" },
            { 0x00640513, "RAW + Middle1 Fine Jpeg" },
            { 0x00640512, "RAW + Middle1 Normal Jpeg" },
            { 0x00640610, "RAW + Middle2 Jpeg" },
            { 0x00640613, "RAW + Middle2 Fine Jpeg" },
            { 0x00640612, "RAW + Middle2 Normal Jpeg" },
            { 0x00640210, "RAW + Small Jpeg" },
            { 0x00640E10, "RAW + Small1 Jpeg" },
            { 0x00640F10, "RAW + Small2 Jpeg" },
            { 0x0164FF0F, "MRAW" },
            { 0x01640013, "MRAW + Large Fine Jpeg" },
            { 0x01640012, "MRAW + Large Normal Jpeg" },
            { 0x01640113, "MRAW + Middle Fine Jpeg" },
            { 0x01640112, "MRAW + Middle Normal Jpeg" },
            { 0x01640213, "MRAW + Small Fine Jpeg" },
            { 0x01640212, "MRAW + Small Normal Jpeg" },
            { 0x01640E13, "MRAW + Small1 Fine Jpeg" },
            { 0x01640E12, "MRAW + Small1 Normal Jpeg" },
            { 0x01640F13, "MRAW + Small2 Jpeg" },
            { 0x01641013, "MRAW + Small3 Jpeg" },
            { 0x01640010, "MRAW + Large Jpeg" },
            { 0x01640510, "MRAW + Middle1 Jpeg" },
            { 0x01640513, "MRAW + Middle1 Fine Jpeg" },
            { 0x01640512, "MRAW + Middle1 Normal Jpeg" },
            { 0x01640610, "MRAW + Middle2 Jpeg" },
            { 0x01640613, "MRAW + Middle2 Fine Jpeg" },
            { 0x01640612, "MRAW + Middle2 Normal Jpeg" },
            { 0x01640210, "MRAW + Small Jpeg" },
            { 0x0264FF0F, "SRAW" },
            { 0x02640013, "SRAW + Large Fine Jpeg" },
            { 0x02640012, "SRAW + Large Normal Jpeg" },
            { 0x02640113, "SRAW + Middle Fine Jpeg" },
            { 0x02640112, "SRAW + Middle Normal Jpeg" },
            { 0x02640213, "SRAW + Small Fine Jpeg" },
            { 0x02640212, "SRAW + Small Normal Jpeg" },
            { 0x02640E13, "SRAW + Small1 Fine Jpeg" },
            { 0x02640E12, "SRAW + Small1 Normal Jpeg" },
            { 0x02640F13, "SRAW + Small2 Jpeg" },
            { 0x02641013, "SRAW + Small3 Jpeg" },
            { 0x02640010, "SRAW + Large Jpeg" },
            { 0x02640510, "SRAW + Middle1 Jpeg" },
            { 0x02640513, "SRAW + Middle1 Fine Jpeg" },
            { 0x02640512, "SRAW + Middle1 Normal Jpeg" },
            { 0x02640610, "SRAW + Middle2 Jpeg" },
            { 0x02640613, "SRAW + Middle2 Fine Jpeg" },
            { 0x02640612, "SRAW + Middle2 Normal Jpeg" },
            { 0x02640210, "SRAW + Small Jpeg" },
            { 0x0063FF0F, "CRAW" },
            { 0x00630010, "CRAW + Large Jpeg" },
            { 0x00630013, "CRAW + Large Fine Jpeg" },
            { 0x00630012, "CRAW + Large Normal Jpeg" },
        };

        /// <summary>
        /// Maps picture style codes to text. GetProperty reads unknown codes back as "Standard".
        /// </summary>
        static readonly Dictionary<uint, string> PictureStyleMap = new Dictionary<uint, string>
        {
            { 0x0081, "Standard" },
            { 0x0082, "Portrait" },
            { 0x0083, "Landscape" },
            { 0x0084, "Neutral" },
            { 0x0085, "Faithful" },
            { 0x0086, "Monochrome" },
            { 0x0087, "Auto" },
            { 0x0088, "FineDetail" },
            { 0x21, "User Def. 1" },
            { 0x22, "User Def. 2" },
            { 0x23, "User Def. 3" },
            { 0x41, "PC1" },
            { 0x42, "PC2" },
            { 0x43, "PC3" },
        };

        /// <summary>
        /// Maps aspect codes to text. GetProperty reads unknown codes back as "3:2". In
        /// SetProperty, an aspect string that matches nothing leaves nothing to write, and the call
        /// returns false.
        /// </summary>
        static readonly Dictionary<uint, string> AspectMap = new Dictionary<uint, string>
        {
            { 0, "3:2" },
            { 1, "1:1" },
            { 2, "4:3" },
            { 7, "16:9" },
            { 0xd, "1.6x Crop" },
        };

        /// <summary>
        /// The single thread on which every EDSDK call is made. It is made again whenever it is
        /// found null or no longer alive, and it is a background thread so it does not keep the
        /// process running.
        /// </summary>
        private static Thread _cameraThread;
        /// <summary>
        /// Windows Forms context of the camera thread: Send runs work there and blocks until it
        /// ends, while Post only queues it. The field stays null until a new thread stores it, and
        /// ExecuteStatic skips the work while it is null.
        /// </summary>
        private static System.Threading.SynchronizationContext _syncContext;

        /// <summary>
        /// Ensures the global STA thread and EDSDK initialization is performed once.
        /// </summary>
        public static void EnsureStaAndSdkInitialized()
        {
            // Starting the thread and initializing the SDK share one lock, so two callers at once
            // cannot both start a thread or both initialize.
            lock (_sdkLock)
            {
                if (_cameraThread == null || !_cameraThread.IsAlive)
                {
                    // The thread installs a Windows Forms context, publishes it, signals the
                    // waiter, and then calls Application.Run; that message loop is what runs
                    // delegates sent through _syncContext.
                    _cameraThread = new Thread(() =>
                    {
                        var winFormsContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
                        System.Threading.SynchronizationContext.SetSynchronizationContext(winFormsContext);
                        _syncContext = winFormsContext;
                        _threadStartedEvent.Set();
                        System.Windows.Forms.Application.Run();
                    })
                    { Name = "CanonEdsdkWinFormsStaThread", IsBackground = true };
                    // The apartment state must be set before Start. The SDK and the message loop
                    // then stay in this STA for the life of the thread.
                    _cameraThread.SetApartmentState(ApartmentState.STA);
                    _cameraThread.Start();
                    // Waits at most 5000 ms for the context to be published. If the wait times
                    // out, the code carries on and _syncContext may still be null.
                    _threadStartedEvent.WaitOne(5000);
                }

                if (!_sdkInitialized)
                {
                    // EdsInitializeSDK runs on the camera thread, the same thread as every later
                    // SDK call.
                    ExecuteStatic(() =>
                    {
                        if (EDSDK.EdsInitializeSDK() == EDSDK.EDS_ERR_OK)
                        {
                            _sdkInitialized = true;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs an action on the camera thread. If the caller is already on that thread the action
        /// runs inline, so camera-thread code can call Execute again without deadlocking. Otherwise
        /// it goes through Send, which blocks the caller until the action finishes.
        /// </summary>
        public static void ExecuteStatic(Action action)
        {
            EnsureThreadOnly();
            if (Thread.CurrentThread == _cameraThread)
            {
                action();
            }
            else
            {
                // While the context is still null the action is not run at all, and nothing
                // reports this.
                _syncContext?.Send(_ => action(), null);
            }
        }

        /// <summary>
        /// Uses the same routing as the Action overload and returns the function's result. With a
        /// null context the function is skipped and default(T) is returned, such as null, false or
        /// 0.
        /// </summary>
        public static T ExecuteStatic<T>(Func<T> func)
        {
            EnsureThreadOnly();
            if (Thread.CurrentThread == _cameraThread)
            {
                return func();
            }
            else
            {
                // The result is caught in a local because Send has no return value of its own.
                T result = default;
                _syncContext?.Send(_ => result = func(), null);
                return result;
            }
        }

        /// <summary>
        /// Restarts the camera thread with the same setup as EnsureStaAndSdkInitialized but without
        /// SDK initialization. It checks the thread both before and after taking the lock, so the
        /// usual case of a live thread takes no lock.
        /// </summary>
        private static void EnsureThreadOnly()
        {
            if (_cameraThread == null || !_cameraThread.IsAlive)
            {
                lock (_sdkLock)
                {
                    if (_cameraThread == null || !_cameraThread.IsAlive)
                    {
                        _cameraThread = new Thread(() =>
                        {
                            var winFormsContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
                            System.Threading.SynchronizationContext.SetSynchronizationContext(winFormsContext);
                            _syncContext = winFormsContext;
                            _threadStartedEvent.Set();
                            System.Windows.Forms.Application.Run();
                        })
                        { Name = "CanonEdsdkWinFormsStaThread", IsBackground = true };
                        _cameraThread.SetApartmentState(ApartmentState.STA);
                        _cameraThread.Start();
                        // A restarted thread does not run EdsInitializeSDK again here;
                        // _sdkInitialized keeps whatever value it had.
                        _threadStartedEvent.WaitOne(5000);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the cameras the SDK sees now and returns only newly made drivers whose session
        /// opened. A camera already served by a driver in existingDrivers that still answers is
        /// skipped and left out of the result, so the caller must keep its existing drivers
        /// alongside it. The whole listing runs as one delegate on the camera thread. Any exception
        /// is logged, and the drivers built so far are returned.
        /// </summary>
        public static List<CanonDriver> DiscoverCameras(ICollection<CanonDriver> existingDrivers)
        {
            EnsureStaAndSdkInitialized();
            return ExecuteStatic(() =>
            {
                var alive = new List<CanonDriver>();
                IntPtr cameraList = IntPtr.Zero;
                try
                {
                    // Pump COM / Canon events to register cameras that recently connected via USB
                    try
                    {
                        // Events are pumped before EdsGetCameraList, and any failure from the pump
                        // is swallowed so that listing still goes ahead.
                        EdsGetEvent();
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch { }

                    // A list error or a zero handle returns an empty list. The finally block still
                    // runs but has nothing to release.
                    uint err = EDSDK.EdsGetCameraList(out cameraList);
                    if (err != EDSDK.EDS_ERR_OK || cameraList == IntPtr.Zero)
                    {
                        return alive;
                    }

                    int childCount = 0;
                    err = EDSDK.EdsGetChildCount(cameraList, out childCount);
                    if (err != EDSDK.EDS_ERR_OK || childCount <= 0)
                    {
                        return alive;
                    }

                    for (int i = 0; i < childCount; i++)
                    {
                        IntPtr cameraRef = IntPtr.Zero;
                        // A child reference that is skipped, or not handed to a driver, is
                        // released inside this loop. References a driver adopts are released later
                        // by CloseSessionInternal.
                        err = EDSDK.EdsGetChildAtIndex(cameraList, i, out cameraRef);
                        if (err != EDSDK.EDS_ERR_OK || cameraRef == IntPtr.Zero)
                        {
                            continue;
                        }

                        err = EDSDK.EdsGetDeviceInfo(cameraRef, out EDSDK.EdsDeviceInfo deviceInfo);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            EDSDK.EdsRelease(cameraRef);
                            continue;
                        }

                        // The fallbacks keep the match key non-null. A missing port name becomes
                        // "canon_port_" plus the index, for example "canon_port_2", and a blank
                        // description becomes the fixed model text.
                        var portName = deviceInfo.szPortName ?? $"canon_port_{i}";
                        var model = !string.IsNullOrWhiteSpace(deviceInfo.szDeviceDescription)
                                    ? deviceInfo.szDeviceDescription.Trim()
                                    : "Canon EOS Camera";

                        // An existing connected driver matches on the same port and the same model
                        // name. If that driver still answers, the freshly enumerated reference is
                        // released and no duplicate driver is made. A driver that no longer
                        // answers is torn down, and a new one is built from the new reference.
                        var existing = existingDrivers.FirstOrDefault(d => d.IsConnected &&
                            (string.Equals(d.PortName, portName, StringComparison.OrdinalIgnoreCase) &&
                             string.Equals(d.Model, model, StringComparison.OrdinalIgnoreCase)));

                        // VerifyAliveInternal and ForceDisconnectInternal run here on the camera
                        // thread, so the old driver's Disconnected handlers are called on that
                        // thread as well.
                        if (existing != null)
                        {
                            if (existing.VerifyAliveInternal())
                            {
                                EDSDK.EdsRelease(cameraRef);
                                continue;
                            }
                            existing.ForceDisconnectInternal();
                        }

                        // The id joins the list index with the lower-cased model, with spaces
                        // turned into underscores: index 1 and model "Model X" give
                        // "canon_1_model_x". Because the id depends on list position, the same
                        // camera can get a different id on a later scan.
                        var cameraId = $"canon_{i}_{model.Replace(" ", "_").ToLowerInvariant()}";
                        var driver = new CanonDriver(cameraRef, cameraId, model, portName);

                        // OpenSessionInternal runs inline here, since this code is already on the
                        // camera thread. On failure it zeroes the driver's own handle, which
                        // leaves the local cameraRef as the only copy to release.
                        if (driver.OpenSessionInternal())
                        {
                            alive.Add(driver);
                        }
                        else
                        {
                            EDSDK.EdsRelease(cameraRef);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseCameraDevice.Log.Error("Error discovering Canon cameras via EDSDK", ex);
                }
                finally
                {
                    if (cameraList != IntPtr.Zero)
                    {
                        // The list handle is released on every path, including the early returns
                        // and exceptions.
                        EDSDK.EdsRelease(cameraList);
                    }
                }
                return alive;
            });
        }

        /// <summary>
        /// Native camera reference. Zero means there is no usable session, and almost every public
        /// method checks it together with _isConnected before touching the SDK.
        /// </summary>
        private IntPtr _camera = IntPtr.Zero;
        /// <summary>
        /// Battery percentage cached by UpdateCachedBatteryInternal. GetCameraInfo reads it without
        /// going to the camera thread, and it stays 100 until a read succeeds.
        /// </summary>
        private int _lastBattery = 100;

        private readonly string _cameraId;
        private readonly string _modelName;
        private readonly string _portName;
        /// <summary>
        /// Folder where DownloadDirectoryItem writes transferred files; the constructor creates it
        /// under the user's temp path.
        /// </summary>
        private readonly string _outputFolder;
        private bool _isConnected;
        private bool _isLiveViewRunning;
        private bool _disposed;
        /// <summary>
        /// Counts consecutive unlisted keepalive errors. Any success, busy or not-ready reply
        /// resets it, and two in a row lead to a device-info check.
        /// </summary>
        private int _consecutiveKeepAliveFailures;

        // Custom capture synchronization
        private readonly object _captureLock = new object();
        /// <summary>
        /// Completion source for the capture in progress, read and replaced only under
        /// _captureLock. It is null when no capture is waiting, so a file transferred then is saved
        /// to disk but reported to nobody.
        /// </summary>
        private TaskCompletionSource<string> _captureTcs;

        // Event callback references to prevent GC
        private EDSDK.EdsObjectEventHandler _objectEventCallback;
        /// <summary>
        /// Each handler delegate stays in a field for as long as it is registered with the SDK.
        /// CloseSessionInternal unregisters all three before the handle is released.
        /// </summary>
        private EDSDK.EdsPropertyEventHandler _propertyEventCallback;
        private EDSDK.EdsStateEventHandler _stateEventCallback;

        /// <summary>
        /// Raised after ForceDisconnectInternal, after a shutdown state event, or when a keepalive
        /// finds the camera gone. Dispose does not raise it.
        /// </summary>
        public event EventHandler Disconnected;

        // ── Instance Constructor ────────────────────────────────────────────

        private CanonDriver(IntPtr cameraHandle, string cameraId, string modelName, string portName)
        {
            _camera = cameraHandle;

            _cameraId = cameraId;
            _modelName = modelName;
            _portName = portName;

            // Every driver shares this folder, so file names depend on the millisecond timestamp
            // from DownloadDirectoryItem to stay distinct.
            _outputFolder = Path.Combine(Path.GetTempPath(), "talteren_captures");
            if (!Directory.Exists(_outputFolder))
            {
                Directory.CreateDirectory(_outputFolder);
            }
        }

        // ── Identity & State Properties ─────────────────────────────────────

        public string CameraId => _cameraId;
        public string Manufacturer => "Canon";
        public string Model => _modelName;
        public string PortName => _portName;
        /// <summary>
        /// No ICameraDevice is exposed: Device is always null, and IsBusy is always false for this
        /// driver.
        /// </summary>
        public ICameraDevice Device => null;
        public bool IsConnected => _isConnected;
        public bool IsBusy => false;
        public bool IsLiveViewRunning => _isLiveViewRunning;

        // ── Thread Execution ────────────────────────────────────────────────

        private void Execute(Action action) => ExecuteStatic(action);
        /// <summary>
        /// Instance shorthands for ExecuteStatic, so each member sends its SDK work to the camera
        /// thread with the same inline-or-Send rule.
        /// </summary>
        private T Execute<T>(Func<T> func) => ExecuteStatic(func);

        // ── State & Session ─────────────────────────────────────────────────

        private bool VerifyAliveInternal()
        {
            // Calls the SDK directly without Execute, so callers must already be on the camera
            // thread, as DiscoverCameras and KeepAlive are. A successful device-info query is
            // taken as proof that the camera still answers.
            if (!_isConnected || _camera == IntPtr.Zero) return false;
            return EDSDK.EdsGetDeviceInfo(_camera, out _) == EDSDK.EDS_ERR_OK;
        }

        private void ForceDisconnectInternal()
        {
            // Clearing _isLiveViewRunning first makes the StopLiveView inside CloseSessionInternal
            // return at its first check, so no output-device write is sent.
            _isConnected = false;
            _isLiveViewRunning = false;
            CloseSessionInternal();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registers the three SDK handlers, opens a session with retries, asks the camera to save
        /// captures to the host, then marks the driver connected and reads the battery. It returns
        /// false and zeroes _camera only when the session cannot be opened. Failing to set the save
        /// target does not stop the connection.
        /// </summary>
        private bool OpenSessionInternal()
        {
            return Execute(() =>
            {
                if (_camera == IntPtr.Zero) return false;

                // Register events first
                _objectEventCallback = HandleObjectEvent;
                // The handlers are in place before EdsOpenSession, so events raised while the
                // session opens already reach this driver.
                EDSDK.EdsSetObjectEventHandler(_camera, EDSDK.ObjectEvent_All, _objectEventCallback, IntPtr.Zero);

                _propertyEventCallback = HandlePropertyEvent;
                EDSDK.EdsSetPropertyEventHandler(_camera, EDSDK.PropertyEvent_All, _propertyEventCallback, IntPtr.Zero);

                _stateEventCallback = HandleStateEvent;
                EDSDK.EdsSetCameraStateEventHandler(_camera, EDSDK.StateEvent_All, _stateEventCallback, IntPtr.Zero);

                // Attempt opening session with retry resilience
                uint openErr = EDSDK.EDS_ERR_DEVICE_BUSY;
                // Makes up to 10 attempts with a 250 ms sleep after each failure, about 2.5 s of
                // waiting at most, pumping SDK events before every try. Even attempts (0, 2, 4, 6
                // and 8) also call PtpConflictResolver.ReleaseCompetingProcesses with 150, so that
                // call runs at most five times.
                for (int attempt = 0; attempt < 10; attempt++)
                {
                    try {
                        EdsGetEvent();
                        System.Windows.Forms.Application.DoEvents();
                    } catch { }

                    openErr = EDSDK.EdsOpenSession(_camera);
                    if (openErr == EDSDK.EDS_ERR_OK)
                    {
                        break;
                    }

                    // Release competing processes on every other attempt
                    if (attempt % 2 == 0)
                    {
                        CameraControl.Core.PtpConflictResolver.ReleaseCompetingProcesses(150);
                    }
                    Thread.Sleep(250);
                }

                if (openErr != EDSDK.EDS_ERR_OK)
                {
                    // The handle is dropped from the driver but not released here; DiscoverCameras
                    // releases its own copy after this returns false.
                    _camera = IntPtr.Zero;
                    return false;
                }

                // Save images onto host's PC
                for (int saveAttempt = 0; saveAttempt < 5; saveAttempt++)
                {
                    // Tries up to 5 times, 150 ms apart, pumping events between tries. Once the
                    // camera accepts the save target, it is told of a capacity of int.MaxValue
                    // clusters of 4096 bytes with Reset set, and the loop ends.
                    var saveTo = EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_SaveTo, 0, 4, (uint)EDSDK.EdsSaveTo.EdsSaveTo_Host);
                    if (saveTo == EDSDK.EDS_ERR_OK)
                    {
                        var capacity = new EDSDK.EdsCapacity
                        {
                            NumberOfFreeClusters = int.MaxValue,
                            BytesPerSector = 4096,
                            Reset = 1
                        };
                        EDSDK.EdsSetCapacity(_camera, capacity);
                        break;
                    }

                    try {
                        EdsGetEvent();
                        System.Windows.Forms.Application.DoEvents();
                    } catch { }
                    Thread.Sleep(150);
                }

                // Reached even if all five save-target attempts failed.
                _isConnected = true;
                UpdateCachedBatteryInternal();
                return true;
            });
        }

        /// <summary>
        /// Must run on the camera thread; every caller invokes it from inside Execute. 0xFFFFFFFF
        /// is cached as 100, and other readings are capped at 100, so 85 stays 85 and 250 becomes
        /// 100. A failed read keeps the previous value.
        /// </summary>
        private void UpdateCachedBatteryInternal()
        {
            if (_camera == IntPtr.Zero) return;

            try
            {
                uint batt = 0;
                uint err = EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_BatteryLevel, 0, out batt);
                if (err == EDSDK.EDS_ERR_OK)
                {
                    _lastBattery = batt == 0xFFFFFFFF ? 100 : (int)Math.Min(100, batt);
                }
            }
            catch { }
        }

        // ── Public API Properties ────────────────────────────────────────────

        public CameraInfo GetCameraInfo()
        {
            // Built from cached fields without touching the camera, so Battery may date from the
            // last keepalive, capabilities query or session open. SerialNumber carries the port
            // name.
            return new CameraInfo
            {
                Id = _cameraId,
                Model = _modelName,
                Manufacturer = "Canon",
                SerialNumber = _portName,
                Battery = _lastBattery,
                IsConnected = _isConnected
            };
        }

        // ── Live View (Evf) ──────────────────────────────────────────────────

        public void StartLiveView()
        {
            // Turns on the viewfinder mode if the read reports 0, points the viewfinder output at
            // the PC, and then sets _isLiveViewRunning. Read errors are not checked: a failed read
            // leaves 0 in the local, and the mode write is then attempted.
            Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero) return;

                uint evfMode = 0;
                EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Evf_Mode, 0, out evfMode);
                if (evfMode == 0)
                {
                    EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_Evf_Mode, 0, 4, 1u);
                }

                uint device = 0;
                EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Evf_OutputDevice, 0, out device);
                // The output device is replaced by the PC value alone, not combined with other
                // targets.
                if (device != EDSDK.EvfOutputDevice_PC)
                {
                    EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_Evf_OutputDevice, 0, 4, EDSDK.EvfOutputDevice_PC);
                }

                // Set whether or not the writes succeeded. GetLiveViewFramePooled needs this flag
                // before it downloads any frames.
                _isLiveViewRunning = true;
            });
        }

        /// <summary>
        /// Clears the flag first, then removes only the PC bit from the current output device so
        /// other targets stay; a value holding PC plus another bit keeps the other bit. Does
        /// nothing when live view was not marked as running.
        /// </summary>
        public void StopLiveView()
        {
            Execute(() =>
            {
                if (!_isLiveViewRunning) return;
                _isLiveViewRunning = false;
                if (_camera != IntPtr.Zero && _isConnected)
                {
                    uint device = 0;
                    EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Evf_OutputDevice, 0, out device);
                    device &= ~EDSDK.EvfOutputDevice_PC;
                    EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_Evf_OutputDevice, 0, 4, device);
                }
            });
        }

        /// <summary>
        /// Copies exactly Length bytes from a pooled frame into a new array and always releases the
        /// pooled frame, so the caller owns a separate buffer. Returns null when no frame is
        /// available.
        /// </summary>
        public byte[] GetLiveViewFrame()
        {
            var pooled = GetLiveViewFramePooled();
            if (pooled == null) return null;

            try
            {
                var buffer = new byte[pooled.Length];
                System.Buffer.BlockCopy(pooled.Buffer, 0, buffer, 0, pooled.Length);
                return buffer;
            }
            finally
            {
                pooled.Release();
            }
        }

        /// <summary>
        /// Downloads one viewfinder image into an SDK memory stream and copies it into a rented
        /// PooledFrame, which the caller must Release. Each step runs only if the one before
        /// returned OK. Any failure, an empty stream, or a length above int.MaxValue gives null.
        /// </summary>
        public PooledFrame GetLiveViewFramePooled()
        {
            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero || !_isLiveViewRunning)
                    return null;

                PooledFrame pooled = null;
                IntPtr stream = IntPtr.Zero;
                IntPtr evfImageRef = IntPtr.Zero;

                try
                {
                    uint err = EDSDK.EdsCreateMemoryStream(0, out stream);
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsCreateEvfImageRef(stream, out evfImageRef);
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsDownloadEvfImage(_camera, evfImageRef);
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        IntPtr pointer;
                        // The pointer and length calls are not checked; the range and
                        // non-zero-pointer test below guards the copy instead.
                        EDSDK.EdsGetPointer(stream, out pointer);

                        ulong lengthULong;
                        EDSDK.EdsGetLength(stream, out lengthULong);

                        if (lengthULong > 0 && lengthULong <= int.MaxValue && pointer != IntPtr.Zero)
                        {
                            int length = (int)lengthULong;
                            pooled = PooledFrame.Rent(length);
                            Marshal.Copy(pointer, pooled.Buffer, 0, length);
                        }
                    }
                }
                catch
                {
                    // If an exception comes after renting, the frame goes back to the pool before
                    // null is returned, so the pool does not lose it.
                    pooled?.Release();
                    pooled = null;
                }
                finally
                {
                    // Both SDK objects are released whether or not the download worked; by now the
                    // data lives in the pooled buffer.
                    if (stream != IntPtr.Zero) EDSDK.EdsRelease(stream);
                    if (evfImageRef != IntPtr.Zero) EDSDK.EdsRelease(evfImageRef);
                }

                return pooled;
            });
        }

        // ── Properties ──────────────────────────────────────────────────────

        public bool SetProperty(string propertyName, string value)
        {
            // Finds the display string in the map chosen by the property name and writes the
            // matching code, unless the camera already holds it. Returns whether the camera ends
            // up on that value. A blank name or value, a disconnected camera, an unknown name, or
            // a string not in the map all return false.
            if (string.IsNullOrWhiteSpace(propertyName) || string.IsNullOrWhiteSpace(value))
                return false;

            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return false;

                // Names are trimmed, lower-cased and stripped of a leading "set_", so " Set_ISO "
                // and "iso" reach the same case.
                var name = propertyName.Trim().ToLowerInvariant();
                if (name.StartsWith("set_")) name = name.Substring(4);

                uint propId = 0;
                uint valToSet = 0;
                bool valFound = false;

                switch (name)
                {
                    case "iso":
                        propId = EDSDK.PropID_ISOSpeed;
                        // This is a reverse search by value. The default KeyValuePair has a null
                        // Value, which is how a missing string is detected. Matching ignores case,
                        // so "auto" selects the same code as "Auto".
                        var isoKvp = IsoMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (isoKvp.Value == null) return false;
                        valToSet = isoKvp.Key;
                        valFound = true;
                        break;

                    case "aperture":
                    case "f-number":
                        propId = EDSDK.PropID_Av;
                        var avKvp = AvMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (avKvp.Value == null) return false;
                        valToSet = avKvp.Key;
                        valFound = true;
                        break;

                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed":
                        // Shutter "Auto" counts as success without any write to the camera.
                        if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase)) return true;
                        propId = EDSDK.PropID_Tv;
                        var tvKvp = TvMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (tvKvp.Value == null) return false;
                        valToSet = tvKvp.Key;
                        valFound = true;
                        break;

                    case "whitebalance":
                    case "wb":
                        propId = EDSDK.PropID_WhiteBalance;
                        var wbKvp = WbMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (wbKvp.Value == null) return false;
                        valToSet = wbKvp.Key;
                        valFound = true;
                        break;

                    case "ae_mode":
                    case "mode":
                        propId = EDSDK.PropID_AEModeSelect;
                        var modeKvp = AeModeMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (modeKvp.Value == null) return false;
                        valToSet = modeKvp.Key;
                        valFound = true;
                        break;

                    case "drive_mode":
                        propId = EDSDK.PropID_DriveMode;
                        var driveKvp = DriveModeMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (driveKvp.Value == null) return false;
                        valToSet = driveKvp.Key;
                        valFound = true;
                        break;

                    case "metering_mode":
                        propId = EDSDK.PropID_MeteringMode;
                        var metKvp = MeteringModeMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (metKvp.Value == null) return false;
                        valToSet = metKvp.Key;
                        valFound = true;
                        break;

                    case "af_mode":
                        propId = EDSDK.PropID_AFMode;
                        var afKvp = AfModeMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (afKvp.Value == null) return false;
                        valToSet = afKvp.Key;
                        valFound = true;
                        break;

                    case "exposure_comp":
                        propId = EDSDK.PropID_ExposureCompensation;
                        var expKvp = ExposureCompMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (expKvp.Value == null) return false;
                        valToSet = expKvp.Key;
                        valFound = true;
                        break;

                    case "image_quality":
                        propId = EDSDK.PropID_ImageQuality;
                        var qKvp = ImageQualityMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (qKvp.Value == null) return false;
                        valToSet = qKvp.Key;
                        valFound = true;
                        break;

                    case "picture_style":
                        propId = EDSDK.PropID_PictureStyle;
                        var psKvp = PictureStyleMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        if (psKvp.Value == null) return false;
                        valToSet = psKvp.Key;
                        valFound = true;
                        break;

                    case "aspect":
                        propId = EDSDK.PropID_Aspect;
                        var aspKvp = AspectMap.FirstOrDefault(x => string.Equals(x.Value, value, StringComparison.OrdinalIgnoreCase));
                        // Unlike the other cases, an unmatched aspect string does not return here.
                        // It leaves valFound false and reaches the final return false.
                        if (aspKvp.Value != null)
                        {
                            valToSet = aspKvp.Key;
                            valFound = true;
                        }
                        break;
                }

                if (valFound && propId != 0)
                {
                    uint curVal;
                    // Reading first skips the write when the camera already holds the value. A
                    // failed read simply falls through to the write.
                    if (EDSDK.EdsGetPropertyData(_camera, propId, 0, out curVal) == EDSDK.EDS_ERR_OK && curVal == valToSet)
                    {
                        return true;
                    }

                    var err = EDSDK.EdsSetPropertyData(_camera, propId, 0, 4, valToSet);
                    // Retries once on busy, after pumping events and a 100 ms pause. Any other
                    // error is returned as a failure straight away.
                    if (err == EDSDK.EDS_ERR_DEVICE_BUSY)
                    {
                        try {
                            EdsGetEvent();
                            System.Windows.Forms.Application.DoEvents();
                        } catch { }
                        Thread.Sleep(100);
                        err = EDSDK.EdsSetPropertyData(_camera, propId, 0, 4, valToSet);
                    }

                    if (err == EDSDK.EDS_ERR_OK && propId == EDSDK.PropID_WhiteBalance)
                    {
                        // The result of the viewfinder white balance write is ignored; only the
                        // main write decides the return value.
                        EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_Evf_WhiteBalance, 0, 4, valToSet);
                    }
                    return err == EDSDK.EDS_ERR_OK;
                }

                return false;
            });
        }

        /// <summary>
        /// Reads one property and turns its code into display text. Returns null for a blank or
        /// unknown name, a disconnected camera, or a failed read. A code missing from the map gets
        /// a fallback for that property instead, such as "Auto" for ISO or "" for aperture and
        /// shutter.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName)) return null;

            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return null;

                var name = propertyName.Trim().ToLowerInvariant();
                if (name.StartsWith("set_")) name = name.Substring(4);

                uint val = 0;
                switch (name)
                {
                    case "iso":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_ISOSpeed, 0, out val) == EDSDK.EDS_ERR_OK)
                            return IsoMap.TryGetValue(val, out var isoStr) ? isoStr : "Auto";
                        break;

                    case "aperture":
                    case "f-number":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Av, 0, out val) == EDSDK.EDS_ERR_OK)
                            return AvMap.TryGetValue(val, out var avStr) ? avStr : "";
                        break;

                    case "shutter":
                    case "shutterspeed":
                    case "shutter_speed":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Tv, 0, out val) == EDSDK.EDS_ERR_OK)
                            return TvMap.TryGetValue(val, out var tvStr) ? tvStr : "";
                        break;

                    case "whitebalance":
                    case "wb":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_WhiteBalance, 0, out val) == EDSDK.EDS_ERR_OK)
                            return WbMap.TryGetValue(val, out var wbStr) ? wbStr : "Auto";
                        break;

                    case "ae_mode":
                    case "mode":
                        // AEModeSelect is tried first and AEMode second. A mode is returned only
                        // if its code is in AeModeMap; otherwise the case ends in null.
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AEModeSelect, 0, out val) == EDSDK.EDS_ERR_OK && AeModeMap.TryGetValue(val, out var aeModeSelStr))
                            return aeModeSelStr;
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AEMode, 0, out val) == EDSDK.EDS_ERR_OK && AeModeMap.TryGetValue(val, out var aeModeStr))
                            return aeModeStr;
                        break;

                    case "drive_mode":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_DriveMode, 0, out val) == EDSDK.EDS_ERR_OK)
                            return DriveModeMap.TryGetValue(val, out var drvStr) ? drvStr : "Single shooting";
                        break;

                    case "metering_mode":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_MeteringMode, 0, out val) == EDSDK.EDS_ERR_OK)
                            return MeteringModeMap.TryGetValue(val, out var metStr) ? metStr : "Evaluative metering";
                        break;

                    case "af_mode":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AFMode, 0, out val) == EDSDK.EDS_ERR_OK)
                            return AfModeMap.TryGetValue(val, out var afStr) ? afStr : "One-Shot AF";
                        break;

                    case "exposure_comp":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_ExposureCompensation, 0, out val) == EDSDK.EDS_ERR_OK)
                            return ExposureCompMap.TryGetValue(val, out var ecStr) ? ecStr : "0";
                        break;

                    case "image_quality":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_ImageQuality, 0, out val) == EDSDK.EDS_ERR_OK)
                            return ImageQualityMap.TryGetValue(val, out var qStr) ? qStr : "Large Fine Jpeg";
                        break;

                    case "picture_style":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_PictureStyle, 0, out val) == EDSDK.EDS_ERR_OK)
                            return PictureStyleMap.TryGetValue(val, out var psStr) ? psStr : "Standard";
                        break;

                    case "aspect":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_Aspect, 0, out val) == EDSDK.EDS_ERR_OK)
                            return AspectMap.TryGetValue(val, out var asRatio) ? asRatio : "3:2";
                        break;

                    case "battery_level":
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_BatteryLevel, 0, out val) == EDSDK.EDS_ERR_OK)
                        {
                            // Returns the raw percentage with a percent sign: 72 gives "72%", and
                            // 0xFFFFFFFF gives "AC Adapter". Unlike the cached value, this one is
                            // not capped at 100.
                            return val == 0xFFFFFFFF ? "AC Adapter" : $"{val}%";
                        }
                        break;

                    case "available_shots":
                        // Returned as the raw decimal number, without any map.
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AvailableShots, 0, out val) == EDSDK.EDS_ERR_OK)
                            return val.ToString();
                        break;

                    case "temp_status":
                        // 0 reads as "Normal", 1 as "Warning", and every other value as
                        // "Critical".
                        if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_TempStatus, 0, out val) == EDSDK.EDS_ERR_OK)
                            return val == 1 ? "Warning" : (val == 0 ? "Normal" : "Critical");
                        break;
                }

                return null;
            });
        }

        /// <summary>
        /// Lists the display strings a property can take. These are the codes the camera reports in
        /// its property descriptor that the map knows, or every map value when that gives nothing.
        /// An unknown or null name returns an empty array.
        /// </summary>
        public IReadOnlyList<string> GetPropertyChoices(string propertyName)
        {
            // A null name becomes an empty key, which matches no case below.
            string propKey = (propertyName ?? "").Trim().ToLowerInvariant();
            if (propKey.StartsWith("set_")) propKey = propKey.Substring(4);

            return Execute<IReadOnlyList<string>>(() =>
            {
                // Determine PropID
                uint propId = propKey switch
                {
                    "iso" => EDSDK.PropID_ISOSpeed,
                    "aperture" or "f-number" => EDSDK.PropID_Av,
                    "shutter" or "shutterspeed" or "shutter_speed" => EDSDK.PropID_Tv,
                    "whitebalance" or "wb" => EDSDK.PropID_WhiteBalance,
                    "ae_mode" or "mode" => EDSDK.PropID_AEModeSelect,
                    "drive_mode" => EDSDK.PropID_DriveMode,
                    "metering_mode" => EDSDK.PropID_MeteringMode,
                    "af_mode" => EDSDK.PropID_AFMode,
                    "exposure_comp" => EDSDK.PropID_ExposureCompensation,
                    "image_quality" => EDSDK.PropID_ImageQuality,
                    "picture_style" => EDSDK.PropID_PictureStyle,
                    "aspect" => EDSDK.PropID_Aspect,
                    _ => 0u
                };

                // Determine target Map
                Dictionary<uint, string> targetMap = propKey switch
                {
                    "iso" => IsoMap,
                    "aperture" or "f-number" => AvMap,
                    "shutter" or "shutterspeed" or "shutter_speed" => TvMap,
                    "whitebalance" or "wb" => WbMap,
                    "ae_mode" or "mode" => AeModeMap,
                    "drive_mode" => DriveModeMap,
                    "metering_mode" => MeteringModeMap,
                    "af_mode" => AfModeMap,
                    "exposure_comp" => ExposureCompMap,
                    "image_quality" => ImageQualityMap,
                    "picture_style" => PictureStyleMap,
                    "aspect" => AspectMap,
                    _ => null
                };

                if (targetMap == null)
                    return Array.Empty<string>();

                var choices = new List<string>();

                // Query camera capability if connected
                if (_isConnected && _camera != IntPtr.Zero && propId != 0)
                {
                    var desc = new EDSDK.EdsPropertyDesc();
                    // Descriptor entries are read up to the smaller of NumElements and the array
                    // length. Codes missing from the map are skipped silently.
                    if (EDSDK.EdsGetPropertyDesc(_camera, propId, out desc) == EDSDK.EDS_ERR_OK && desc.NumElements > 0 && desc.PropDesc != null)
                    {
                        for (int i = 0; i < desc.NumElements && i < desc.PropDesc.Length; i++)
                        {
                            uint val = (uint)desc.PropDesc[i];
                            if (targetMap.TryGetValue(val, out string valStr))
                            {
                                choices.Add(valStr);
                            }
                        }
                    }
                }

                // Fallback to map values if camera capabilities are unresponsive or empty
                if (choices.Count == 0)
                {
                    // Used when the camera is disconnected, when the descriptor read fails or is
                    // empty, or when none of the reported codes are in the map. The list is then
                    // not limited to what this camera supports.
                    choices.AddRange(targetMap.Values);
                }

                // Auto is not offered as a shutter speed choice
                if (propKey is "shutter" or "shutterspeed" or "shutter_speed")
                {
                    // For shutter names only "Auto" is removed; "Bulb" stays.
                    choices.RemoveAll(x => string.Equals(x, "Auto", StringComparison.OrdinalIgnoreCase));
                }

                // Repeated map strings appear once; AvMap's fallback, for example, lists "Auto" a
                // single time although two codes map to it.
                return choices.Distinct().ToList();
            });
        }

        // ── Focus ────────────────────────────────────────────────────────────

        public bool FocusNear(int level = 1)
        {
            // Levels 2 and 3 choose the larger near steps. Any other level, including 0, a
            // negative number or 4, falls back to step 1. The step is chosen on the calling thread
            // before the call is passed on.
            uint param = level switch
            {
                2 => EDSDK.EvfDriveLens_Near2,
                3 => EDSDK.EvfDriveLens_Near3,
                _ => EDSDK.EvfDriveLens_Near1
            };

            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return false;

                // The result says only whether the camera accepted the command, not whether the
                // lens moved.
                var err = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_DriveLensEvf, (int)param);
                return err == EDSDK.EDS_ERR_OK;
            });
        }

        public bool FocusFar(int level = 1)
        {
            // Uses the same level mapping as FocusNear, toward the far end. Out-of-range levels
            // give step 1.
            uint param = level switch
            {
                2 => EDSDK.EvfDriveLens_Far2,
                3 => EDSDK.EvfDriveLens_Far3,
                _ => EDSDK.EvfDriveLens_Far1
            };

            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return false;

                var err = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_DriveLensEvf, (int)param);
                return err == EDSDK.EDS_ERR_OK;
            });
        }

        public bool AutoFocus()
        {
            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return false;

                // Sends the viewfinder AF command with 1 and, only if that is accepted, at once
                // with 0. The second result is ignored, and the method returns without waiting for
                // focus to finish.
                var err = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_DoEvfAf, 1);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    return false;
                }

                EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_DoEvfAf, 0);
                return true;
            });
        }

        // ── Capture ──────────────────────────────────────────────────────────

        public async Task<CaptureResult> CapturePhotoAsync(string outputPath, bool noAf = true, int timeoutMs = 15000)
        {
            // Fires the shutter on the camera thread, then pumps SDK events every 50 ms until
            // DownloadDirectoryItem completes the capture source or timeoutMs passes. The timeout
            // is measured from before the trigger, so with the default 15000 ms, a trigger that
            // takes 2 s leaves about 13 s for the transfer. Every outcome returns a CaptureResult
            // with elapsed milliseconds rather than throwing.
            if (!_isConnected || _camera == IntPtr.Zero)
            {
                return CaptureResult.CreateFailure(_cameraId, "Camera is not connected", 0);
            }

            var sw = Stopwatch.StartNew();

            TaskCompletionSource<string> tcs;
            lock (_captureLock)
            {
                // RunContinuationsAsynchronously stops the await below from resuming inline on the
                // camera thread when DownloadDirectoryItem sets the result under _captureLock. A
                // new source replaces any earlier one, so only the latest capture call receives a
                // transferred file.
                _captureTcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                tcs = _captureTcs;
            }

            try
            {
                // 1. Execute shutter trigger
                uint err = Execute(() =>
                {
                    // Force save to host
                    if (EDSDK.EdsSetPropertyData(_camera, EDSDK.PropID_SaveTo, 0, 4, (uint)EDSDK.EdsSaveTo.EdsSaveTo_Host) == EDSDK.EDS_ERR_OK)
                    {
                        var capacity = new EDSDK.EdsCapacity
                        {
                            NumberOfFreeClusters = int.MaxValue,
                            BytesPerSector = 4096,
                            Reset = 1
                        };
                        EDSDK.EdsSetCapacity(_camera, capacity);
                    }

                    // Up to three presses. A busy or not-ready result pauses 150 ms with event
                    // pumping and tries again, and anything else ends the loop. For example, busy,
                    // busy, busy leaves the busy code, so the TakePicture command below is sent as
                    // a last try.
                    uint triggerErr = EDSDK.EDS_ERR_DEVICE_BUSY;

                    // Retry up to 3 times while the camera reports busy or not ready
                    for (int retry = 0; retry < 3; retry++)
                    {
                        if (noAf)
                        {
                            // Press the shutter completely without autofocus
                            triggerErr = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_PressShutterButton,
                                (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_Completely | 0x00010000);

                            // The non-AF press combines the complete-press value with 0x00010000.
                            // Only an error other than OK, busy or not-ready makes the plain
                            // complete press go out in the same attempt.
                            if (triggerErr != EDSDK.EDS_ERR_OK &&
                                triggerErr != EDSDK.EDS_ERR_DEVICE_BUSY &&
                                triggerErr != ErrObjectNotReady)
                            {
                                // If the non-AF press is rejected, try a direct complete shutter press
                                triggerErr = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_PressShutterButton,
                                    (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_Completely);
                            }
                        }
                        else
                        {
                            triggerErr = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_PressShutterButton,
                                (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_Completely);
                        }

                        // Release button
                        EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_PressShutterButton, (int)EDSDK.EdsShutterButton.EdsCameraCommand_ShutterButton_OFF);

                        // Every press is followed by the button-off command, whatever the press
                        // returned, so the button is never left held between retries.
                        if (triggerErr != EDSDK.EDS_ERR_DEVICE_BUSY &&
                            triggerErr != ErrObjectNotReady)
                        {
                            break;
                        }

                        try {
                            EdsGetEvent();
                            System.Windows.Forms.Application.DoEvents();
                        } catch { }
                        Thread.Sleep(150);
                    }

                    // If the shutter button trigger failed, try the direct take-picture command
                    if (triggerErr != EDSDK.EDS_ERR_OK)
                    {
                        // TakePicture is sent after any result that is not OK, including one that
                        // ended the retry loop early, and its code becomes the result.
                        triggerErr = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_TakePicture, 0);
                    }

                    return triggerErr;
                });

                // The failure message includes the trigger error in hex.
                if (err != EDSDK.EDS_ERR_OK)
                {
                    sw.Stop();
                    return CaptureResult.CreateFailure(_cameraId, $"Shutter trigger failed with error code: 0x{err:X}", sw.ElapsedMilliseconds);
                }

                // 2. Poll SDK messages until file transfer is signaled, or timeout
                while (!tcs.Task.IsCompleted && sw.ElapsedMilliseconds < timeoutMs)
                {
                    // The pumping runs on the camera thread, where the handlers were registered.
                    // This lets object events and the queued download delegate be processed while
                    // the caller waits.
                    Execute(() =>
                    {
                        try {
                            EdsGetEvent();
                            System.Windows.Forms.Application.DoEvents();
                        } catch { }
                    });

                    // Wait small period or short task tick
                    await Task.WhenAny(tcs.Task, Task.Delay(50));
                }

                if (!tcs.Task.IsCompleted)
                {
                    sw.Stop();
                    return CaptureResult.CreateFailure(_cameraId, $"Capture timed out after {timeoutMs}ms", sw.ElapsedMilliseconds);
                }

                // 3. Resolve path
                var downloadedPath = await tcs.Task;
                sw.Stop();

                if (File.Exists(downloadedPath))
                {
                    // The file is copied when outputPath is given and resolves to a different full
                    // path; its folder is created if needed and any existing file is overwritten.
                    // The downloaded copy is deleted afterwards only when it ends in .jpg; any
                    // other extension stays in the capture folder.
                    if (!string.IsNullOrWhiteSpace(outputPath) && !string.Equals(Path.GetFullPath(downloadedPath), Path.GetFullPath(outputPath), StringComparison.OrdinalIgnoreCase))
                    {
                        var dir = Path.GetDirectoryName(outputPath);
                        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.Copy(downloadedPath, outputPath, overwrite: true);
                        if (Path.GetExtension(downloadedPath).Equals(".jpg", StringComparison.OrdinalIgnoreCase))
                        {
                            try { File.Delete(downloadedPath); } catch { }
                        }
                        return CaptureResult.CreateSuccess(_cameraId, outputPath, sw.ElapsedMilliseconds);
                    }

                    return CaptureResult.CreateSuccess(_cameraId, downloadedPath, sw.ElapsedMilliseconds);
                }
                else
                {
                    // Reached when the path handed back through the completion source does not
                    // exist on disk.
                    return CaptureResult.CreateFailure(_cameraId, "Captured file was not found on disk", sw.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                return CaptureResult.CreateFailure(_cameraId, "Canon capture error: " + ex.Message, sw.ElapsedMilliseconds);
            }
            finally
            {
                lock (_captureLock)
                {
                    // Cleared on every path, so a transfer that arrives after a timeout finds no
                    // waiting capture.
                    _captureTcs = null;
                }
                if (_isLiveViewRunning && _isConnected)
                {
                    // Post queues the restart without blocking. The flags and _disposed are
                    // checked again when it runs, since a disconnect or Dispose may happen in
                    // between.
                    _syncContext?.Post(_ => {
                        if (_isLiveViewRunning && _isConnected && !_disposed)
                        {
                            try { this.StartLiveView(); } catch { }
                        }
                    }, null);
                }
            }
        }

        // ── SDK Events ───────────────────────────────────────────────────────

        private uint HandleObjectEvent(uint inEvent, IntPtr inRef, IntPtr inContext)
        {
            // Runs on the camera thread while events are pumped. Directory item events pass inRef
            // to DownloadDirectoryItem, which then must release it; the reference of every other
            // event is released here. Always reports OK to the SDK.
            if (inEvent == EDSDK.ObjectEvent_DirItemCreated || inEvent == EDSDK.ObjectEvent_DirItemRequestTransfer)
            {
                // Task.Run returns at once, so the handler goes back to the SDK before the
                // download begins. The pool thread's Execute then waits on Send until the camera
                // thread's message loop, or a later DoEvents pump, runs the download.
                Task.Run(() => DownloadDirectoryItem(inRef));
            }
            else
            {
                if (inRef != IntPtr.Zero)
                {
                    EDSDK.EdsRelease(inRef);
                }
            }
            return EDSDK.EDS_ERR_OK;
        }

        /// <summary>
        /// Saves one transferred camera item to the capture folder, passes the file to
        /// RawFileHandler.EnsureJpegForPhotobooth, and completes the waiting capture with the path
        /// it returns. Each SDK failure throws an exception with the hex error code, and that
        /// exception is stored on the capture source. The stream and the item reference are
        /// released in every case.
        /// </summary>
        private void DownloadDirectoryItem(IntPtr inRef)
        {
            Execute(() =>
            {
                IntPtr stream = IntPtr.Zero;
                try
                {
                    // 1. Retrieve item info to name it properly
                    uint err = EDSDK.EdsGetDirectoryItemInfo(inRef, out EDSDK.EdsDirectoryItemInfo dirInfo);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new Exception($"GetItemInfo failed: 0x{err:X}");
                    }

                    // File names are "capture_" plus local time to the millisecond plus the item's
                    // extension; an item with no extension is saved as .jpg.
                    var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                    var ext = Path.GetExtension(dirInfo.szFileName);
                    if (string.IsNullOrEmpty(ext))
                        ext = ".jpg";

                    var outPath = Path.Combine(_outputFolder, "capture_" + timestamp + ext);

                    // 2. Create output stream
                    err = EDSDK.EdsCreateFileStream(outPath, EDSDK.EdsFileCreateDisposition.CreateAlways, EDSDK.EdsAccess.ReadWrite, out stream);
                    // CreateAlways replaces any file of the same name.
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new Exception($"CreateFileStream failed: 0x{err:X}");
                    }

                    // 3. Download full file contents
                    err = EDSDK.EdsDownload(inRef, dirInfo.Size, stream);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new Exception($"Download failed: 0x{err:X}");
                    }

                    // 4. Complete download transfer
                    err = EDSDK.EdsDownloadComplete(inRef);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new Exception($"DownloadComplete failed: 0x{err:X}");
                    }

                    // Release stream safely before raw handling
                    if (stream != IntPtr.Zero)
                    {
                        // The stream is released and zeroed before the handler runs, so the SDK no
                        // longer holds the file and the finally block does not release it twice.
                        EDSDK.EdsRelease(stream);
                        stream = IntPtr.Zero;
                    }

                    // Hand the downloaded file to the raw handler to obtain the JPEG path
                    var resultPath = CameraControl.Core.RawFileHandler.EnsureJpegForPhotobooth(outPath, ext);

                    lock (_captureLock)
                    {
                        // TrySetResult ignores a source that is already completed, so with two
                        // items from one shot the first finished download wins. With no capture
                        // waiting, the path is dropped but the file stays on disk.
                        _captureTcs?.TrySetResult(resultPath);
                    }
                }
                catch (Exception ex)
                {
                    lock (_captureLock)
                    {
                        // The exception reaches only a capture that is waiting; with none, it is
                        // dropped.
                        _captureTcs?.TrySetException(ex);
                    }
                }
                finally
                {
                    if (stream != IntPtr.Zero)
                    {
                        EDSDK.EdsRelease(stream);
                    }
                    if (inRef != IntPtr.Zero)
                    {
                        EDSDK.EdsRelease(inRef);
                    }
                }
            });
        }

        private uint HandlePropertyEvent(uint inEvent, uint inPropertyID, uint inParam, IntPtr inContext)
        {
            // Property changes are acknowledged without any action; cached values are refreshed
            // only by explicit reads.
            return EDSDK.EDS_ERR_OK;
        }

        private uint HandleStateEvent(uint inEvent, uint inParameter, IntPtr inContext)
        {
            // On shutdown the session is closed on the camera thread, then Disconnected is raised
            // from the thread that delivered the event.
            if (inEvent == EDSDK.StateEvent_Shutdown)
            {
                Execute(() =>
                {
                    _isConnected = false;
                    _isLiveViewRunning = false;
                    CloseSessionInternal();
                });
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
            return EDSDK.EDS_ERR_OK;
        }

        // ── KeepAlive ────────────────────────────────────────────────────────

        public bool KeepAlive()
        {
            // Pumps events and sends the shutdown-timer extension command, then sorts its result
            // into four outcomes. OK refreshes the battery; busy or not-ready count as alive; the
            // three disconnect errors close the session at once. Any other error closes it only on
            // the second one in a row, and only if a device-info query also fails.
            bool shouldDisconnect = false;
            bool result = Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                    return false;

                // Pump events to process SDK heartbeat
                try
                {
                    EdsGetEvent();
                    System.Windows.Forms.Application.DoEvents();
                }
                catch { }

                uint err = EDSDK.EdsSendCommand(_camera, EDSDK.CameraCommand_ExtendShutDownTimer, 0);
                if (err == EDSDK.EDS_ERR_OK)
                {
                    _consecutiveKeepAliveFailures = 0;
                    UpdateCachedBatteryInternal();
                    return true;
                }
                else if (err == EDSDK.EDS_ERR_DEVICE_BUSY || err == ErrObjectNotReady)
                {
                    _consecutiveKeepAliveFailures = 0;
                    return true;
                }
                else if (err == EDSDK.EDS_ERR_COMM_DISCONNECTED || err == EDSDK.EDS_ERR_DEVICE_NOT_FOUND || err == EDSDK.EDS_ERR_COMM_USB_BUS_ERR)
                {
                    shouldDisconnect = true;
                    _isConnected = false;
                    _isLiveViewRunning = false;
                    CloseSessionInternal();
                    return false;
                }
                else
                {
                    // Example: an unlisted error followed by another gives a count of 2. If
                    // VerifyAliveInternal then fails, the driver disconnects; if it succeeds, the
                    // count stays and the next unlisted error checks again.
                    _consecutiveKeepAliveFailures++;
                    if (_consecutiveKeepAliveFailures >= 2 && !VerifyAliveInternal())
                    {
                        shouldDisconnect = true;
                        _isConnected = false;
                        _isLiveViewRunning = false;
                        CloseSessionInternal();
                        return false;
                    }
                    return true;
                }
            });

            // Raised after Execute returns, on the calling thread, so handlers do not run inside
            // the camera-thread delegate.
            if (shouldDisconnect)
            {
                Disconnected?.Invoke(this, EventArgs.Empty);
            }

            return result;
        }

        // ── Raw Capabilities Diagnostics ─────────────────────────────────────

        public Dictionary<string, object> GetCapabilities()
        {
            // Builds a diagnostic dictionary on the camera thread: current mode, battery and
            // temperature text, and, for five core properties, whether the camera reports choices
            // and whether they can be written in the current mode. A disconnected camera yields
            // only connected=false.
            return Execute(() =>
            {
                if (!_isConnected || _camera == IntPtr.Zero)
                {
                    return new Dictionary<string, object> { ["connected"] = false };
                }

                UpdateCachedBatteryInternal();

                // The mode is read the same way as in GetProperty, AEModeSelect first and then
                // AEMode. Unknown codes leave it empty.
                string curMode = "";
                if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AEModeSelect, 0, out uint valModeSel) == EDSDK.EDS_ERR_OK && AeModeMap.TryGetValue(valModeSel, out var mSelStr))
                {
                    curMode = mSelStr;
                }
                else if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_AEMode, 0, out uint valMode) == EDSDK.EDS_ERR_OK && AeModeMap.TryGetValue(valMode, out var mStr))
                {
                    curMode = mStr;
                }

                // These fall back to "100%" and "Normal" when their reads fail.
                string batt = "100%";
                if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_BatteryLevel, 0, out uint vBatt) == EDSDK.EDS_ERR_OK)
                {
                    batt = vBatt == 0xFFFFFFFF ? "AC Adapter" : $"{vBatt}%";
                }

                string temp = "Normal";
                if (EDSDK.EdsGetPropertyData(_camera, EDSDK.PropID_TempStatus, 0, out uint vTemp) == EDSDK.EDS_ERR_OK)
                {
                    temp = vTemp == 1 ? "Warning" : (vTemp == 0 ? "Normal" : "Critical");
                }

                var props = new Dictionary<string, object>();

                // Check core parameters
                var paramsToEval = new[]
                {
                    ("iso", EDSDK.PropID_ISOSpeed),
                    ("shutterspeed", EDSDK.PropID_Tv),
                    ("aperture", EDSDK.PropID_Av),
                    ("whitebalance", EDSDK.PropID_WhiteBalance),
                    ("ae_mode", EDSDK.PropID_AEModeSelect)
                };

                // Manual exposure means "M", or any mode containing "Manual", ignoring case.
                bool isManualExp = string.Equals(curMode, "M", StringComparison.OrdinalIgnoreCase) ||
                                   curMode.Contains("Manual", StringComparison.OrdinalIgnoreCase);

                foreach (var (name, propId) in paramsToEval)
                {
                    int choiceCount = 0;
                    var desc = new EDSDK.EdsPropertyDesc();
                    if (EDSDK.EdsGetPropertyDesc(_camera, propId, out desc) == EDSDK.EDS_ERR_OK && desc.NumElements > 0)
                    {
                        choiceCount = desc.NumElements;
                    }

                    // A property is writable when the camera reports choices, except that shutter
                    // speed needs M, Tv or a manual mode, and aperture needs M, Av or a manual
                    // mode. An empty mode turns off both checks. Mode "Av" marks shutterspeed as
                    // not writable, while aperture keeps its choice-based result.
                    bool isWritable = choiceCount > 0;
                    if (name == "shutterspeed" && !string.IsNullOrEmpty(curMode) && !isManualExp &&
                        !string.Equals(curMode, "Tv", StringComparison.OrdinalIgnoreCase))
                    {
                        isWritable = false;
                    }
                    else if (name == "aperture" && !string.IsNullOrEmpty(curMode) && !isManualExp &&
                             !string.Equals(curMode, "Av", StringComparison.OrdinalIgnoreCase))
                    {
                        isWritable = false;
                    }

                    // ae_mode is always reported as supported, even with no choices. "choices"
                    // holds the count, not the values.
                    props[name] = new Dictionary<string, object>
                    {
                        ["supported"] = choiceCount > 0 || name == "ae_mode",
                        ["writable"] = isWritable,
                        ["choices"] = choiceCount
                    };
                }

                // liveview_supported and non_af_capture are fixed at true rather than queried.
                return new Dictionary<string, object>
                {
                    ["connected"] = true,
                    ["manufacturer"] = this.Manufacturer,
                    ["model"] = this.Model,
                    ["liveview_supported"] = true,
                    ["non_af_capture"] = true,
                    ["battery_level"] = batt,
                    ["temp_status"] = temp,
                    ["ae_mode"] = curMode,
                    ["properties"] = props
                };
            });
        }

        // ── Session Closure & Cleanup ────────────────────────────────────────

        private void CloseSessionInternal()
        {
            // Stops live view, unregisters all three handlers by passing null, closes the session,
            // releases the handle and zeroes it. SDK exceptions are swallowed. A second call finds
            // the handle zero and only clears _isConnected, so repeated calls do no further SDK
            // work.
            Execute(() =>
            {
                // Runs inline, since this delegate is already on the camera thread. It writes to
                // the camera only if live view was still marked as running.
                StopLiveView();

                if (_camera != IntPtr.Zero)
                {
                    try
                    {
                        EDSDK.EdsSetObjectEventHandler(_camera, EDSDK.ObjectEvent_All, null, IntPtr.Zero);
                        EDSDK.EdsSetPropertyEventHandler(_camera, EDSDK.PropertyEvent_All, null, IntPtr.Zero);
                        EDSDK.EdsSetCameraStateEventHandler(_camera, EDSDK.StateEvent_All, null, IntPtr.Zero);

                        EDSDK.EdsCloseSession(_camera);
                        EDSDK.EdsRelease(_camera);
                    }
                    catch { }

                    _camera = IntPtr.Zero;
                }

                _isConnected = false;
            });
        }

        /// <summary>
        /// Disposing closes the session once, and later calls return at the flag. No Disconnected
        /// event is raised.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            CloseSessionInternal();
        }
    }
}
