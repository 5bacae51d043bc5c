/*
 * Describes the stream properties of a video: frame size, frame rate, pixel format, codecs, bit
 * rates, audio details, stream counts and rotation. It also derives the video's orientation from
 * its frame size. HasAudioStream is computed and not serialized. Clone makes a shallow copy. Every
 * field is a value type or an immutable string, so a copy shares nothing that can change.
 */
using Helpers.Enums;
using Newtonsoft.Json;
using System;

namespace Helpers.Classes
{
    public class VideoInfo : ICloneable
    {
        public const string HEVCCodecString = "hevc";

        public TimeSpan Duration { get; set; }

        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }

        public double FramesPerSecond { get; set; }

        public string PixelFormatString { get; set; }
        public string PixelFormat { get; set; }

        public string BitRateString { get; set; }

        public string CodecString { get; set; }
        public string Codec { get; set; }

        public string SarString { get; set; }

        public string DarString { get; set; }

        public string AudioBitRateString { get; set; }

        public string AudioFrameFormat { get; set; }

        public string AudioChannelsString { get; set; }

        public int AudioSampleRateInHz { get; set; }

        public string AudioCodecString { get; set; }
        public string AudioCodec { get; set; }

        public int AudioStreamsCount { get; set; }

        public int VideoStreamsCount { get; set; }

        public bool IsCompatibleForVideoAnimatedOverlay { get; set; }

        public bool HasMetadataRotateLine { get; set; }

        public int Rotate { get; set; }

        [JsonIgnore]
        public bool HasAudioStream
        {
            get
            {
                return AudioStreamsCount > 0;
            }
        }
        
        public object Clone()
        {
            // A memberwise copy is enough here, since no field refers to a mutable object.
            var videoInfo = (VideoInfo)this.MemberwiseClone();
            return videoInfo;
        }
        
        public static int GetYoutubeRecommendedMaxBitRateInKbps(int frameWidth, int frameHeight)
        {
            // source: https://support.google.com/youtube/answer/1722171?hl=en (referenced from https://ottverse.com/x264-ffmpeg-ultimate-low-latency-encoding-settings-guide/)
            // for 24 or 25 fps; this is the most used valuess for webcams snapshots videos taken from digicamcontrol

            if (frameWidth >= 1920)
            {
                return 6000;
            }

            return 4000;
        }

        public bool IsAspectRatioCompatibleWithVideoType(VideoTypeEnum videoType)
        {
            // Landscape, and any enum value not listed, need width strictly above height. A square
            // frame therefore fits only Square, and a 0x0 frame counts as Square.
            switch (videoType)
            {
                case VideoTypeEnum.Portrait:
                    return FrameHeight > FrameWidth;               
                case VideoTypeEnum.Square:
                    return FrameWidth == FrameHeight;                
                case VideoTypeEnum.Landscape:
                default:
                    return FrameWidth > FrameHeight;
            }
        }

        public VideoTypeEnum GetVideoTypeEnumBasedOnResolution()
        {
            // Equal sides are tested first, so ties give Square. The result always passes
            // IsAspectRatioCompatibleWithVideoType for the same frame, since each branch matches
            // that method's test.
            if (FrameWidth == FrameHeight)
            {
                return VideoTypeEnum.Square;
            }
            else if (FrameWidth > FrameHeight)
            {
                return VideoTypeEnum.Landscape;
            }
            else
            {
                return VideoTypeEnum.Portrait;
            }
        }
    }
}
