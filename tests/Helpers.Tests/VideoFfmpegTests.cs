/*
 * Runs VideoUtility against real clips that ffmpeg generates. FfmpegClips builds two clips once
 * for the test class in a temp folder with a unique name. Each test then reads, checks,
 * re-encodes, cuts or grabs frames from them. Every ffmpeg call goes through
 * VideoUtility.BuildProcessExecutorWithFFmpegAndCmd, so the app's own command path is the one
 * under test. Tests write their output into subfolders of the fixture folder, and the fixture's
 * Dispose deletes the whole tree when the class is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Helpers.Classes;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Makes two short clips with ffmpeg's own test sources, in a temp folder, through the same
    /// ProcessExecutor VideoUtility uses. ffmpeg must sit in the install folder as ffmpeg.exe; the
    /// test project links it there after build.
    /// </summary>
    public sealed class FfmpegClips : IDisposable
    {
        /// <summary>
        /// The Guid in the name keeps concurrent test runs from sharing or deleting each other's
        /// clips.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "helpers-video-" + Guid.NewGuid().ToString("N"));

        /// <summary>2 s, 320x240 at 25 fps, stereo 44.1 kHz AAC.</summary>
        public string WithAudio => Path.Combine(Folder, "with audio.mp4");

        /// <summary>1 s, 640x360 at 30 fps, no audio.</summary>
        public string Silent => Path.Combine(Folder, "silent.mp4");

        public FfmpegClips()
        {
            // Asserting in the constructor makes a missing ffmpeg fail fixture creation, so every
            // test in the class reports this message rather than a process error.
            var ffmpeg = Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe");
            Assert.True(File.Exists(ffmpeg), $"ffmpeg is expected at {ffmpeg}");
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(AppDirectories.Temp); // the app creates its temp folder at start
            // Two lavfi inputs, a test pattern and a 440 Hz sine, each last 2 s, and -shortest
            // ends the file with the shorter stream. The output name holds a space, so the quotes
            // around the path are required.
            Make($"-f lavfi -i testsrc=size=320x240:rate=25:duration=2 -f lavfi -i sine=frequency=440:sample_rate=44100:duration=2 " +
                 $"-ac 2 -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest \"{WithAudio}\"");
            // With no audio input this clip has a single video stream, which the audio checks rely
            // on.
            Make($"-f lavfi -i testsrc=size=640x360:rate=30:duration=1 -c:v libx264 -pix_fmt yuv420p \"{Silent}\"");
        }

        /// <summary>
        /// Recursive delete also removes every per-test subfolder made by NewFolder.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);

        private static void Make(string args)
        {
            // -y overwrites without prompting, and -loglevel error limits stderr to errors, so the
            // assertion message shows only the failure.
            var result = VideoUtility.BuildProcessExecutorWithFFmpegAndCmd("-hide_banner -loglevel error -y " + args).Execute();
            Assert.True(result.WasExecutionSuccessful(), result.StdError);
        }
    }

    /// <summary>
    /// IClassFixture builds one FfmpegClips for all tests here, so ffmpeg encodes the clips once
    /// rather than per test.
    /// </summary>
    public class VideoFfmpegTests : IClassFixture<FfmpegClips>
    {
        private readonly FfmpegClips _clips;

        public VideoFfmpegTests(FfmpegClips clips) => _clips = clips;

        /// <summary>
        /// Each test gets its own subfolder, so file names such as 1.mp4 cannot collide between
        /// tests.
        /// </summary>
        private string NewFolder()
        {
            var dir = Path.Combine(_clips.Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void VideoInfoIsReadFromFfmpegForClipsWithAndWithoutAudio()
        {
            var info = VideoUtility.GetVideoInfo(_clips.WithAudio);
            Assert.Equal((320, 240, 25d, "h264", "yuv420p"), (info.FrameWidth, info.FrameHeight, info.FramesPerSecond, info.Codec, info.PixelFormat));
            Assert.Equal((44100, "stereo", "aac"), (info.AudioSampleRateInHz, info.AudioChannelsString, info.AudioCodec));
            // The container duration can differ slightly from the requested 2 s, so a ±100 ms
            // window is allowed.
            Assert.InRange(info.Duration.TotalMilliseconds, 1900, 2100);

            var silent = VideoUtility.GetVideoInfo(_clips.Silent);
            Assert.Equal((640, 360, 30d), (silent.FrameWidth, silent.FrameHeight, silent.FramesPerSecond));
            Assert.False(silent.HasAudioStream);
        }

        [Theory]
        [InlineData("with audio", 15, true, false)]
        [InlineData("with audio", 1, false, true)]     // longer than the maximum
        [InlineData("missing", 15, false, false)]      // ffmpeg finds no file
        public void VideoLengthCheckAcceptsOnlyReadableClipsUpToTheMaximum(string clip, int maxSeconds, bool valid, bool tooLong)
        {
            // The missing row points into the fixture folder at a file that is never created.
            var file = clip == "missing" ? Path.Combine(_clips.Folder, "missing.mp4") : _clips.WithAudio;

            // Three outcomes: within the limit (success, not longer); over the limit (failure,
            // isLonger true, info still read); unreadable (failure, isLonger false, info null).
            var result = VideoUtility.IsVideoLengthLessThanOrEqualTo(file, maxSeconds, out var info, out var isLonger);

            Assert.Equal(valid, result.IsSuccessful);
            Assert.Equal(tooLong, isLonger);
            Assert.Equal(clip == "missing", info == null);
        }

        [Fact]
        public void SoundtrackCheckNeedsAnAudioStream()
        {
            // The clip with an AAC track passes, and its sample rate comes back through the out
            // info. The video-only clip fails.
            Assert.True(VideoUtility.IsMp3SoundTrackValid(_clips.WithAudio, out var audio).IsSuccessful);
            Assert.Equal(44100, audio.AudioSampleRateInHz);
            Assert.False(VideoUtility.IsMp3SoundTrackValid(_clips.Silent, out _).IsSuccessful);
        }

        [Fact]
        public void PreRollEncodedToTheMainClipsFormatConcatenatesWithIt()
        {
            var dir = NewFolder();
            var main = VideoUtility.GetVideoInfo(_clips.WithAudio);
            var preRoll = Path.Combine(dir, "pre roll.mp4");
            var joined = Path.Combine(dir, "joined.mp4");

            // A silent 640x360 clip is scaled, cropped, given silent audio and re-timed to match.
            VideoUtility.EncodeVideoForConcatenate(_clips.Silent, main, VideoUtility.GetVideoInfo(_clips.Silent), preRoll, calculateScaleAndCrop: true);
            var encoded = VideoUtility.GetVideoInfo(preRoll);
            // SAR/DAR are left out of the comparison. The message lists the fields that must
            // match, to show which one differs on failure.
            Assert.True(VideoUtility.AreVideosCompatibleForConcatenateOperation(main, encoded, includeSarAndDarStringsInComparison: false),
                $"{encoded.FrameWidth}x{encoded.FrameHeight} {encoded.FramesPerSecond} {encoded.PixelFormat} {encoded.AudioCodecString} {encoded.AudioChannelsString} {encoded.AudioSampleRateInHz}");

            // The null argument leaves out a post-roll, so the joined clip is the 1 s pre-roll
            // plus the 2 s main clip, about 3 s.
            VideoUtility.ConcatenatePreAndPostVideosToVideo(preRoll, _clips.WithAudio, null, joined);

            var result = VideoUtility.GetVideoInfo(joined);
            Assert.Equal((320, 240), (result.FrameWidth, result.FrameHeight));
            Assert.InRange(result.Duration.TotalMilliseconds, 2800, 3300);
        }

        [Fact]
        public void TimelinesAreCutBackToBackAndTheLastIsClampedToTheClip()
        {
            var dir = NewFolder();
            var info = VideoUtility.GetVideoInfo(_clips.WithAudio);
            // Requested spans from a 2 s clip: 800 ms at 1x, then 5000 ms at 0.5x, which reaches
            // past the clip's end, then 500 ms at 2x.
            var requested = new List<VideoTimeline>
            {
                new() { DurationInMilliseconds = 800, Speed = 1 },
                new() { DurationInMilliseconds = 5000, Speed = 0.5 },
                new() { DurationInMilliseconds = 500, Speed = 2 },
            };

            // The number of cuts returned is not asserted. Only the first two speeds and the
            // existence of every cut's file are checked.
            var cuts = VideoUtility.ExtractVideoTimelinesFromVideoToFolder(_clips.WithAudio, dir, info, requested);

            Assert.Equal(new[] { 1d, 0.5 }, cuts.Select(c => c.Speed).Take(2));
            Assert.All(cuts, c => Assert.True(File.Exists(c.OriginalSpeedVideoFileFullPath)));
            // Cut files are named by position starting at 1.
            Assert.Equal(Path.Combine(dir, "1.mp4"), cuts[0].OriginalSpeedVideoFileFullPath);
            Assert.Equal(0, cuts[0].StartTimeInMilliseconds);
            // Each cut starts one frame (40 ms at 25 fps) after the measured end of the one before.
            Assert.Equal(cuts[0].DurationInMilliseconds + 40, cuts[1].StartTimeInMilliseconds);
            // The requested 5000 ms is kept as the user value while the cut itself ends near the
            // 2000 ms clip end (±200 ms).
            Assert.Equal(5000, cuts[1].UserSpecifiedDurationInMilliseconds);
            Assert.InRange(cuts[1].StartTimeInMilliseconds + cuts[1].DurationInMilliseconds, 1800, 2200);
        }

        [Fact]
        public void ThumbIsA640x480FrameAndMp4ThumbsAreRefused()
        {
            var thumb = Path.Combine(NewFolder(), "thumb.jpg");

            // The grab at the centre returns the output path on success. An .mp4 target is refused
            // with null.
            Assert.Equal(thumb, VideoUtility.CreateThumb(_clips.Silent, thumb, grabFrameAtTheCenterOfTheVideo: true));
            Assert.Null(VideoUtility.CreateThumb(_clips.Silent, Path.ChangeExtension(thumb, ".mp4")));

            // ffmpeg given only an input prints that file's stream report to stderr, and the
            // thumb's frame size is read from it.
            var probe = VideoUtility.BuildProcessExecutorWithFFmpegAndCmd($"-hide_banner -i \"{thumb}\"").Execute(false);
            Assert.Contains(", 640x480", probe.StdError);
        }
    }
}
