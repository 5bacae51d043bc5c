using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media;
using Helpers.Enums;
using Newtonsoft.Json;
using Helpers.Localization;

namespace Helpers.Classes
{
	public class VideoUtility
	{
		public static readonly string[] SupportedVideoExtensions = [".mov", ".m4v", ".mp4", ".avi"];

		public static readonly string[] SupportedVideoExtensionsForThumbnailGeneration =
			[".mov", ".m4v", ".mp4", ".avi", ".webm"];

		public static readonly string HiresEditedSuffix = "_hires_edited";
		public static readonly string Video360Suffix = "_360_video";
		public static readonly string VideoProfileLevelArg = "-profile:v main -level 4.1";
		public static int DesiredEncodedVideoSizeInMB = 5;
		public static readonly string HighResolutionEditedVideosSubFolder = "high_resolution";

		/// <summary>
		/// Dictionary of output video quality as key with corresponding CRF values as Value.
		/// Acceptable CRF range is from 0- 51 with 0 being lossless.
		/// https://ffmpeg.org/ffmpeg-codecs.html#libx264_002c-libx264rgb
		/// </summary>
		public static readonly Dictionary<int, int> OutputVideoQualityAndCrfValues = new()
		{
			{ 0, 28 },
			{ 1, 27 },
			{ 2, 26 },
			{ 3, 25 },
			{ 4, 24 },
			{ 5, 23 },
			{ 6, 22 },
			{ 7, 21 },
			{ 8, 20 },
			{ 9, 19 },
			{ 10, 18 }
		};

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly string EncodedVideosSubFolder = "web";
		private const string WindowsMediaPlayerClsid = "{6BF52A52-394A-11d3-B153-00C04F79FAA6}";

		#region Methods

		public static ValidationResult IsVideoLengthLessThanOrEqualTo(string videoFile, int maxVideoLengthInSeconds,
			out VideoInfo videoInfo, out bool isVideoLengthGreaterThanMaxLength)
		{
			var maxVideoLengthTimeSpan = TimeSpan.FromSeconds(maxVideoLengthInSeconds);
			isVideoLengthGreaterThanMaxLength = false;
			try
			{
				videoInfo = GetVideoInfo(videoFile);

				if (videoInfo.Duration.TotalSeconds <= 0)
				{
					return ValidationResult.GetFailedValidationResult(
						GlobalText.Instance.Warning_Message_Invalid_video_file_specified);
				}

				// CompareTo returns 1 only when the duration is strictly longer, so a clip of
				// exactly the maximum length passes.
				if (videoInfo.Duration.CompareTo(maxVideoLengthTimeSpan) == 1)
				{
					isVideoLengthGreaterThanMaxLength = true;
					return ValidationResult.GetFailedValidationResult(GlobalText.Instance
						.Warning_Message_The_video_s_duration_is_longer_than_the_maximum_duration_of_maxVideoLengthInSeconds_seconds
						.Replace("{maxVideoLengthInSeconds}", maxVideoLengthInSeconds.ToString()));
				}

				return ValidationResult.GetSuccessfulValidationResult();
			}
			catch (Exception)
			{
				videoInfo = null;
				return ValidationResult.GetFailedValidationResult(
					GlobalText.Instance.Warning_Message_Invalid_video_file_specified);
			}
		}

		public static ValidationResult IsPreRollVideoValid(string videoFile, out VideoInfo videoInfo)
		{
			// Pre-roll and post-roll clips are limited to 15 seconds.
			return IsVideoLengthLessThanOrEqualTo(videoFile, 15, out videoInfo, out _);
		}

		public static ValidationResult IsPostRollVideoValid(string videoFile, out VideoInfo videoInfo)
		{
			return IsVideoLengthLessThanOrEqualTo(videoFile, 15, out videoInfo, out _);
		}

		public static ValidationResult IsMp3SoundTrackValid(string videoFile, out VideoInfo audioInfo)
		{
			try
			{
				audioInfo = GetVideoInfo(videoFile, true);

				// A file with no audio stream is rejected before its duration is checked.
				if (!audioInfo.HasAudioStream)
				{
					return ValidationResult.GetFailedValidationResult(
						GlobalText.Instance.Warning_Message_Invalid_MP3_file_specified);
				}

				if (audioInfo.Duration.TotalSeconds <= 0)
				{
					return ValidationResult.GetFailedValidationResult(
						GlobalText.Instance.Warning_Message_Invalid_MP3_file_specified);
				}

				return ValidationResult.GetSuccessfulValidationResult();
			}
			catch (Exception)
			{
				audioInfo = null;
				return ValidationResult.GetFailedValidationResult(
					GlobalText.Instance.Warning_Message_Invalid_MP3_file_specified);
			}
		}

		/// <summary>
		/// Calculates the scaled video size (the size of the video before cropping) knowing the source video size and the target video size.
		/// </summary>
		/// <param name="sourceVideoSize">Source video size.</param>
		/// <param name="targetCropSize">Target crop size.</param>
		/// <returns>The scaled video size (the size of the video before cropping).</returns>
		public static Size CalculateScaledSizeBeforeCropping(Size sourceVideoSize, Size targetCropSize)
		{
			// The larger of the two ratios is used, so the scaled frame covers the crop box on
			// both sides. Example: source 1920x1080 to crop 640x480. widthRatio is 0.333 and
			// heightRatio is 0.444, so the height becomes 480 and the width round(1920 * 0.444) =
			// 853. That odd 853 becomes 852, then the crop takes the middle 640x480.
			var widthRatio = (double)targetCropSize.Width / sourceVideoSize.Width;
			var heightRatio = (double)targetCropSize.Height / sourceVideoSize.Height;

			int scaleWidth, scaleHeight;

			// When the ratios are equal, the else branch is taken and the height is set from the
			// target.
			if (widthRatio > heightRatio)
			{
				scaleWidth = targetCropSize.Width;
				scaleHeight = (int)Math.Round(sourceVideoSize.Height * widthRatio);

				// The following code of this IF is need due to issues when exactly the same value is scaled in width and height, ex. 720x1280 | 720x720
				if (scaleHeight % 2 != 0)
				{
					scaleHeight--;
				}
			}
			else
			{
				scaleHeight = targetCropSize.Height;
				scaleWidth = (int)Math.Round(sourceVideoSize.Width * heightRatio);

				// The following code of this IF is need due to issues when exactly the same value is scaled in width and height, ex. 720x1280 | 720x720
				if (scaleWidth % 2 != 0)
				{
					scaleWidth--;
				}
			}

			return new Size(scaleWidth, scaleHeight);
		}

		/// <summary>
		/// Create the thumb of the frame specified for the video file provided. We center on the first frame if "grabFrameAtTheCenterOfTheVideo" is set to false,
		/// otherwise we center on the frame which is at the center of the video.
		/// </summary>
		/// <param name="videoFile">Video file needed to take a video thumb of a frame.</param>
		/// <param name="resultFile">The full path of the result file. This method will produce a jpg or png file. As such the result file will have its extension replaced based on the extension needed.</param>
		/// <param name="grabFrameAtTheCenterOfTheVideo">If false, center on the first frame, otherwise we center on the frame which is positioned at the center of the video.</param>
		/// <param name="generateSquareThumbnail">If true, then generates a square thumbnail otherwise generates a landscape thumbnail 4:3, or portrait thumbnail 3:4.</param>
		/// <param name="generateVerticalThumbnailIfNecessary">Set it to true to generate a vertical thumbnail, which is usually needed if a video is vertical.</param>
		/// <param name="thumbnailWidth">The width of the custom thumbnail.</param>
		/// <param name="thumbnailHeight">The height of the custom thumbnail.</param>
		/// <returns>The full path of the result thumbnail, or null if it could not be generated.</returns>
		public static string CreateThumb(string videoFile, string resultFile, bool grabFrameAtTheCenterOfTheVideo = false,
			bool generateSquareThumbnail = false, bool generateVerticalThumbnailIfNecessary = false,
			int thumbnailWidth = 640, int thumbnailHeight = 480)
		{
			var fileExtension = Path.GetExtension(resultFile).ToLower();

			// Can't generate thumb for mp4 files.
			if (fileExtension == ".mp4")
			{
				return null;
			}

			// Initialize
			var fixedResolutionWidth = thumbnailWidth;

			var resultSizeHeight = generateSquareThumbnail ? fixedResolutionWidth : thumbnailHeight;

			var videoInfo = GetVideoInfo(videoFile);

			// Checkout if the video file is vertical or horizontal
			var verticalVideo = videoInfo.Rotate == 90 || videoInfo.Rotate == 270;
			var videoFileResolution = verticalVideo
				? new Size(videoInfo.FrameHeight, videoInfo.FrameWidth)
				: new Size(videoInfo.FrameWidth, videoInfo.FrameHeight);

			// Check req. output thumbnail orientation
			var resultThumbnailSize = verticalVideo && generateVerticalThumbnailIfNecessary
				? new Size(resultSizeHeight, fixedResolutionWidth)
				: new Size(fixedResolutionWidth, resultSizeHeight);

			// Calculate actual output thumb size (before cropping)
			var scaledSizeBeforeCropping = CalculateScaledSizeBeforeCropping(videoFileResolution, resultThumbnailSize);

			// Grab first frame or middle one in the video
			var centerFrameString = grabFrameAtTheCenterOfTheVideo
				? string.Format(CultureInfo.InvariantCulture, " -ss {0} ", videoInfo.Duration.TotalSeconds / 2)
				: string.Empty;

			// Setup cmd
			var cmd = string.Format(
				"{0} -i \"{1}\" -vf thumbnail -frames:v 1 -f image2 -vf \"scale={2}:{3}, crop={4}:{5}\" -loglevel error -y \"{6}\"",
				centerFrameString,
				videoFile,
				scaledSizeBeforeCropping.Width,
				scaledSizeBeforeCropping.Height,
				resultThumbnailSize.Width,
				resultThumbnailSize.Height,
				resultFile);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var result = executor.Execute();

			// Check for successful execution
			if (result.ExitCode != 0)
			{
				Log.Error(result.StdError);
			}

			// The path is returned even when ffmpeg exits non-zero. Only the error is logged.
			return resultFile;
		}

