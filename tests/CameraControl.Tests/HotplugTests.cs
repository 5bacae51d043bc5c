/*
 * Drives the manager's device watcher by hand with simulated arrival and removal notices and
 * watches the manager's CameraStateChanged events. It then calls the watcher's static helpers
 * directly: brand detection from a device path and the three readiness polls. The hot-plug test
 * plugs a simulated camera and fires repeated arrivals, expecting one DeviceArrived and one
 * connected event. It then unplugs the camera and fires a removal, expecting a disconnected event
 * while the fixture's own Canon stays connected. Handlers are removed and the camera unplugged in
 * finally, so other tests in the manager collection see the fixture unchanged.
 */
using System.Collections.Concurrent;
using System.Reflection;
using CameraControl.Core;
using CameraControl.Hotplug;
using CameraSdk.Simulation;
using Xunit;

namespace CameraControl.Tests;

/// <summary>Hot-plug: the device watcher's notifications as the manager acts on them.</summary>
[Collection("manager")]
public class HotplugTests
{
    /// <summary>
    /// Device path used for the simulated notices. Its serial segment HC002 matches the camera
    /// plugged in the test, and its vendor segment is the one the brand cases below expect to give
    /// Canon.
    /// </summary>
    private const string CanonPath = @"\\?\USB#VID_04A9&PID_3294#HC002#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";

    private readonly SimManagerFixture _f;

    public HotplugTests(SimManagerFixture f) => _f = f;

