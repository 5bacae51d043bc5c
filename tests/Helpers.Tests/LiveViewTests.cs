using System;
using System.Threading;
using Helpers.Classes;
using Helpers.Classes.Diagnostics;
using Helpers.Enums;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Live view mirroring rules, sharpen profiles by their stored names, and the Canon shutdown clock.
    /// </summary>
    public class LiveViewTests
    {
        /// <summary>
        /// Capture screen without a photo preview, live view on the start screen. When greenscreen or
        /// AI removal is applied live, the UI mirrors instead of the CPU; otherwise the CPU mirrors.
        /// </summary>
        [Theory]
        //          mirror gs     liveGs ai     aiLive  cpu    gpuCap gpuStart
        [InlineData(false, true,  true,  false, false,  false, false, false)]
        [InlineData(true,  false, false, false, false,  true,  false, false)]
        [InlineData(true,  false, true,  false, true,   true,  false, false)] // live flags without the features
        [InlineData(true,  true,  true,  false, false,  false, true,  true)]
        [InlineData(true,  true,  false, false, false,  true,  true,  false)]
        [InlineData(true,  true,  false, true,  true,   false, true,  true)]  // AI live, greenscreen not
        [InlineData(true,  false, false, true,  true,   false, true,  true)]
        [InlineData(true,  false, false, true,  false,  true,  true,  false)]
        public void MirrorHappensOnTheCpuUnlessACompositeIsAppliedLive(
            bool mirror, bool gs, bool liveGs, bool ai, bool aiLive, bool cpu, bool gpuCapture, bool gpuStart)
        {
            Assert.Equal(cpu, LiveViewMirrorRules.ShouldCpuMirrorLiveView(mirror, gs, ai, liveGs, aiLive));
            Assert.Equal(gpuCapture, LiveViewMirrorRules.ShouldGpuMirrorCaptureLiveView(mirror, gs, ai, false));
            Assert.Equal(gpuStart, LiveViewMirrorRules.ShouldGpuMirrorStartScreenLiveView(mirror, true, gs, ai, liveGs, aiLive));
        }

        [Fact]
        public void NoGpuMirrorWhileAPhotoPreviewShowsOrWithoutStartScreenLiveView()
        {
            Assert.False(LiveViewMirrorRules.ShouldGpuMirrorCaptureLiveView(true, true, true, isPhotoPreviewBeingDisplayed: true));
            Assert.False(LiveViewMirrorRules.ShouldGpuMirrorStartScreenLiveView(true, false, true, true, true, true));
        }

        [Theory]
        [InlineData("Standard", SharpenProfileEnum.Medium)]
        [InlineData("Low", SharpenProfileEnum.Low)]
        [InlineData("High", SharpenProfileEnum.High)]
        [InlineData("None", SharpenProfileEnum.None)]
        [InlineData("Medium", SharpenProfileEnum.None)]   // Medium is stored as "Standard"
        [InlineData("standard", SharpenProfileEnum.None)] // names are case-sensitive
        public void SharpenProfileIsFoundByItsStoredName(string name, SharpenProfileEnum expected)
        {
            Assert.Equal(expected, SharpenProfileForDropdown.GetSharpenProfileEnumByName(name));
        }

        [Fact]
        public void ShutdownClockIsEmptyUntilStampedAndRestartsOnEachStamp()
        {
            // This is the only test that stamps the process-wide tracker.
            Assert.Null(CanonShutdownTracker.TimeSinceLastShutdown());

            CanonShutdownTracker.StampShutdownNow();
            Assert.Equal(DateTimeKind.Utc, CanonShutdownTracker.LastShutdownUtc.Value.Kind);
            Thread.Sleep(60);
            var elapsed = CanonShutdownTracker.TimeSinceLastShutdown().Value;
            Assert.InRange(elapsed, TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(30));

            CanonShutdownTracker.StampShutdownNow();
            Assert.True(CanonShutdownTracker.TimeSinceLastShutdown().Value < elapsed);
        }
    }
}