		public static void ReEncodeVideo(int maximumVideoBitRateInKbps, double videoDurationInSeconds, string videoFile, string resultFile, bool justCopyVideo = false)
		{
			var ffmpeg = Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe");
			var tempFileHistory = Path.Combine(AppDirectories.Temp, Path.GetFileNameWithoutExtension(videoFile));

			// -vcodec copy : We just want to copy the video stream
			// -c:a aac : re-encode it as Audio AAC
			// -b:a {3}k : Maximise Audio Quality (Audio stream at 128 kb/s)
			// -movflags faststart : move the moov atom at the start of the file to support pre-rolls
			// -loglevel error : Print any errors to screen
			// -preset veryfast: re-encoding optimizations
			// -crf 23 																// Ideal default CRF for reasonable quality
			// -b:v {2}k 															// Limit Video at the desired Bitmap Rate
			// -maxrate {2}k 														// Limit Maximum rate
			// -bufsize {2}k 														// Rate Control Buffer --> Forces this encoding to fit into a 1 second chunk. It allows us to send the “VBV Buffer Size” option in here to encode the file with enough control that we can be sure that individual portions of the video will fit within the size constraints that we want.
			// -pix_fmt yuv420p 													// Pixel Format yuv420p for compatibility
			// -profile:v main									 	// To support the video as a h.264 main video https://stackoverflow.com/q/1910309/2304797
			// -level 4.1												// Main Level

			string cmd;
			// In copy mode only the audio is re-encoded. The bitrate and profile arguments are
			// passed but not referenced by this format string.
			if (justCopyVideo)
			{
				cmd = string.Format(
					"-y -i \"{0}\" -vcodec copy -c:a aac -b:a {3}k -movflags +faststart -loglevel error -preset veryfast \"{4}\"",
					videoFile,
					VideoProfileLevelArg,
					maximumVideoBitRateInKbps,
					128,
					resultFile);
			}
			else
			{
				cmd = string.Format(
					"-y -i \"{0}\" -vcodec h264 -crf 23 {1} -b:v {2}k -maxrate {2}k -bufsize {2}k -pix_fmt yuv420p -c:a aac -b:a {3}k -movflags +faststart -loglevel error -preset veryfast \"{4}\"",
					videoFile,
					VideoProfileLevelArg,
					maximumVideoBitRateInKbps,
					128,
					resultFile);
			}

			var executor = new ProcessExecutor(ffmpeg, cmd);
			executor.Execute();
		}


		public static void ReEncodeVideoWithTwoPassEncoding(double videoDurationInSeconds, string videoFile, string resultFile)
		{
			var ffmpeg = Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe");
			var passLogFilePrefix = Path.Combine(AppDirectories.Temp, Path.GetFileNameWithoutExtension(videoFile));

			var stats_file = passLogFilePrefix + "-0.log";
			var stats_file_temp = passLogFilePrefix + "-0.log.mbtree";

			// -vcodec h264 : re-encode the video stream as H264
			// -b:v {1}k : Limit Video at the desired Bitrate
			// -pix_fmt yuv420p : Pixel Format yuv420p for compatibility
			// -movflags faststart : move the moov atom at the start of the file to support pre-rolls
			// -loglevel error : Print any errors to screen
			// -preset veryfast: re optimizes what has been done in first pass
			var videoBaseSettings = string.Format(
				"-i \"{0}\" -vcodec h264 -b:v {1}k -pix_fmt yuv420p -movflags +faststart -loglevel error -preset veryfast",
				videoFile,
				2000);

			// First Pass
			var cmd = string.Format(
				"-y {0} -pass 1 -passlogfile \"{1}\" -an -f mp4 nul ",
				videoBaseSettings,
				passLogFilePrefix);

			try
			{
				var executor = new ProcessExecutor(ffmpeg, cmd);
				executor.Execute();

				// Check the stats file to see if the first pass worked
				if (!File.Exists(stats_file))
				{
					return;
				}

				// Second Pass
				cmd = string.Format(
					"-i \"{0}\" {1} -pass 2 -passlogfile \"{2}\" -c:a aac -b:a {3}k \"{4}\" ",
					videoFile,
					videoBaseSettings,
					passLogFilePrefix,
					128,
					resultFile);

				executor = new ProcessExecutor(ffmpeg, cmd);
				executor.Execute();
			}
			finally
			{
				// Cleanup temp
				DirectoryUtility.DeleteFile(stats_file); // [0].log
				DirectoryUtility.DeleteFile(stats_file_temp); // [0].log.mbtree
			}
		}

		public static void AddSilentAudioStreamToVideo(string videoFile, string resultFile)
		{
			var cmd = string.Format(
				"-i \"{0}\" {1} -c:v copy {2} -loglevel error \"{3}\"",
				videoFile,
				"-f lavfi -i anullsrc=r=44100:cl=stereo",
				"-c:a aac -shortest",
				resultFile);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			executor.Execute();
		}


		// https://stackoverflow.com/a/8820450/2304797
		public static void AddMp3AudioStreamToVideo(string videoFile, string audioFile, string resultFile)
		{
			// -stream_loop -1 repeats the soundtrack without end, and -shortest cuts the output
			// when the video ends. A short MP3 therefore loops under a long clip.
			var cmd = string.Format(
				"-i \"{0}\" -stream_loop:1 -1 -i \"{1}\" -map 0:v -map 1:a -c copy -strict -1 -shortest -loglevel error \"{2}\"",
				videoFile,
				audioFile,
				resultFile);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var processExecutionResult = executor.Execute();

			if (!processExecutionResult.WasExecutionSuccessful())
			{
				Log.Error(processExecutionResult.StdError);
				throw new Exception("AddMp3AudioStreamToVideo failed for video: " + videoFile);
			}
		}

		public static void AddOverlayToVideoAndSilentAudioStreamIfNecessary(string videoFile, string resultFile,
			string overlayImageFile, int videoFrameWidth, int videoFrameHeight, bool addSilentAudioStream)
		{
			// Both parts are empty or both are set. The silent source needs -shortest to end with
			// the video.
			var silentAudioStreamCommand = addSilentAudioStream ? "-f lavfi -i anullsrc=r=44100:cl=stereo" : string.Empty;
			var silentAudioStreamParameters = addSilentAudioStream ? "-c:a aac -shortest" : string.Empty;

			// The overlay is scaled down to fit inside the frame, keeping its aspect ratio, and
			// centred. -crf 17 keeps the re-encode close to the source quality.
			var cmd = string.Format(
				"-i \"{0}\" -i \"{1}\" {2} -filter_complex \"[1:v]scale=w={3}:h={4}:force_original_aspect_ratio=decrease [ovrl], [0:v][ovrl]overlay=x=(main_w-overlay_w)/2:y=(main_h-overlay_h)/2\" -vcodec libx264 -crf 17 -preset veryfast {5} -loglevel error \"{6}\"",
				videoFile,
				overlayImageFile,
				silentAudioStreamCommand,
				videoFrameWidth,
				videoFrameHeight,
				silentAudioStreamParameters,
				resultFile);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			executor.Execute();
		}


		public static string GenerateCommandTextForFilesToConcatenateList(string fileName)
		{
			// The file names that contain a single quote will now be properly processed
			var fileNameEscaped = fileName.Replace("'", "'\\''");
			return "file '" + fileNameEscaped + "'";
		}

		public static void ConcatenatePreAndPostVideosToVideo(string preVideo, string originalVideo, string postVideo,
			string outputVideo)
		{
			var hasPreVideo = !string.IsNullOrEmpty(preVideo);
			var hasPostVideo = !string.IsNullOrEmpty(postVideo);

			// The temp list is named by the current time down to the millisecond. Two calls in the
			// same millisecond would write to the same file.
			var tempFile = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".tmp";
			var tempFilePath = Path.Combine(AppDirectories.Temp, tempFile);

			using (var sw = File.CreateText(tempFilePath))
			{
				if (hasPreVideo)
				{
					sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(preVideo));
				}

				sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(originalVideo));