    [Fact]
    public void Arrivals_connect_a_plugged_camera_once_and_a_removal_drops_it_when_unplugged()
    {
        var watcher = _f.Manager.DeviceWatcher;
        // Events are raised off the test thread, so a concurrent queue and an Interlocked counter
        // collect them.
        var events = new ConcurrentQueue<CameraConnectionEventArgs>();
        int arrivals = 0;
        EventHandler<CameraConnectionEventArgs> onState = (s, e) => events.Enqueue(e);
        EventHandler<DeviceHotplugEventArgs> onArrived = (s, e) => Interlocked.Increment(ref arrivals);
        _f.Manager.CameraStateChanged += onState;
        watcher.DeviceArrived += onArrived;
        var cam = SimulatedCameras.Plug("Canon", "Hot C2", "HC002");
        try
        {
            // A USB plug-in gives several notifications within the debounce window.
            for (int i = 0; i < 3; i++) { watcher.SimulateDeviceArrival(CanonPath); Thread.Sleep(10); }

            // Polls until at least one connected event for HC002 exists and returns that list.
            var connected = Wait.Until(() => events.Where(e => e.EventType == "connected" && e.Camera.SerialNumber == "HC002").ToList(), l => l.Count > 0, "connected for HC002");
            // The pause gives any late duplicate time to appear, so the counts below show that
            // three notices produced exactly one DeviceArrived and one connected event.
            Thread.Sleep(500);
            Assert.Equal(1, Volatile.Read(ref arrivals));
            Assert.Single(events, e => e.EventType == "connected" && e.Camera.SerialNumber == "HC002");
            // The id is kept because the later disconnected event is matched by id, not by serial.
            string id = connected[0].Camera.Id;

            // The SDK's own shutdown notice is cut, so only the watcher's removal probe can find the camera gone.
            typeof(SimCamera).GetField("Unplugged", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(cam, null);
            // The camera leaves the simulation before the removal notice is raised, so the probe
            // that follows finds it gone.
            SimulatedCameras.Unplug("HC002");
            watcher.SimulateDeviceRemoval(CanonPath);

            Wait.Until(() => events.ToArray(), l => l.Any(e => e.EventType == "disconnected" && e.Camera.Id == id), "disconnected for " + id);
            // Removing HC002 must leave the fixture's own Canon camera connected.
            Assert.Contains(_f.Manager.GetConnectedCameras(), c => c.SerialNumber == SimManagerFixture.CanonSerial);
        }
        finally
        {
            watcher.DeviceArrived -= onArrived;
            _f.Manager.CameraStateChanged -= onState;
            // Repeats the unplug so that a failure earlier in the test still leaves no HC002
            // behind.
            SimulatedCameras.Unplug("HC002");
        }
    }

    /// <summary>
    /// The vendor segment decides the brand whatever its letter case and whatever interface GUID
    /// follows it. An unlisted vendor and a null path both give Unknown.
    /// </summary>
    [Theory]
    [InlineData(@"\\?\USB#VID_04A9&PID_3294#1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}", CameraBrandHint.Canon)]
    [InlineData(@"\\?\usb#vid_04b0&pid_0442#2#{6ac27878-a6fa-4155-ba85-f98f491d4f33}", CameraBrandHint.Nikon)]
    [InlineData(@"\\?\USB#VID_054C&PID_0BD4#3#{6bdd1fc6-810f-11d0-bec7-08002be2092f}", CameraBrandHint.Sony)]
    [InlineData(@"\\?\USB#VID_046D&PID_C52B#4#{a5dcbf10-6530-11d2-901f-00c04fb951ed}", CameraBrandHint.Unknown)]
    [InlineData(null, CameraBrandHint.Unknown)]
    public void Brand_hint_comes_from_the_vendor_id_in_the_device_path(string? path, CameraBrandHint expected)
    {
        Assert.Equal(expected, Win32DeviceWatcher.DetectBrandHint(path));
    }

    [Fact]
    public void Readiness_polls_stop_at_the_first_ready_answer()
    {
        int nikon = 0, canon = 0, sony = 0;

        // Each delegate counts its calls and answers ready on the third, with a limit of 10
        // attempts. All three polls must therefore stop after exactly three calls and return true.
        Assert.True(Win32DeviceWatcher.PollNikonDeviceReady(() => ++nikon < 3 ? Win32DeviceWatcher.PTP_RC_DEVICE_BUSY : Win32DeviceWatcher.PTP_RC_OK, null, 10, 1));
        Assert.True(Win32DeviceWatcher.PollCanonSessionReady(() => ++canon < 3 ? Win32DeviceWatcher.EDS_ERR_OBJECT_NOTREADY : Win32DeviceWatcher.EDS_ERR_OK, IntPtr.Zero, 10, 1));
        Assert.True(Win32DeviceWatcher.PollSonySdioHandshake(() => ++sony >= 3, null, 10, 1));

        Assert.Equal(new[] { 3, 3, 3 }, new[] { nikon, canon, sony });
    }

    [Fact]
    public void Readiness_polls_give_up_after_their_retry_limit_or_at_once_on_an_error()
    {
        int nikon = 0, canon = 0, sony = 0;
        // With a busy answer every time, each poll uses exactly its 4 allowed attempts and returns
        // false. For Nikon, WIN32_ERROR_BUSY counts as busy just as PTP_RC_DEVICE_BUSY does above.
        Assert.False(Win32DeviceWatcher.PollNikonDeviceReady(() => { nikon++; return Win32DeviceWatcher.WIN32_ERROR_BUSY; }, null, 4, 1));
        Assert.False(Win32DeviceWatcher.PollCanonSessionReady(() => { canon++; return Win32DeviceWatcher.EDS_ERR_DEVICE_BUSY; }, IntPtr.Zero, 4, 1));
        Assert.False(Win32DeviceWatcher.PollSonySdioHandshake(() => { sony++; return false; }, null, 4, 1));
        Assert.Equal(new[] { 4, 4, 4 }, new[] { nikon, canon, sony });

        // A code that is neither ready nor busy ends the poll on the first answer.
        nikon = canon = 0;
        Assert.False(Win32DeviceWatcher.PollNikonDeviceReady(() => { nikon++; return 0x2002; }, null, 4, 1));
        Assert.False(Win32DeviceWatcher.PollCanonSessionReady(() => { canon++; return 0x60; }, IntPtr.Zero, 4, 1));
        Assert.Equal(new[] { 1, 1 }, new[] { nikon, canon });
    }
}
