/*
 * Checks VideoUtility's and VideoTimeline's calculations without starting ffmpeg. Sample stream
 * reports are fed to ParseVideoInfo as lines. Sizes, rotations, type codes, concatenation
 * compatibility, speed labels, output durations and frame lists are compared with numbers worked
 * out by hand. The only disk access is the frame list file that
 * GenerateFilesToProcessListForVideoTimelines writes, which is read back and then deleted. The
 * culture test switches CurrentCulture and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Helpers.Classes;
using Helpers.Enums;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Video calculations without ffmpeg: parsing ffmpeg's stream report, scale-and-crop sizing,
    /// extraction geometry, timelines and their frame lists.
    /// </summary>
    public class VideoTests
    {
        /// <summary>
        /// A full ffmpeg -i report: 1920x1080 at 29.97 fps with SAR 1:1, DAR 16:9, a video bitrate
        /// and one stereo 48 kHz AAC stream. Duration 00:01:02.50 reads as 62.5 s.
        /// </summary>
        private const string LandscapeReport = @"Input #0, mov,mp4,m4a,3gp,3g2,mj2, from 'clip.mp4':
  Metadata:
    major_brand     : isom
  Duration: 00:01:02.50, start: 0.000000, bitrate: 6026 kb/s
  Stream #0:0[0x1](und): Video: h264 (High) (avc1 / 0x31637661), yuv420p(tv, bt709, progressive), 1920x1080 [SAR 1:1 DAR 16:9], 5900 kb/s, 29.97 fps, 29.97 tbr, 30k tbn (default)
    Metadata:
      handler_name    : VideoHandler
  Stream #0:1[0x2](und): Audio: aac (LC) (mp4a / 0x6134706D), 48000 Hz, stereo, fltp, 125 kb/s (default)";

        /// <summary>
        /// A report with no audio stream and a rotate 90 metadata line under the video stream;
        /// 00:00:05.04 is 5040 ms.
        /// </summary>
        private const string RotatedPhoneReport = @"  Duration: 00:00:05.04, start: 0.000000, bitrate: 1200 kb/s
  Stream #0:0(eng): Video: hevc (Main) (hvc1 / 0x31637668), yuv420p(tv, bt709), 1280x720, 1100 kb/s, 30 fps, 30 tbr, 600 tbn (default)
    Metadata:
      rotate          : 90";

        /// <summary>
        /// The alpha_mode line is what marks a clip as usable for an animated overlay; its 720x720
        /// frame makes it square.
        /// </summary>
        private const string AnimatedOverlayReport = @"  Duration: 00:00:03.00, start: 0.000000, bitrate: 800 kb/s
  Stream #0:0: Video: vp9 (Profile 0), yuv420p(tv), 720x720, SAR 1:1 DAR 1:1, 25 fps, 25 tbr, 1k tbn (default)
    Metadata:
      alpha_mode      : 1";

        /// <summary>
        /// This report holds only an audio stream, so it is parsed with audioOnly set.
        /// </summary>
        private const string Mp3Report = @"  Duration: 00:03:10.20, start: 0.025057, bitrate: 192 kb/s
  Stream #0:0: Audio: mp3, 44100 Hz, stereo, fltp, 192 kb/s";

        /// <summary>
        /// Replacing "\r\n" first leaves no trailing '\r' on any line, whatever line endings this
        /// source file has.
        /// </summary>
        private static VideoInfo Parse(string report, bool audioOnly = false) =>
            VideoUtility.ParseVideoInfo(report.Replace("\r\n", "\n").Split('\n'), "clip", audioOnly);

        [Fact]
        public void StreamReportGivesSizeRateFormatsAudioAndDuration()
        {
            var info = Parse(LandscapeReport);

            Assert.Equal(TimeSpan.FromSeconds(62.5), info.Duration);
            Assert.Equal((1920, 1080, 29.97), (info.FrameWidth, info.FrameHeight, info.FramesPerSecond));
            Assert.Equal(("h264", "yuv420p", "1:1", "16:9", "5900 kb/s"), (info.Codec, info.PixelFormat, info.SarString, info.DarString, info.BitRateString));
            Assert.Equal(("aac", 48000, "stereo", "fltp"), (info.AudioCodec, info.AudioSampleRateInHz, info.AudioChannelsString, info.AudioFrameFormat));
            Assert.Equal((1, 1), (info.VideoStreamsCount, info.AudioStreamsCount));
            // With no rotate line, Rotate stays 0 and the flag stays false.
            Assert.Equal((0, false, false), (info.Rotate, info.HasMetadataRotateLine, info.IsCompatibleForVideoAnimatedOverlay));
            Assert.Equal(VideoTypeEnum.Landscape, info.GetVideoTypeEnumBasedOnResolution());
        }

        [Fact]
        public void RotateTagAlphaModeAndAudioOnlyReportsAreRead()
        {
            var phone = Parse(RotatedPhoneReport);
            Assert.Equal((90, true, "hevc", 30d), (phone.Rotate, phone.HasMetadataRotateLine, phone.Codec, phone.FramesPerSecond));
            Assert.False(phone.HasAudioStream);
            Assert.Equal(TimeSpan.FromMilliseconds(5040), phone.Duration);

            var overlay = Parse(AnimatedOverlayReport);
            Assert.True(overlay.IsCompatibleForVideoAnimatedOverlay);
            Assert.Equal(VideoTypeEnum.Square, overlay.GetVideoTypeEnumBasedOnResolution());

            var mp3 = Parse(Mp3Report, audioOnly: true);
            // In audio-only mode no video stream is needed, so the frame width stays 0 while the
            // audio fields and count are filled.
            Assert.Equal(("mp3", 44100, 0, 1), (mp3.AudioCodec, mp3.AudioSampleRateInHz, mp3.FrameWidth, mp3.AudioStreamsCount));
            Assert.Equal(TimeSpan.FromSeconds(190.2), mp3.Duration);
        }

        [Theory]
        [InlineData("  Duration: 00:00:01.00, start: 0.000000, bitrate: 1 kb/s")] // no stream at all
        [InlineData("  Stream #0:0: Video: h264 (High), yuv420p, 640x480, 25 tbr")] // no fps field
        [InlineData("  Stream #0:0: Video: h264")] // nothing after the codec
        [InlineData("  Stream #0:0: Audio: mp3, 44100 Hz, stereo, fltp")] // audio only, read as a video
        public void ReportWithoutAUsableVideoStreamThrows(string report)
        {
            // Only the fact that parsing throws is checked, not the exception type.
            Assert.ThrowsAny<Exception>(() => Parse(report));
        }

        [Theory]
        [InlineData(1920, 1080, 640, 480, 852, 480)]   // 853 is odd and drops to 852
        [InlineData(1080, 1920, 640, 480, 640, 1138)]
        [InlineData(1280, 720, 720, 720, 1280, 720)]
        public void ScaledSizeCoversTheCropBoxWithEvenSides(int sw, int sh, int cw, int ch, int ew, int eh)
        {
            var scaled = VideoUtility.CalculateScaledSizeBeforeCropping(new Size(sw, sh), new Size(cw, ch));
            Assert.Equal(new Size(ew, eh), scaled);
            // The scaled frame must cover the crop box on both sides so that cropping never leaves
            // a border.
            Assert.True(scaled.Width >= cw && scaled.Height >= ch);
        }

        [Theory]
        // width, height, rotate tag, live view rotation -> rotation, scale, final (target 640x480)
        [InlineData(1280, 720, 90, 1, 0, 480, 640, 480, 640)]   // tagged file: ffmpeg rotates, box swapped
        [InlineData(1280, 720, 180, 1, 0, 640, 480, 640, 480)]
        [InlineData(1280, 720, 0, 1, 1, 640, 480, 480, 640)]    // landscape frame, live view rotation applied
        [InlineData(720, 1280, 0, 3, 0, 480, 640, 480, 640)]    // portrait frame, feed already counter-rotated
        [InlineData(720, 1280, 0, 2, 2, 640, 480, 640, 480)]
        public void ExtractionParametersFollowTheRotateTagOrTheLiveViewRotation(
            int width, int height, int rotateTag, int liveViewRotation, int rotation, int scaleW, int scaleH, int finalW, int finalH)
        {
            var info = new VideoInfo { FrameWidth = width, FrameHeight = height, Rotate = rotateTag, HasMetadataRotateLine = rotateTag != 0 };
            var p = VideoUtility.DeriveExtractionParameters(info, 640, 480, liveViewRotation);
            Assert.Equal((rotation, scaleW, scaleH, finalW, finalH), (p.Rotation, p.ScaleWidth, p.ScaleHeight, p.FinalWidth, p.FinalHeight));
            // The transpose filter text holds "transpose=clock" once per quarter turn, so pieces
            // minus one gives the count; rotation 2 gives two.
            Assert.Equal(rotation, VideoUtility.GetTransposeArgsForRotation(rotation).Split("transpose=clock").Length - 1);
        }

        [Theory]
        [InlineData(1920, 1080, 1, VideoTypeEnum.Landscape, BoothAssetTypeEnum.VideoAnimatedOverlayLandscape)]
        [InlineData(1080, 1920, 2, VideoTypeEnum.Portrait, BoothAssetTypeEnum.VideoAnimatedOverlayPortrait)]
        [InlineData(720, 720, 3, VideoTypeEnum.Square, BoothAssetTypeEnum.VideoAnimatedOverlaySquare)]
        public void VideoTypeCodesEnumsAndOverlayAssetTypesAgree(int width, int height, int code, VideoTypeEnum type, BoothAssetTypeEnum overlay)
        {
            var info = new VideoInfo { FrameWidth = width, FrameHeight = height };
            Assert.Equal(type, info.GetVideoTypeEnumBasedOnResolution());
            Assert.Equal(type, VideoUtility.GetVideoTypeEnumFromVideoType(code));
            Assert.Equal(overlay, VideoUtility.GetVideoAnimatedOverlayBoothAssetTypeForVideoType(code));
            Assert.Equal(overlay, VideoUtility.GetVideoAnimatedOverlayBoothAssetTypeForVideoTypeEnum(type));
            // Each frame shape is compatible with its own video type and no other.
            Assert.All(Enum.GetValues<VideoTypeEnum>(), t => Assert.Equal(t == type, info.IsAspectRatioCompatibleWithVideoType(t)));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("SarString", true)]   // SAR/DAR left out of the comparison
        [InlineData("FrameWidth", false)]
        [InlineData("PixelFormat", false)]
        [InlineData("AudioSampleRateInHz", false)]
        [InlineData("AudioChannelsString", false)]
        [InlineData("AudioStreamsCount", false)]
        public void ClipsConcatenateOnlyWhenStreamsSizeRateAndAudioMatch(string changed, bool compatible)
        {
            var a = Parse(LandscapeReport);
            // Cloning gives a twin of the parsed info, so each row changes exactly one field.
            var b = (VideoInfo)a.Clone();
            switch (changed)
            {
                case "SarString": b.SarString = "4:3"; break;
                case "FrameWidth": b.FrameWidth = 1280; break;
                case "PixelFormat": b.PixelFormat = "yuvj420p"; break;
                case "AudioSampleRateInHz": b.AudioSampleRateInHz = 44100; break;
                case "AudioChannelsString": b.AudioChannelsString = "mono"; break;
                case "AudioStreamsCount": b.AudioStreamsCount = 0; break;
            }

            // Without SAR/DAR in the comparison, a SAR change alone still counts as compatible;
            // any other listed change does not.
            Assert.Equal(compatible, VideoUtility.AreVideosCompatibleForConcatenateOperation(a, b, includeSarAndDarStringsInComparison: false));
            // The default comparison includes SAR/DAR, so only the unchanged row is compatible
            // there.
            Assert.Equal(changed == null, VideoUtility.AreVideosCompatibleForConcatenateOperation(a, b));
        }

        [Theory]
        [InlineData(0.125, "0.125x", 240, true, false)]
        [InlineData(0.25, "0.25x", 120, true, false)]
        [InlineData(0.5, "0.50x", 60, true, false)]
        [InlineData(0.75, "0.75x", 60, true, false)]
        [InlineData(1, "1x", 30, false, false)]
        [InlineData(1.25, "1.25x", 30, false, true)]
        [InlineData(1.5, "1.50x", 30, false, true)]
        [InlineData(1.75, "1.75x", 30, false, true)]
        [InlineData(2, "2x", 30, false, true)]
        [InlineData(4, "4x", 30, false, true)]
        [InlineData(5, "5x", 30, false, true)]
        [InlineData(6, "6x", 30, false, true)]
        [InlineData(7, "7x", 30, false, true)]
        [InlineData(8, "8x", 30, false, true)]
        public void EachTimelineSpeedHasItsLabelPtsMultiplierAndFrameRate(double speed, string label, int fps, bool turtle, bool rabbit)
        {
            var t = new VideoTimeline { Speed = speed, UserSpecifiedDurationInMilliseconds = 1500 };
            Assert.Equal(label, t.SpeedStringValue);
            // 1500 ms is written in seconds as 1.5s ahead of the speed label.
            Assert.Equal("1.5s @ " + label, t.UserSpecifiedDurationAndSpeedStringValue);
            // The pts multiplier stretches time by 1 / speed.
            Assert.InRange(double.Parse(t.PtsMultiplierValue, CultureInfo.InvariantCulture) * speed, 0.99, 1.01);
            Assert.Equal(fps, t.RecommendedFps);
            Assert.Equal($"Recommended framerate: {fps} fps", t.RecommendedFpsText);
            Assert.Equal((turtle, rabbit), (t.IsTurtleIconVisible, t.IsRabbitIconVisible));
        }

        [Fact]
        public void TimelineOutputStartsDurationAndFrameCountFollowTheSpeeds()
        {
            // Output lengths are duration/speed: 3000/2 = 1500, 1000/0.25 = 4000, 2000/1 = 2000.
            // That gives starts 0, 1500 and 5500, and a total of 7500 ms.
            var timelines = new List<VideoTimeline>
            {
                new() { DurationInMilliseconds = 3000, Speed = 2 },
                new() { DurationInMilliseconds = 1000, Speed = 0.25 },
                new() { DurationInMilliseconds = 2000, Speed = 1 },
            };

            VideoTimeline.RecalculateOutputAdjustedStartTimes(timelines);

            Assert.Equal(new[] { 0d, 1500, 5500 }, timelines.Select(t => t.OutputAdjustedStartTimeInMilliseconds));
            Assert.Equal(("1.5s", "5.5s"), (timelines[1].StartTimeStringValue, timelines[1].EndTimeStringValue));
            Assert.Equal(7500, VideoTimeline.CalculateAdjustedFinalVideoDurationInMilliseconds(timelines));
            // 7500 ms at 30 fps is 225 frames. With 2 as the last argument it is 113, half of 225
            // rounded up.
            Assert.Equal(225, VideoTimeline.CalculateRequiredFramesToGenerateVideoTimelines(timelines, 30, 1));
            Assert.Equal(113, VideoTimeline.CalculateRequiredFramesToGenerateVideoTimelines(timelines, 30, 2));
            // 1000/0.75 is about 1333.3, plus 1000 makes about 2333.3, and the expected total is
            // 2334.
            Assert.Equal(2334, VideoTimeline.CalculateAdjustedFinalVideoDurationInMilliseconds(new List<VideoTimeline>
            {
                new() { DurationInMilliseconds = 1000, Speed = 0.75 },
                new() { DurationInMilliseconds = 1000, Speed = 1 },
            }));
        }

        [Fact]
        public void TimelineKeepsItsValuesThroughTheStoredFormInAnyCulture()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                // German formatting uses a comma for decimals, so this row shows the stored
                // strings still use '.' and parse back exactly.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var original = new VideoTimeline { DurationInMilliseconds = 2500, Speed = 0.75, StartTimeInMilliseconds = 1250 };

                var stored = original.ConvertToLBTimeline();
                var restored = VideoTimeline.BuildFromLBTimeline(stored);

                // The stored form holds seconds: 2500 ms becomes "2.5" and 1250 ms becomes "1.25".
                Assert.Equal(("2.5", "0.75", "1.25"), (stored.Duration, stored.Speed, stored.StartTime));
                Assert.Equal((2500, 0.75, 1250), (restored.DurationInMilliseconds, restored.Speed, restored.StartTimeInMilliseconds));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Theory]
        [InlineData(0.5)]
        [InlineData(2)]
        public void SlowMotionFrameListRepeatsOrSkipsSourceFramesBySpeed(double speed)
        {
            // 60 source frames at 30 fps (2 s); the first second at the given speed, then 600 ms at 1x; 30 fps out.
            var jpgs = Enumerable.Range(1, 60).Select(i => $"/frames/{i:00000}.jpg").ToList();
            var timelines = new List<VideoTimeline>
            {
                new() { StartTimeInMilliseconds = 0, DurationInMilliseconds = 1000, Speed = speed },
                new() { StartTimeInMilliseconds = 1000, DurationInMilliseconds = 600, Speed = 1 },
            };
            var included = new List<string>();
            Directory.CreateDirectory(AppDirectories.Temp); // the app creates its temp folder at start

            // The call writes a list file and fills included with the frame paths it lists, in
            // order.
            var listFile = VideoUtility.GenerateFilesToProcessListForVideoTimelines(1, 30, 2000, jpgs, timelines, true, included, 30);
            var lines = File.ReadAllLines(listFile);
            File.Delete(listFile);

            // Frames are listed in order, each followed by its output duration, and the last frame once more.
            Assert.Equal(included.Select(VideoUtility.GenerateCommandTextForFilesToConcatenateList), lines.Where((_, i) => i % 2 == 0 && i < lines.Length - 1));
            Assert.All(lines.Where((_, i) => i % 2 == 1), l => Assert.Equal("duration 0.033", l));
            // The final line repeats the last listed frame, which is the third line from the end.
            Assert.Equal(lines[^3], lines[^1]);
            Assert.Equal(included.OrderBy(f => f, StringComparer.Ordinal), included);
            Assert.Equal("/frames/00001.jpg", included[0]);
            // 1600 ms at 30 fps is 48 frames in, and with names counted from 1 that is file 00049.
            Assert.InRange(int.Parse(Path.GetFileNameWithoutExtension(included[^1])), 48, 50); // 1600 ms is frame 49

            // As many 30 fps frames as the timelines last at their speeds, split into back-to-back output spans
            // (each switch lags the source clock by one step, so spans are exact only to a few frames).
            var expected = VideoTimeline.CalculateRequiredFramesToGenerateVideoTimelines(timelines, 30, 1);
            Assert.InRange(included.Count, expected - 2, expected + 2);
            // At 0.5x the first second stretches to about 2000 ms of output, and at 2x it shrinks
            // to about 500 ms.
            Assert.InRange(timelines[0].AdjustedSpeedVideoDurationInMilliseconds, (int)(1000 / speed) - 100, (int)(1000 / speed) + 100);
            Assert.Equal(0, timelines[0].AdjustedSpeedVideoStartTimeInMilliseconds);
            // Output spans are back to back, with the next span starting one millisecond after the
            // previous end.
            Assert.Equal(timelines[0].AdjustedSpeedVideoEndTimeInMilliseconds + 1, timelines[1].AdjustedSpeedVideoStartTimeInMilliseconds);
            Assert.InRange(timelines[1].AdjustedSpeedVideoDurationInMilliseconds, 600 - 100, 600 + 100); // within 3 frames
        }
    }
}