				if (hasPostVideo)
				{
					sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(postVideo));
				}
			}

			// -safe 0 lets the concat list hold absolute paths. -c copy joins without re-encoding,
			// so the inputs must already share codec, size, rate and pixel format, which
			// AreVideosCompatibleForConcatenateOperation checks.
			var cmd = $"-f concat -safe 0 -i \"{tempFilePath}\" -c copy \"{outputVideo}\" -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			executor.Execute();

			// The list file is deleted only after ffmpeg returns. An exception from Execute leaves
			// it in the temp folder.
			DirectoryUtility.DeleteFile(tempFilePath);
		}

		public static void ConcatenatePreAndPostVideosToVideoWithFilterComplex(string preVideo, string originalVideo,
			string postVideo, string outputVideo)
		{
			var cmdArguments = string.Empty;
			var hasPreVideo = !string.IsNullOrEmpty(preVideo);
			var hasPostVideo = !string.IsNullOrEmpty(postVideo);

			// Every input must have both a video and an audio stream, because each one is mapped
			// as [n:v:0][n:a:0]. With neither pre nor post clip the arguments stay empty.
			if (hasPreVideo && hasPostVideo)
			{
				cmdArguments = string.Format(
					"-i \"{0}\" -i \"{1}\" -i \"{2}\" -filter_complex \"[0:v:0][0:a:0][1:v:0][1:a:0][2:v:0][2:a:0]" +
					"concat=n=3:v=1:a=1[outv][outa]\" -map \"[outv]\" -map \"[outa]\" \"{3}\"",
					preVideo,
					originalVideo,
					postVideo,
					outputVideo);
			}
			else if (hasPreVideo)
			{
				cmdArguments = string.Format(
					"-i \"{0}\" -i \"{1}\" -filter_complex \"[0:v:0][0:a:0][1:v:0][1:a:0]concat=n=2:v=1:a=1[outv][outa]\" -map \"[outv]\" -map \"[outa]\" \"{2}\"",
					preVideo,
					originalVideo,
					outputVideo);
			}
			else if (hasPostVideo)
			{
				cmdArguments = string.Format(
					"-i \"{0}\" -i \"{1}\" -filter_complex \"[0:v:0][0:a:0][1:v:0][1:a:0]concat=n=2:v=1:a=1[outv][outa]\" -map \"[outv]\" -map \"[outa]\" \"{2}\"",
					originalVideo,
					postVideo,
					outputVideo);
			}

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmdArguments);
			executor.Execute();
		}

		/// <summary>
		///   Return true if the videos provided are compatible for concatenation, false otherwise.
		///   They cannot be concatenated if they don't have the same Audio Streams, the same Video Streams, the same Frame Width and Height.
		/// </summary>
		public static bool AreVideosCompatibleForConcatenateOperation(VideoInfo video1, VideoInfo video2,
			bool includeSarAndDarStringsInComparison = true)
		{
			// Every stream, frame and audio property must match. SAR and DAR can be left out of
			// the comparison when the caller passes false.
			if (video1.AudioStreamsCount == video2.AudioStreamsCount &&
			    video1.VideoStreamsCount == video2.VideoStreamsCount &&
			    video1.FrameWidth == video2.FrameWidth && video1.FrameHeight == video2.FrameHeight &&
			    video1.FramesPerSecond == video2.FramesPerSecond &&
			    video1.PixelFormat == video2.PixelFormat)
			{
				if (!includeSarAndDarStringsInComparison || video1.SarString == video2.SarString)
				{
					if (!includeSarAndDarStringsInComparison || video1.DarString == video2.DarString)
					{
						if (video1.Codec == video2.Codec && video1.AudioCodecString == video2.AudioCodecString &&
						    video1.AudioChannelsString == video2.AudioChannelsString &&
						    video1.AudioFrameFormat == video2.AudioFrameFormat)
						{
							return video1.AudioSampleRateInHz == video2.AudioSampleRateInHz;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Takes source in this format :
		/// "crop=x,y,width,height, hue=h:0:100,  fps='30.0',   scale=1280:720"
		/// </summary>
		/// <param name="currentIndex">The current index after the last comma that was found within source</param>
		/// <param name="source">The string we want to parse</param>
		/// <returns>The next index where to break, if no other break was found then returns the length of source</returns>
		public static int IndexOfNextCommaNotEnclosedInParenthesis(int currentIndex, string source)
		{
			// Commas inside parentheses belong to one field. Example: in "yuv420p(tv, bt709),
			// 1280x720", the first top-level comma is the one after ")". Unbalanced parentheses
			// make the level go negative or stay positive, and then no comma matches until the
			// line ends.
			int currentParenthesisLevel = 0;
			for (int i = currentIndex; i < source.Length; i++)
			{
				char c = source[i];
				switch (c)
				{
					case '(':
						currentParenthesisLevel = currentParenthesisLevel + 1;
						break;
					case ')':
						currentParenthesisLevel = currentParenthesisLevel - 1;
						break;
					case ',' when currentParenthesisLevel == 0:
						return i;
				}
			}

			// Returning the length, rather than -1, lets callers use the result directly as the
			// end of a Substring.
			return source.Length;
		}

		public static VideoInfo GetVideoInfo(string videoFile, bool isAudioFile = false)
		{
			var cmd = string.Format("-hide_banner -loglevel info -i \"{0}\"", videoFile);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd, null, false);

			var result = executor.Execute(false);

			return ParseVideoInfo(result.StdError.Split(new[] { Environment.NewLine }, StringSplitOptions.None),
				videoFile, isAudioFile);
		}

		public static VideoInfo ParseVideoInfo(string[] stdErrorLines, string videoFile, bool isAudioFile = false)
		{
			// Find out the count of audio stream lines
			var audioStreamsCount =
				stdErrorLines.Where(l =>
					l.StartsWith("  Stream #", StringComparison.Ordinal) && l.Contains(": Audio:")).Count();

			var durationLine = stdErrorLines.Where(l => l.StartsWith("  Duration: ", StringComparison.Ordinal))
				.FirstOrDefault();
			TimeSpan duration;
			if (!string.IsNullOrEmpty(durationLine))
			{
				// We should parse something like
				// Duration: 00:00:47.26, start: 0.000000, bitrate: 6026 kb/s
				var hoursText = durationLine.Substring(12, 2);
				var minutesText = durationLine.Substring(15, 2);
				var secondsText = durationLine.Substring(18, 2);
				var hundredthsText = durationLine.Substring(21, 2);

				var hours = int.Parse(hoursText);
				var minutes = int.Parse(minutesText);
				var seconds = int.Parse(secondsText);
				// The last field is hundredths of a second, so it is multiplied by 10 to get
				// milliseconds. Example: "47.26" gives 47 s and 260 ms.
				var milliseconds = int.Parse(hundredthsText) * 10;

				duration = new TimeSpan(0, hours, minutes, seconds, milliseconds);
			}
			else
			{
				// With no Duration line the duration is zero. The validators above treat zero as
				// an invalid file.
				duration = new TimeSpan();
			}

			var videoStreamDatas =
				stdErrorLines.Where(l =>
					l.StartsWith("  Stream #", StringComparison.Ordinal) && l.Contains(": Video:"));

			var audioStreamData = stdErrorLines.Where(l =>
					l.StartsWith("  Stream #", StringComparison.Ordinal) && l.Contains(": Audio:"))
				.FirstOrDefault();

			var audioFrameFormat = string.Empty;
			var audioChannelsString = string.Empty;
			var audioCodecString = string.Empty;

			var audioSampleRateInHz = 0;
			var audioCodec = string.Empty;
			var audioBitRateParsed = string.Empty;

			// If we just want the information for an audio file, we check here.
			if (isAudioFile || !string.IsNullOrEmpty(audioStreamData))
			{
				// When isAudioFile is true but no audio stream line was found, audioStreamData is
				// null and this call throws. IsMp3SoundTrackValid catches that and reports the
				// file as invalid.
				var nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(0, audioStreamData);

				// A stream line with no top-level comma has no fields after the codec, so there is
				// nothing further to parse.
				if (nextIndex == audioStreamData.Length)
				{
					throw new Exception("Can't retrieve audio info for " + videoFile);
				}

				audioCodecString = audioStreamData.Substring(0, nextIndex)
					.Substring(audioStreamData.IndexOf(": Audio: ", StringComparison.Ordinal) + 9);
				var spaceIndex = audioCodecString.IndexOf(' ');
				audioCodec = spaceIndex == -1 ? audioCodecString : audioCodecString.Substring(0, spaceIndex);

				var startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, audioStreamData);
				var sampleRateString = audioStreamData.Substring(startIndex, nextIndex - startIndex).Trim();
				// The sample rate field looks like "44100 Hz". Only the digits before " Hz" are
				// parsed, and a field without " Hz" throws.
				audioSampleRateInHz = int.Parse(
					sampleRateString.Substring(0,
						sampleRateString.IndexOf(" Hz", StringComparison.Ordinal)),
					CultureInfo.InvariantCulture);

				startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, audioStreamData);
				audioChannelsString = audioStreamData.Substring(startIndex, nextIndex - startIndex).Trim();

				startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, audioStreamData);
				audioFrameFormat = audioStreamData.Substring(startIndex, nextIndex - startIndex).Trim();

				var lastIndex = nextIndex;
				startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, audioStreamData);

				// When the previous field already ended at the end of the line, the search starts
				// past the end and returns the same length again. In that case there is no bitrate
				// field and it stays empty.
				if (nextIndex == lastIndex)
				{
					audioBitRateParsed = string.Empty;
				}
				else
				{
					audioBitRateParsed = audioStreamData.Substring(startIndex,
						nextIndex - startIndex).Trim();
				}
			}

			var videoInfoFirstChunkLine = videoStreamDatas.FirstOrDefault();
			if (!string.IsNullOrEmpty(videoInfoFirstChunkLine) && !isAudioFile)
			{
				var nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(0, videoInfoFirstChunkLine);

				if (nextIndex == videoInfoFirstChunkLine.Length)
				{
					throw new Exception("Can't retrieve video info for " + videoFile);
				}

				var codecString = videoInfoFirstChunkLine.Substring(0, nextIndex)
					.Substring(videoInfoFirstChunkLine.IndexOf(": Video: ", StringComparison.Ordinal) + 9);
				var codecSpaceIndex = codecString.IndexOf(' ');
				var codec = codecSpaceIndex == -1 ? codecString : codecString.Substring(0, codecSpaceIndex);

				var startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, videoInfoFirstChunkLine);
				var pixelFormatString = videoInfoFirstChunkLine.Substring(startIndex, nextIndex - startIndex).Trim();
				// The pixel format keeps only the text before its first parenthesis, so
				// "yuv420p(progressive)" compares as "yuv420p" in
				// AreVideosCompatibleForConcatenateOperation.
				var pixelFormatParenthesisIndex = pixelFormatString.IndexOf('(');
				var pixelFormat = pixelFormatParenthesisIndex == -1
					? pixelFormatString
					: pixelFormatString.Substring(0, pixelFormatParenthesisIndex);

				startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, videoInfoFirstChunkLine);
				var resolutionPlusSarAndDar = videoInfoFirstChunkLine.Substring(startIndex, nextIndex - startIndex)
					.Trim();

				var xIndex = resolutionPlusSarAndDar.IndexOf('x');
				var frameWidth =
					int.Parse(resolutionPlusSarAndDar.Substring(0, xIndex),
						CultureInfo.InvariantCulture);

				var spaceIndex = resolutionPlusSarAndDar.IndexOf(' ');
				// A space before the 'x' means the size token is not the plain "WxH" form. The
				// space is then ignored and the height is read from everything after 'x'.
				if (spaceIndex != -1 && spaceIndex <= xIndex)
				{
					Log.Warn(
						$"[GetVideoInfo] Unexpected frame size format — space before 'x' in: \"{resolutionPlusSarAndDar}\" (file: {videoFile})");
					spaceIndex = -1;
				}

				// tests show there is sometimes an extra null char at the end of the read token, if we do not skip it, the int parse will fail
				var frameHeight = spaceIndex == -1
					// ReSharper disable once ReplaceSubstringWithRangeIndexer
					? int.Parse(resolutionPlusSarAndDar.Substring(xIndex + 1),
						CultureInfo.InvariantCulture)
					// ReSharper disable once ReplaceSubstringWithRangeIndexer
					: int.Parse(
						resolutionPlusSarAndDar.Substring(xIndex + 1,
							spaceIndex - xIndex - 1),
						CultureInfo.InvariantCulture);

				var sarStringIndex = resolutionPlusSarAndDar.IndexOf("SAR ", StringComparison.Ordinal);
				var sarString = string.Empty;

				if (sarStringIndex != -1)
				{
					sarString = resolutionPlusSarAndDar.Substring(sarStringIndex);
					// The search starts at 5 to skip "SAR " and at least one character of the
					// value. The value ends at the next space, or at ']' when no space comes
					// first.
					var sarSpaceIndex = sarString.IndexOf(' ', 5);
					var sarLastIndex = sarString.IndexOf(']');
					if (sarSpaceIndex == -1 || sarSpaceIndex > sarLastIndex)
					{
						sarString = sarString.Substring(4, sarLastIndex - 4); // The last one is ']'
					}
					else
					{
						sarString = sarString.Substring(4, sarSpaceIndex - 4);
					}
				}

				var darStringIndex = resolutionPlusSarAndDar.IndexOf("DAR ", StringComparison.Ordinal);
				var darString = string.Empty;

				if (darStringIndex != -1)
				{
					darString = resolutionPlusSarAndDar.Substring(darStringIndex);
					// Same rule as for SAR. "DAR 16:9]" yields "16:9".
					var darSpaceIndex = darString.IndexOf(' ', 4);
					var darLastIndex = darString.IndexOf(']');
					if (darSpaceIndex == -1 || darSpaceIndex > darLastIndex)
					{
						darString = darString.Substring(4, darLastIndex - 4); // The last one is ']'
					}
					else
					{
						darString = darString.Substring(4, darSpaceIndex - 4);
					}
				}

				startIndex = nextIndex + 1;
				nextIndex = IndexOfNextCommaNotEnclosedInParenthesis(startIndex, videoInfoFirstChunkLine);
				var bitRateParsed = videoInfoFirstChunkLine.Substring(startIndex, nextIndex - startIndex).Trim();

				// Check FPH value
				// Sample  videoInfoFirstChunkLine  =>   "Stream #0:0(eng): Video: h264 (High) (avc1 / 0x31637661), yuv420p(progressive), 1280x720 [SAR 1:1 DAR 16:9], 25151 kb/s, 30 fps, 30 tbr, 33333 tbn (default)"
				// So we need to grab the index of "fps" and go backwards after "," until we have the value !
				var fpsIndex = videoInfoFirstChunkLine.IndexOf(" fps", StringComparison.Ordinal);
				if (fpsIndex == -1)
				{
					throw new Exception(
						$"No fps field found in video stream line: {videoInfoFirstChunkLine} (file: {videoFile})");
				}

				// Searching backward from " fps" finds the comma that opens the fps field.
				// Example: ", 30 fps" gives "30", and ", 29.97 fps" gives 29.97.
				var previousCommaIndex = videoInfoFirstChunkLine.LastIndexOf(',', fpsIndex);
				if (previousCommaIndex == -1)
				{
					previousCommaIndex = 0;
				}

				// inclusion of .Trim() here is to ensure no trace of space before definition of FPS value, if trace of space existed then double.TryParse failed.
				var fpsString = videoInfoFirstChunkLine.Substring(previousCommaIndex + 1, fpsIndex - previousCommaIndex - 1).Trim();
				// The invariant culture keeps '.' as the decimal point whatever the machine locale
				// is.
				var framesPerSecond = double.Parse(fpsString, CultureInfo.InvariantCulture);

				var numberOfVideoStreams = videoStreamDatas.Count();

				// VP9 animated webm will have alpha_mode : 1
				var isCompatibleForVideoAnimatedOverlay = false;
				// Only a single-stream VP9 file is checked for the alpha_mode line that marks an
				// animated overlay with transparency.
				if (codec == "vp9" && numberOfVideoStreams == 1)
				{
					var indexOfCurrentLine = Array.IndexOf(stdErrorLines, videoInfoFirstChunkLine);
					if (indexOfCurrentLine >= 0)
					{
						// fetch the alpha_mode row
						for (var i = indexOfCurrentLine; i < stdErrorLines.Length; i++)
						{
							var line = stdErrorLines[i];
							// The match is exact after lower-casing, including the six leading
							// spaces and the padding before the colon. A line with different
							// spacing is not recognised.
							if (line.ToLower() == "      alpha_mode      : 1")
							{
								isCompatibleForVideoAnimatedOverlay = true;
								break;
							}
						}
					}
				}


				// Get the Rotate information from the metadata
				var rotateInfo =
					stdErrorLines.Where(l => l.StartsWith("      rotate          :", StringComparison.Ordinal))
						.FirstOrDefault();
				int rotate = 0;
				bool hasMetadataRotateLine = false;
				if (!string.IsNullOrEmpty(rotateInfo))
				{
					var lastIndex = rotateInfo.IndexOf(':');
					// The rotate value is read as an int in degrees. Only a non-zero value marks
					// the file as carrying a rotation, and DeriveExtractionParameters relies on
					// that flag.
					rotate = int.Parse(rotateInfo.Substring(lastIndex + 1).Trim(), CultureInfo.InvariantCulture);

					// If the rotate information is not 0, it means the video is considered vertical.
					if (rotate != 0)
					{
						hasMetadataRotateLine = true;
					}
				}

				return new VideoInfo
				{
					Duration = duration,
					BitRateString = bitRateParsed,
					FrameWidth = frameWidth,
					FrameHeight = frameHeight,
					FramesPerSecond = framesPerSecond,
					PixelFormat = pixelFormat,
					PixelFormatString = pixelFormatString,
					CodecString = codecString,
					Codec = codec,
					SarString = sarString,
					DarString = darString,
					VideoStreamsCount = numberOfVideoStreams,
					AudioStreamsCount = audioStreamsCount,

					AudioBitRateString = audioBitRateParsed,
					AudioFrameFormat = audioFrameFormat,
					AudioChannelsString = audioChannelsString,
					AudioSampleRateInHz = audioSampleRateInHz,
					AudioCodecString = audioCodecString,
					AudioCodec = audioCodec,
					IsCompatibleForVideoAnimatedOverlay = isCompatibleForVideoAnimatedOverlay,
					Rotate = rotate,
					HasMetadataRotateLine = hasMetadataRotateLine
				};
			}

			// A requested audio-only parse that found no video line returns just the audio fields.
			// A video parse that found no video line falls through and throws.
			if (isAudioFile)
			{
				return new VideoInfo
				{
					Duration = duration,
					BitRateString = string.Empty,
					FrameWidth = 0,
					FrameHeight = 0,
					FramesPerSecond = 0,
					PixelFormat = string.Empty,
					PixelFormatString = string.Empty,
					CodecString = string.Empty,
					Codec = string.Empty,
					SarString = string.Empty,
					DarString = string.Empty,
					VideoStreamsCount = 0,
					AudioStreamsCount = audioStreamsCount,

					AudioBitRateString = audioBitRateParsed,
					AudioFrameFormat = audioFrameFormat,
					AudioChannelsString = audioChannelsString,
					AudioSampleRateInHz = audioSampleRateInHz,
					AudioCodecString = audioCodecString,
					AudioCodec = audioCodec
				};
			}

			throw new Exception("Can't retrieve video info for " + videoFile);
		}

		public static int GetCrfValueBasedOnOutputVideoQualitySetting()
		{
			// The setting is used as a key directly. Values outside 0 to 10 throw
			// KeyNotFoundException. Higher settings give lower CRF and higher quality, for example
			// 5 gives 23.
			var crfValue = OutputVideoQualityAndCrfValues[Settings.Instance.VideoOutputQuality];
			return crfValue;
		}

		public static void EncodeVideoForConcatenate(string videoFile, VideoInfo desiredVideoInfo,
			VideoInfo actualVideoInfo, string resultFile, int rotation = 0, bool calculateScaleAndCrop = false, string extraVfFilters = "")
		{
			var cmd = BuildEncodeVideoForConcatenateArgs(videoFile, desiredVideoInfo, actualVideoInfo, resultFile,
				rotation, calculateScaleAndCrop, extraVfFilters);

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			executor.Execute();
		}

		internal static string BuildEncodeVideoForConcatenateArgs(string videoFile, VideoInfo desiredVideoInfo,
			VideoInfo actualVideoInfo, string resultFile, int rotation = 0, bool calculateScaleAndCrop = false, string extraVfFilters = "")
		{
			// Base Settings
			var audioSampleRateInHz =
				desiredVideoInfo.AudioSampleRateInHz > 0 ? desiredVideoInfo.AudioSampleRateInHz : 44100;

			string prerollPostrollAudio = string.Empty;
			string prerollPostrollVideo = string.Empty;


			// See here: https://trac.ffmpeg.org/wiki/AudioVolume
			if (actualVideoInfo.HasAudioStream)
			{
				// When the source has audio it is resampled to the desired rate and forced to
				// stereo AAC, so every clip ends up with matching audio for the copy concat.
				prerollPostrollAudio = $"-ar {audioSampleRateInHz} -ac 2 -c:a:0 aac -strict -2 -b:a:0 256k";
			}
			// If the video has no audio stream (silent video), we need to add a silent audio stream before concatenating
			// that kind of videos:
			else
			{
				// anullsrc never ends, and -shortest below stops the output when the video ends.
				prerollPostrollVideo = $"-f lavfi -i anullsrc=r={audioSampleRateInHz}:cl=stereo";
				prerollPostrollAudio = $"-c:a aac -shortest";
			}

			var transposeArgsForRotation = GetTransposeArgsForRotation(rotation);

			// Video Pre Processing to ensure both preroll & postroll video are consistently encoded

			// Calculate Scale and Crop
			var scaleAndCrop = String.Empty;
			if (calculateScaleAndCrop)
			{
				var sourceSize = new Size(actualVideoInfo.FrameWidth, actualVideoInfo.FrameHeight);
				var cropSize = new Size(desiredVideoInfo.FrameWidth, desiredVideoInfo.FrameHeight);
				var scaleBeforeCrop = CalculateScaledSizeBeforeCropping(sourceSize, cropSize);
				scaleAndCrop =
					$"scale={scaleBeforeCrop.Width}:{scaleBeforeCrop.Height},crop={desiredVideoInfo.FrameWidth}:{desiredVideoInfo.FrameHeight}{transposeArgsForRotation}";
			}
			else
			{
				scaleAndCrop = $"scale={desiredVideoInfo.FrameWidth}:{desiredVideoInfo.FrameHeight}{transposeArgsForRotation}";
			}

			// setdar and setsar with 0 clear any aspect ratio carried by the source before
			// scaling. extraVfFilters is appended right after the scale or crop in the same chain,
			// so a non-empty value must begin with a comma.
			var cmd = string.Format(CultureInfo.InvariantCulture,
				"-i \"{0}\" {1} -vcodec libx264 -crf 17 -pix_fmt {2} -vf setdar=dar=0,setsar=sar=0,{3}{8} -loglevel error -preset veryfast -r {4} {5} {6} \"{7}\"",
				videoFile,
				prerollPostrollVideo,
				desiredVideoInfo.PixelFormat,
				scaleAndCrop,
				desiredVideoInfo.FramesPerSecond,
				VideoProfileLevelArg,
				prerollPostrollAudio,
				resultFile,
				extraVfFilters);

			return cmd;
		}

		public static string GetCachedPreRollVideoFileName(string originalVideoFileName)
		{
			return Path.Combine(AppDirectories.Cache,
				"CachedPreRollVideo_" + Path.GetFileNameWithoutExtension(originalVideoFileName) + ".mp4");
		}

		public static string GetCachedPostRollVideoFileName(string originalVideoFileName)
		{
			return Path.Combine(AppDirectories.Cache,
				"CachedPostRollVideo_" + Path.GetFileNameWithoutExtension(originalVideoFileName) + ".mp4");
		}

		public static string GetCachedSlowMoPreRollVideoFileName(string originalVideoFileName)
		{
			return Path.Combine(AppDirectories.Cache,
				"CachedSlowMoPreRollVideo_" + Path.GetFileNameWithoutExtension(originalVideoFileName) + ".mp4");
		}

		public static string GetCachedSlowMoPostRollVideoFileName(string originalVideoFileName)
		{
			return Path.Combine(AppDirectories.Cache,
				"CachedSlowMoPostRollVideo_" + Path.GetFileNameWithoutExtension(originalVideoFileName) + ".mp4");
		}

		public static string GetEncodedFileName(string videoFile)
		{
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(videoFile);

			var indexOfHiresEditedSuffix = fileNameWithoutExtension.IndexOf(HiresEditedSuffix, StringComparison.Ordinal);
			// Everything from the suffix on is dropped. For example, "clip_hires_edited" becomes
			// web\clip.mp4, so edited and unedited sources map to the same encoded name.
			if (indexOfHiresEditedSuffix != -1)
			{
				fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, indexOfHiresEditedSuffix);
			}

			return Path.Combine(AppDirectories.Videos, EncodedVideosSubFolder, fileNameWithoutExtension + ".mp4");
		}

		public static string GetHiresNotEditedFileName(string videoFile)
		{
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(videoFile);

			return Path.Combine(AppDirectories.Videos,
				Path.GetFileNameWithoutExtension(videoFile) + Path.GetExtension(videoFile));
		}

		public static string GetHiresEditedFilename(string videoFile)
		{
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(videoFile);

			return Path.Combine(AppDirectories.Videos,
				Path.GetFileNameWithoutExtension(videoFile) + HiresEditedSuffix + Path.GetExtension(videoFile));
		}

		/// <summary>
		/// Returns true if the file provided is a video file (.mov, .m4v, .mp4, .avi), false otherwise, even if there was an exception.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static bool IsVideoFileNotGifNorBoomerang(string filename)
		{
			try
			{
				if (string.IsNullOrEmpty(filename))
				{
					return false;
				}

				if (IsGifOrBoomerang(filename))
				{
					return false;
				}

				if (!File.Exists(filename))
				{
					return false;
				}

				var fileInfo = new FileInfo(filename);
				var extension = fileInfo.Extension;

				// The extension is lower-cased, so ".MP4" also matches. .webm is not in this list.
				return SupportedVideoExtensions.Contains(extension.ToLower());
			}
			catch (Exception exception)
			{
				Log.Error("Unable to check video type", exception);

				return false;
			}
		}

		/// <summary>
		/// Returns true if the file provided is either in the Animated or Boomerang folder, otherwise returns false.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static bool IsGifOrBoomerang(string filename)
		{
			try
			{
				if (string.IsNullOrEmpty(filename))
				{
					return false;
				}

				if (!File.Exists(filename))
				{
					return false;
				}

				// This is an exact string compare of the parent folder with the configured
				// folders. Subfolders or differently written paths do not match.
				if (Path.GetDirectoryName(filename) == AppDirectories.Animated ||
				    Path.GetDirectoryName(filename) == AppDirectories.Boomerang)
				{
					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				Log.Error("Unable to check video type", exception);

				return false;
			}
		}

		public static void ConcatenateMultipleVideos(List<string> videosToConcatenate, string outputVideo)
		{
			var tempFile = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".tmp";
			var tempFilePath = Path.Combine(AppDirectories.Temp, tempFile);

			using (var sw = File.CreateText(tempFilePath))
			{
				foreach (var s in videosToConcatenate)
				{
					sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(s));
				}
			}

			var cmd = $"-f concat -safe 0 -i \"{tempFilePath}\" -c copy \"{outputVideo}\" -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			executor.Execute();

			DirectoryUtility.DeleteFile(tempFilePath);
		}

		/// <summary>
		/// Returns the transpose args to pass to ffmpeg based on the rotation. 
		/// <list type="bullets">
		/// <item>
		/// <description>The rotation is supposed to be a value of 0, 1, 2 or 3</description>
		/// </item>
		/// <item>
		/// <description>The default value (0) means we do not want to turn any transpose</description>
		/// </item>
		/// <item>
		/// <description>Any other value beyond 3 is mapped back to 0 (that means do not do anything)</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="rotation"></param>
		/// <returns></returns>
		public static string GetTransposeArgsForRotation(int rotation)
		{
			var transposeArgsForRotation = string.Empty;

			// Each step is one quarter turn clockwise. Any value outside 1 to 3, negatives
			// included, gives an empty string. The leading comma lets the result be appended
			// directly to a filter chain.
			switch (rotation)
			{
				case 1:
					transposeArgsForRotation = ",transpose=clock";
					break;

				case 2:
					transposeArgsForRotation = ",transpose=clock,transpose=clock";
					break;

				case 3:
					transposeArgsForRotation = ",transpose=clock,transpose=clock,transpose=clock";
					break;
			}

			return transposeArgsForRotation;
		}

		/// <summary>
		/// Determines the rotation to extract with, the scale dimensions and the final dimensions of the extracted frames.
		/// </summary>
		public static VideoExtractionParameters DeriveExtractionParameters(VideoInfo videoInfo, int targetWidth, int targetHeight, int liveViewRotation)
		{
			int rotationToExtractWith, scaleWidth, scaleHeight, finalWidth, finalHeight;
			if (videoInfo.HasMetadataRotateLine) // metadata from saved file
			{
				// When the file carries a rotate tag, ffmpeg applies it while decoding, so no
				// extra transpose is added. Only the scale box is swapped for 90 and 270.
				rotationToExtractWith = 0; // ffmpeg won't extract with metadata from the file, trust the metadata
				if (videoInfo.Rotate == 90 || videoInfo.Rotate == 270)
				{
					scaleWidth = targetHeight;
					scaleHeight = targetWidth;
				}
				else
				{
					scaleWidth = targetWidth;
					scaleHeight = targetHeight;
				}
			}
			else if (videoInfo.FrameWidth >= videoInfo.FrameHeight) // landscape preview, likely the Animation Player
			{
				rotationToExtractWith = liveViewRotation;
				scaleWidth = targetWidth;
				scaleHeight = targetHeight;
			}
			else if (liveViewRotation == 1 || liveViewRotation == 3) // portrait preview, LV properly counter rotated in the feed
			{
				rotationToExtractWith = 0;
				scaleWidth = targetHeight;
				scaleHeight = targetWidth;
			}
			else
			{
				// Ambiguous screen orientation, likely vertical orientation in landscape mode.
				rotationToExtractWith = liveViewRotation;
				scaleWidth = targetWidth;
				scaleHeight = targetHeight;
			}
			// Rotations 1 and 3 are quarter turns, so the frame after transpose has width and
			// height swapped. Example: scale 640x480 with rotation 1 gives final 480x640.
			if (rotationToExtractWith == 1 || rotationToExtractWith == 3)
			{
				finalWidth = scaleHeight;
				finalHeight = scaleWidth;
			}
			else
			{
				finalWidth = scaleWidth;
				finalHeight = scaleHeight;
			}
			return new()
			{
				Rotation = rotationToExtractWith,
				ScaleWidth = scaleWidth,
				ScaleHeight = scaleHeight,
				FinalWidth = finalWidth,
				FinalHeight = finalHeight,
			};
		}
		public sealed class VideoExtractionParameters
		{
			public int Rotation { get; init; }
			public int ScaleWidth { get; init; }
			public int ScaleHeight { get; init; }
			public int FinalWidth { get; init; }
			public int FinalHeight { get; init; }
		}

		public static void ExtractAllFramesAndAudioFromVideoToFolder(string videoFile, string resultFolder,
			string outputAudioFile, VideoInfo videoInfo, int outputFrameWidth, int outputFrameHeight, int rotation = 0,
			bool calculateScaleAndCrop = false, bool stabilizeVideo = false, string transformsFolder = "")
		{
			var audioCmdPart = string.Empty;

			if (videoInfo.HasAudioStream && !string.IsNullOrEmpty(outputAudioFile))
			{
				audioCmdPart =
					$"-ar {videoInfo.AudioSampleRateInHz} -ac 2 -c:a:0 aac -strict -2 -b:a:0 256k \"{outputAudioFile}\"";
			}

			// Transpose filter needed based on the Rotation, metadata.
			var afterDecodingFilter = GetTransposeArgsForRotation(rotation);

			// Rescaling with aspect ratio if necessary (centering on desired width)
			var scaleAndCrop = string.Empty;
			if (calculateScaleAndCrop)
			{
				var sourceSize = new Size(videoInfo.FrameWidth, videoInfo.FrameHeight);
				var cropSize = new Size(outputFrameWidth, outputFrameHeight);
				var scaleBeforeCrop = CalculateScaledSizeBeforeCropping(sourceSize, cropSize);
				scaleAndCrop = $"scale={scaleBeforeCrop.Width}:{scaleBeforeCrop.Height},crop={outputFrameWidth}:{outputFrameHeight}{afterDecodingFilter}";
			}
			else
			{
				scaleAndCrop = $"scale={outputFrameWidth}:{outputFrameHeight}{afterDecodingFilter}";
			}

			// FPS settings
			string fpsString = videoInfo.FramesPerSecond.ToString(CultureInfo.InvariantCulture);

			// vidstabtransform reads a transform file produced by an earlier detect pass. The
			// executor is given transformsFolder as its working directory, so the file
			// is found there.
			var vidstabCommand = stabilizeVideo ? "vidstabtransform," : string.Empty;

			// Frames are written as 00001.jpg, 00002.jpg and so on. -qscale:v 1 asks for the best
			// JPEG quality. The fps filter runs before scaling, so the frame count follows the
			// rate reported by the parse.
			var cmd =
				$"-i \"{videoFile}\" -qmin 1 -qscale:v 1 -threads {Environment.ProcessorCount} -vf \"{vidstabCommand}fps={fpsString},{scaleAndCrop}\" \"{resultFolder}\\%05d.jpg\" {audioCmdPart} -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd,
				null, true, transformsFolder);
			var processExecutionResult = executor.Execute();

			// Check for successful execution
			if (!processExecutionResult.WasExecutionSuccessful())
			{
				Log.Error(processExecutionResult.StdError);
				throw new Exception("ExtractAllFramesAndAudioFromVideoToFolder failed for video: " + videoFile);
			}
		}

		public static void ReverseVideo(string videoFile, string outputVideo)
		{
			var cmd = $"-i \"{videoFile}\" -vf reverse \"{outputVideo}\" -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var processExecutionResult = executor.Execute();

			if (!processExecutionResult.WasExecutionSuccessful())
			{
				Log.Error(processExecutionResult.StdError);
				throw new Exception("ReverseVideo failed for " + videoFile);
			}
		}

		public static void RemoveAudioStreamFromVideo(string videoFile, string outputVideo)
		{
			var cmd = $"-i \"{videoFile}\" -c copy -an \"{outputVideo}\" -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var processExecutionResult = executor.Execute();

			if (!processExecutionResult.WasExecutionSuccessful())
			{
				Log.Error(processExecutionResult.StdError);
				throw new Exception("RemoveAudioStreamFromVideo failed for " + videoFile);
			}
		}

		public static void SetCorrectVideoFrameRateWithRawBitstreamMethod(string inputVideoFile, string outputVideoFile,
			double desiredFrameRateInFps)
		{
			var tempFileName = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_raw.h264";
			var tempFilePath = Path.Combine(AppDirectories.Temp, tempFileName);

			// Correct But Too Slow: ffmpeg.exe -i input.mp4 -filter:v fps=fps=xx output.mp4       <= 30 minutes for a 2 minutes video

			// Method 1 Is Too Slow Anyway = Super long:
			//ffmpeg -i input.mp4 -filter:v fps=fps={frameRate} -vcodec libx264 -crf 17 output.mp4
			//ffmpeg.exe -i input.mp4 -filter:v fps=fps=24 output.mp4

			// Method 2
			//https://stackoverflow.com/a/9091891/2304797
			//
			//Extract raw H.264 stream from MP4 first using this :
			//./MP4Box -raw 1 Sample.mp4              stored as Sample_track1.h264
			//The file will be generated with the name Sample_track1.h264 (file extension may differ based on the input) in same directory.
			//
			//Then mux that raw bitstream into an MP4 again
			//./MP4Box -add Sample_track1.h264 -fps 33 newMuxed.mp4
			// --fps frame rate is the frame rate of the video.

			// Step 1 - Extract the raw h264 stream
			var cmd =
				$"-i \"{inputVideoFile}\" -map 0:v -c:v copy -bsf:v h264_mp4toannexb \"{tempFilePath}\" -loglevel error";

			var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var firstProcessResult = executor.Execute();

			if (!firstProcessResult.WasExecutionSuccessful())
			{
				Log.Error(firstProcessResult.StdError);
				throw new Exception("SetCorrectVideoFrameRateWithRawBitstreamMethod step 1 failed for " +
				                    inputVideoFile);
			}

			// Step 2
			cmd = string.Format(CultureInfo.InvariantCulture,
				"-fflags +genpts -r {0} -i \"{1}\" -c:v copy \"{2}\" -loglevel error",
				desiredFrameRateInFps,
				tempFilePath,
				outputVideoFile);

			executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
			var secondProcessResult = executor.Execute();

			if (!secondProcessResult.WasExecutionSuccessful())
			{
				Log.Error(secondProcessResult.StdError);
				throw new Exception("SetCorrectVideoFrameRateWithRawBitstreamMethod step 2 failed for " +
				                    inputVideoFile);
			}

			Log.Info($"Video frame rate changed to {desiredFrameRateInFps}");
		}

		public static List<VideoTimeline> ExtractVideoTimelinesFromVideoToFolder(string videoFile, string resultFolder,
			VideoInfo videoInfo, List<VideoTimeline> videoTimelines)
		{
			var extractedVideoTimelines = new List<VideoTimeline>();

			// We calculate the gap to leave between timelines, only if there is more than one timeline
			var gapBetweenTimelines = (int)Math.Ceiling((1 / videoInfo.FramesPerSecond) * 1000); // in milliseconds

			// Need an extension to help FFMPEG determine video size while cutting
			var fileExtension = Path.GetExtension(videoFile).ToLower();

			var videoInfoDurationInMilliseconds = videoInfo.Duration.TotalMilliseconds;
			var count = 1; // Will be used for naming the file to output
			var currentStartTime = 0; // Will be used for ffmpeg to know where to cut

			// For each timeline specified, cut the video with ffmpeg using the speed specified
			foreach (var videoTimeline in videoTimelines)
			{
				// If the file is already fully scanned, no need to scan it again
				if (currentStartTime > videoInfoDurationInMilliseconds)
				{
					break;
				}

				// We get the start time
				var start = TimeSpan.FromMilliseconds(currentStartTime);
				var startString = start.ToString("c");

				// We get the duration
				var maximumForVideo = videoInfoDurationInMilliseconds - currentStartTime;
				// The last segment is clamped to what is left of the video. Example: 10000 ms
				// total, start 8000, request 5000 gives a 2000 ms cut.
				var end = TimeSpan.FromMilliseconds(Math.Min(videoTimeline.DurationInMilliseconds, maximumForVideo));
				var endString = end.ToString("c");

				// We build the output video path
				var outputVideoFileName = count + fileExtension;
				var outputVideoFileNameFullPath = Path.Combine(resultFolder, outputVideoFileName);

				// Build the command to cut the video
				// We do not re-encode the cut, so that it is as fast as possible
				var cmd =
					$"-ss {startString} -t {endString} -i \"{videoFile}\" -vcodec copy -acodec copy \"{outputVideoFileNameFullPath}\" -loglevel error";

				// Cut the video with the command produced
				var executor = new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
				var processExecutionResult = executor.Execute();

				if (!processExecutionResult.WasExecutionSuccessful())
				{
					Log.Error(processExecutionResult.StdError);
					throw new Exception("ExtractVideoTimelinesFromVideoToFolder failed for " + startString);
				}

				// The extracted video file has been created, we fetch the duration
				var outputVideoInfo = GetVideoInfo(outputVideoFileNameFullPath);

				// We store the extracted video timeline information
				var extractedVideoTimeline = new VideoTimeline
				{
					Speed = videoTimeline.Speed,
					StartTimeInMilliseconds = currentStartTime,
					UserSpecifiedDurationInMilliseconds = videoTimeline.DurationInMilliseconds,
					DurationInMilliseconds = (int)outputVideoInfo.Duration.TotalMilliseconds,
					OriginalSpeedVideoFileFullPath = outputVideoFileNameFullPath
				};

				extractedVideoTimelines.Add(extractedVideoTimeline);

				// We get ready for the next extraction
				count++;
				// The next cut starts after the measured length of this cut, not the requested
				// one. Stream-copy cuts can come out longer or shorter than asked, so the real
				// length from ffprobe-style parsing keeps the segments contiguous.
				currentStartTime = currentStartTime + extractedVideoTimeline.DurationInMilliseconds + gapBetweenTimelines;
			}

			return extractedVideoTimelines;
		}

		public static void
			ConcatenateVideoTimelines(List<VideoTimeline> videoTimelines,
				string outputVideo)
		{
			// The adjusted-speed files must already exist, and they are joined in list order by
			// stream copy.
			var filesToConcatenate = videoTimelines.Select(v => v.AdjustedSpeedVideoFileFullPath).ToList();
			ConcatenateMultipleVideos(filesToConcatenate, outputVideo);
		}

		public static ValidationResult IsPreviewVideoValid(string videoFile, out VideoInfo videoInfo)
		{
			// Preview clips are limited to 40 seconds.
			return IsVideoLengthLessThanOrEqualTo(videoFile, 40, out videoInfo, out _);
		}

		public static string GetCachedTestVideoThumbnailFileName()
		{
			return Path.Combine(AppDirectories.Cache, "TestVideoThumbnail.jpg");
		}

		/// <summary>
		/// Calculates the step to establish the next frame after taking into account the original source frame rate, and the target frame rate.
		/// </summary>
		/// <param name="originalFrameRateInFps">The original frame rate.</param>
		/// <param name="targetFrameRateInFps">The target frame rate.</param>
		/// <param name="speed">The speed to apply to the video, ex. 1 means we keep the original speed, 0.5 means half of the original speed.</param>
		/// <param name="speedRatioAppliedInVideo">The application ratio for the speed taking into account how slow it is in the video (usually 100:1)</param>
		/// <returns>The step to establish the next frame after taking into account the original source frame rate, and the target frame rate.</returns>
		public static double CalculateStep(double originalFrameRateInFps, double targetFrameRateInFps,
			double speed, double speedRatioAppliedInVideo)
		{
			// This is how many source frames to advance per output frame. At 30 fps in, 30 fps
			// out, speed 0.5 and ratio 1, the step is 30 / 30 * 0.5 / 1 = 0.5, so each source
			// frame is listed twice. At speed 2 the step is 2, so every other frame is skipped.
			var calculateStep = originalFrameRateInFps / targetFrameRateInFps * speed / speedRatioAppliedInVideo;
			return calculateStep;
		}

		public static string GenerateFilesToProcessListForVideoTimelines(double speedRatioAppliedInVideo,
			double inputVideoFrameRateInFps, int inputVideoDurationInMilliseconds, List<string> jpgFiles,
			List<VideoTimeline> videoTimelines, bool getExactVideoDurations, List<string> jpgFilesIncludedInVideo, int outputFrameRateInFps,
			string processedFilesFolder = null)
		{
			var tempFile = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".tmp";
			var tempFilePath = Path.Combine(AppDirectories.Temp, tempFile);

			var inputFrameInterval = 1000.0 / inputVideoFrameRateInFps;
			// The output interval is truncated to whole milliseconds. At 30 fps this gives 33,
			// written below as "duration 0.033". The target clock therefore advances 33 ms per
			// frame, not 33.33.
			var outputFrameInterval = (int)(1000.0 / outputFrameRateInFps);
			double currentPartialIndex = 0;
			var fileIndex = 0;
			var timelineIndex = 0;
			double totalSourceTime = 0;
			double totalTargetTime = 0;
			var adjustedTimeLineDurationChargeOver = 0;
			var lastFilePath = string.Empty;

			using (var sw = File.CreateText(tempFilePath))
			{
				// The loop stops once the source clock passes the input duration, once the last
				// timeline is finished, or once the frame index runs past the list. Whichever
				// comes first wins. jpgFiles must hold at least one entry, because index 0 is read
				// before any bound check.
				while ((int)Math.Ceiling(totalSourceTime) <= inputVideoDurationInMilliseconds)
				{
					var jpgFullPath = jpgFiles[fileIndex];

					// timelineIndex only advances inside the boundary test and the loop breaks as
					// soon as it reaches the count. It therefore stays a valid index here, as long
					// as videoTimelines is not empty.
					var timeline = videoTimelines[timelineIndex];

					var step = CalculateStep(inputVideoFrameRateInFps, outputFrameRateInFps, timeline.Speed,
						speedRatioAppliedInVideo);
					var finalframeFullPath = string.IsNullOrEmpty(processedFilesFolder)
						? jpgFullPath
						: Path.Combine(processedFilesFolder, Path.GetFileName(jpgFullPath));
					lastFilePath = finalframeFullPath;
					sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(finalframeFullPath));
					sw.WriteLine("duration " + (outputFrameInterval / 1000f).ToString("0.###",
						CultureInfo.InvariantCulture));

					// Store the files that are included in the video
					jpgFilesIncludedInVideo.Add(jpgFullPath);

					// Are we trying to go beyond the timeline ? If yes, switch to either next Timeline, or exit if there are no more Timelines left
					if (totalSourceTime + inputFrameInterval > timeline.StartTimeInMilliseconds + timeline.DurationInMilliseconds)
					{
						timelineIndex++;

						// Store exact video duration
						if (getExactVideoDurations)
						{
							// The adjusted duration is the output time accumulated so far, minus
							// the start of this timeline in output time. These values are only
							// filled in when getExactVideoDurations is set.
							timeline.AdjustedSpeedVideoDurationInMilliseconds
								= (int)Math.Ceiling(totalTargetTime - adjustedTimeLineDurationChargeOver);
							timeline.AdjustedSpeedVideoStartTimeInMilliseconds = adjustedTimeLineDurationChargeOver;
							timeline.AdjustedSpeedVideoEndTimeInMilliseconds = timeline.AdjustedSpeedVideoStartTimeInMilliseconds +
							                                                   timeline.AdjustedSpeedVideoDurationInMilliseconds;
							timeline.UserSpecifiedDurationInMilliseconds = timeline.DurationInMilliseconds;

							// We update the charge over time for the next video
							adjustedTimeLineDurationChargeOver += timeline.AdjustedSpeedVideoDurationInMilliseconds + 1; // We add one millisecond
						}

						// This check comes after the durations are stored so the last timeline
						// still gets its adjusted values before the loop ends.
						if (timelineIndex >= videoTimelines.Count)
						{
							break;
						}
					}

					// The source clock is taken from the current fileIndex before it advances, so
					// the boundary test above always sees the time of the frame just written.
					// Moving this line above that test would shift every timeline switch by one
					// step.
					totalSourceTime = fileIndex * inputFrameInterval * speedRatioAppliedInVideo;
					totalTargetTime = totalTargetTime + outputFrameInterval;

					currentPartialIndex += step;
					// Rounding, not truncation, picks the nearest source frame. With a step of 0.4
					// the indices go 0, 0, 1, 1, 2, 2, 2, 3, which spreads the repeats evenly.
					// Truncating would bunch them and drift one frame behind.
					fileIndex = (int)Math.Round(currentPartialIndex); // Round is important

					// Need also to check out of bound on files, can happen with rounding
					if (fileIndex >= jpgFiles.Count)
					{
						break;
					}
				}
				// The last frame is added once more at the end of the frame list.
				if (!String.IsNullOrEmpty(lastFilePath))
					sw.WriteLine(GenerateCommandTextForFilesToConcatenateList(lastFilePath));
			}

			return tempFilePath;
		}

		public static ProcessExecutor BuildProcessExecutorWithFFmpegAndCmd(string cmd)
		{
			return new ProcessExecutor(Path.Combine(AppDirectories.InstallFolder, "ffmpeg.exe"), cmd);
		}

		public static void ExtractFrame(string videoFile, string inputCodec, int scaleWidth, int scaleHeight,
			bool isCropRequired, int cropWidth, int cropHeight, double positionInSeconds, string outputImageFile)
		{
			var positionString = string.Format(CultureInfo.InvariantCulture, " -ss {0} ", positionInSeconds);

			var scaleFilter = string.Empty;
			if (isCropRequired)
			{
				scaleFilter = $"scale={scaleWidth}:{scaleHeight},crop={cropWidth}:{cropHeight}";
			}
			else
			{
				scaleFilter = $"scale=w={scaleWidth}:h={scaleHeight}";
			}

			var filterComplex = "[0:v]" + scaleFilter + "[scaled_mp4] ";

			var cmd = string.Format(
				"{0} {1} -i \"{2}\" -filter_complex \"{3}\" -map [scaled_mp4] -frames:v 1 -f image2 -loglevel error -y \"{4}\"",
				positionString,
				inputCodec,
				videoFile,
				filterComplex,
				outputImageFile);

			var result = BuildProcessExecutorWithFFmpegAndCmd(cmd).Execute();

			// Check for successful execution
			if (result.ExitCode != 0)
			{
				Log.Error(result.StdError);
				throw new Exception("ExtractFrame failed for video: " + videoFile);
			}
		}

		public static System.Drawing.Color GetCustomDrawingColor(string customColor)
		{
			// This accepts anything the WPF color converter does, such as names or #AARRGGBB.
			// Invalid text throws.
			var mediaColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(customColor);
			return System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
		}

		public static string GetHueSaturationLightnessStringForFilterComplex(string customColor)
		{
			var drawingColor = GetCustomDrawingColor(customColor);
			// Hue is in degrees from 0 to 360, and saturation and lightness are from 0 to 1,
			// rounded to two decimals.
			return string.Format(CultureInfo.InvariantCulture,
				"hue={0:0.##}:saturation={1:0.##}:lightness={2:0.##}",
				drawingColor.GetHue(),
				drawingColor.GetSaturation(),
				drawingColor.GetBrightness());
		}

		public static bool IsWindowsMediaPlayerInstalled(
			Func<string> readActiveSetupVersion = null,
			Func<string> readInprocServerValue = null,
			Func<string, bool> fileExists = null)
		{
			readActiveSetupVersion ??= ReadActiveSetupVersionFromRegistry;
			readInprocServerValue ??= ReadInprocServerValueFromRegistry;
			// The delegates let callers replace the registry and file checks. Null falls back to
			// the real ones.
			fileExists ??= File.Exists;

			try
			{
				var activeSetupVersion = readActiveSetupVersion();
				// A missing or old version stops the check before the control path is read.
				if (!IsSupportedWindowsMediaPlayerVersion(activeSetupVersion))
				{
					Log.Error(
						$"Windows Media Player is missing (version: {activeSetupVersion ?? "none"})");
					return false;
				}

				var controlPath = ResolveWindowsMediaPlayerControlPath(
					readInprocServerValue(),
					Environment.SystemDirectory);
				// The control counts as installed only if it is registered and the file exists on
				// disk.
				var isInstalled = controlPath != null && fileExists(controlPath);
				if (!isInstalled)
				{
					Log.Info(
						$"Windows Media Player is missing (version: {activeSetupVersion}, control: {controlPath ?? "not registered"})");
				}

				return isInstalled;
			}
			catch (Exception ex)
			{
				Log.Error($"Error trying to retrieve Windows Media Player version: {ex}");
				return false;
			}
		}

		private static string ReadActiveSetupVersionFromRegistry()
		{
			using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				$@"Software\Microsoft\Active Setup\Installed Components\{WindowsMediaPlayerClsid}",
				writable: false);
			return registryKey?.GetValue("Version") as string;
		}

		private static string ReadInprocServerValueFromRegistry()
		{
			using var registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
				$@"CLSID\{WindowsMediaPlayerClsid}\InprocServer32",
				writable: false);
			return registryKey?.GetValue(null) as string;
		}

		public static bool IsSupportedWindowsMediaPlayerVersion(string activeSetupVersion)
		{
			if (string.IsNullOrEmpty(activeSetupVersion))
			{
				return false;
			}

			// Active Setup versions are comma separated, as in "12,0,...". Only the number before
			// the first comma is read, and a value without a comma is rejected.
			var separatorIndex = activeSetupVersion.IndexOf(',');
			if (separatorIndex == -1)
			{
				return false;
			}

			if (!int.TryParse(
				    activeSetupVersion.Substring(0, separatorIndex),
				    NumberStyles.Integer,
				    CultureInfo.InvariantCulture,
				    out var majorVersion))
			{
				return false;
			}

			// Version 12 ships with Windows 8 and 8.1, but those OS branches are
			// out of Microsoft support today, so the addon support floor starts at 10.
			return majorVersion >= 10;
		}

		public static string ResolveWindowsMediaPlayerControlPath(string inprocServerValue, string systemDirectory)
		{
			if (string.IsNullOrWhiteSpace(inprocServerValue))
			{
				return null;
			}

			// Surrounding spaces and quotes are removed before environment variables such as
			// %SystemRoot% are expanded. A value that is only quotes ends up empty and returns
			// null.
			var path = Environment.ExpandEnvironmentVariables(inprocServerValue.Trim().Trim('"'));
			if (path.Length == 0)
			{
				return null;
			}

			if (!Path.IsPathRooted(path))
			{
				// A bare file name is taken as relative to the system directory.
				path = Path.Combine(systemDirectory, path);
			}

			return path;
		}

		/// <summary>
		/// Create the thumb of the frame specified for the video file provided. We center on the first frame (at the center of the video), and we 
		/// add the overlay-play-control.png as an overlay to the thumbnail. Produces a 640x480 image.
		/// </summary>
		/// <param name="videoFile">Video file needed to take a video thumb of a frame.</param>
		/// <param name="resultFile">The full path of the result file. This method will produce a png file (overlay need)
		/// as such the result file will have its extension replaced based on the extension needed.</param>
		public static string CreateAnimatedVideoThumb(string videoFile, string resultFile)
		{
			try
			{
				// We need to use the temp folder, ffmpeg lock the file at create and then the transparent background
				var tempFileName = "tmp_" + Path.GetFileName(resultFile);
				var tempFile = Path.Combine(AppDirectories.Temp, tempFileName);
				var isWebmFile = Path.GetExtension(videoFile).ToLower() == ".webm";
				// The markers we add for an animated, this mean in the center
				var grabFrameAtTheCenterOfTheVideo = isWebmFile;

				var thumbCreated = CreateThumb(videoFile, tempFile, grabFrameAtTheCenterOfTheVideo, isWebmFile);
				if (string.IsNullOrEmpty(thumbCreated))
				{
					Log.Error("Error while generating animated video thumb. Result is null due to invalid file extension.");
					return null;
				}

				// bitmap we have created
				using var bitmap = new Bitmap(tempFile);

				// If Webm, just Save, animated video thumbs for Webm need to keep their original size
				if (isWebmFile)
				{
					bitmap.Save(resultFile);
				}
				else
				{
					// To generate an overlay that adapt to the size (usually same we produce 640x480)
					using var overlaySourceBitmap = new Bitmap(Path.Combine(AppDirectories.Contents, "overlay-play-control.png"));
					using var overlayBitmap =
						WpfImageUtility.ResizeBitmapAndCenterOnTransparentBackground(
							overlaySourceBitmap, 640, 480,
							600, 400, // 480 - 80, 640 - 40
							out _);

					// Do not overlay on video, we want to keep the aspect ratio of the thumbnail
					// From  https://stackoverflow.com/a/782151/2304797
					// Calculate the width and height ratios
					double ratioX = 640 / (double)bitmap.Width;
					double ratioY = 480 / (double)bitmap.Height;

					// Get the smallest ratio
					double ratio = Math.Min(ratioX, ratioY);

					// Calculate the width and height of the scaled image
					int scaledWidth = (int)(bitmap.Width * ratio);
					int scaledHeight = (int)(bitmap.Height * ratio);
					using var resizedSourceBitmap =
						WpfImageUtility.ResizeBitmapAndCenterOnTransparentBackground(bitmap,
							640, 480,
							scaledWidth, scaledHeight,
							out _);
					
					// Setup transparent background bitmap
					using var renderedBitmap = new Bitmap(640, 480, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					// We prepare to draw
					using (var g = Graphics.FromImage(renderedBitmap))
					{
						// No blending since background is transparent due to use of resized bitmap, while at the same time retaining aspect ratio
						g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
						g.DrawImage(resizedSourceBitmap, new Point(0, 0));
						g.DrawImage(overlayBitmap, new Point(0, 0));
					}
					// Save
					renderedBitmap.Save(resultFile);
				}

				return resultFile;
			}
			catch (Exception exception)
			{
				Log.Error("Error while generating animated video thumb", exception);
				return null;
			}
		}

		public static string GetPreviewVideoFullPathBasedOnVideoSettings()
		{
			var previewVideoFileName = string.Empty;
			// A square output picks the square clip whatever the rotation. Otherwise live view
			// rotation 1 or 3 picks portrait, and anything else picks landscape.
			if (Settings.Instance.VideoResolutionWidthAfterRotation ==
			    Settings.Instance.VideoResolutionHeightAfterRotation)
			{
				previewVideoFileName = "preview-video_720x720.mp4";
			}
			else
			{
				switch (Settings.Instance.LiveViewRotation)
				{
					case 1:
					case 3:
						previewVideoFileName = "preview-video_540x960.mp4";
						break;
					case 0:
					default:
						previewVideoFileName = "preview-video_960x540.mp4";
						break;
				}
			}

			return
				Path.Combine(AppDirectories.Contents, previewVideoFileName);
		}

		public static int GetVideoTypeBasedOnVideoSettings()
		{
			// The codes are 3 for square, 2 for portrait and 1 for landscape, the same ones
			// GetVideoTypeEnumFromVideoType and GetVideoAnimatedOverlayBoothAssetTypeForVideoType
			// read.
			if (Settings.Instance.VideoResolutionWidthAfterRotation == Settings.Instance.VideoResolutionHeightAfterRotation)
			{
				return 3;
			}

			switch (Settings.Instance.LiveViewRotation)
			{
				case 1:
				case 3:
					return 2;
				case 0:
				default:
					return 1;
			}
		}

		public static BoothAssetTypeEnum GetVideoAnimatedOverlayBoothAssetTypeBasedOnVideoSettings()
		{
			var videoType = GetVideoTypeBasedOnVideoSettings();
			return GetVideoAnimatedOverlayBoothAssetTypeForVideoType(videoType);
		}

		public static BoothAssetTypeEnum GetVideoAnimatedOverlayBoothAssetTypeForVideoType(int videoType)
		{
			// Unknown codes fall back to landscape.
			switch (videoType)
			{
				case 3:
					return BoothAssetTypeEnum.VideoAnimatedOverlaySquare;
				case 2:
					return BoothAssetTypeEnum.VideoAnimatedOverlayPortrait;
				case 1:
				default:
					return BoothAssetTypeEnum.VideoAnimatedOverlayLandscape;
			}
		}

		public static BoothAssetTypeEnum GetVideoAnimatedOverlayBoothAssetTypeForVideoTypeEnum(VideoTypeEnum videoType)
		{
			switch (videoType)
			{
				case VideoTypeEnum.Square:
					return BoothAssetTypeEnum.VideoAnimatedOverlaySquare;
				case VideoTypeEnum.Portrait:
					return BoothAssetTypeEnum.VideoAnimatedOverlayPortrait;
				case VideoTypeEnum.Landscape:
				default:
					return BoothAssetTypeEnum.VideoAnimatedOverlayLandscape;
			}
		}

		public static VideoTypeEnum GetVideoTypeEnumFromVideoType(int videoType)
		{
			switch (videoType)
			{
				case 3:
					return VideoTypeEnum.Square;
				case 2:
					return VideoTypeEnum.Portrait;
				case 1:
				default:
					return VideoTypeEnum.Landscape;
			}
		}

		#endregion
	}
}
