/*
 * Builds, takes apart and classifies the string ids of assets that belong to an event. Uploaded
 * assets get ids made of a type prefix, a millisecond timestamp and a sanitized file name,
 * produced by BuildEventAssetId from a timestamp that GetNewTimeStampId hands out under a lock.
 * Built-in assets use '|'-joined ids instead, which the Get...FromId methods split back into
 * folder and file names or map to files under the app content directories. Theme template ids and
 * https URLs are recognized by the Is... checks.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;
using Helpers.Classes.EventPreferences;

namespace Helpers.Classes
{
    public class EventAsset : Asset
    {
        public static string VirtualAttendantBuiltInEventAssetPrefix = "virtual_attendant";

        public static string VideoAnimatedOverlayBuiltInEventAssetPrefix = "animated_overlay";

        // to separate parts of the virtual attendant built in asset id
        public static char BuiltInEventAssetSeparator = '|';

        public const string HyphenSeparator = "-";
        public const string UnderscoreSeparador = "_";

        /// <summary>
        /// Matched exactly and case-sensitively by IsAssetIdForThemeTemplateBuiltInAsset; an id
        /// must appear here verbatim, spaces included, to count as a built-in template.
        /// </summary>
        public static List<string> ThemeTemplateBuiltInEventAssetIds = new List<string>() { "Photo_white", "GIF_white", "Boomerang_white", "Video_white", "browse_white",
                                    "Birthday", "Birthday_text", "Birthday_thumb",
                                    "Birthday - Pink", "Birthday - Pink_text", "Birthday - Pink_thumb",
                                    "Formal", "Formal_text", "Formal_thumb",
                                    "LB BG1", "LB BG1_camera", "LB BG1_thumb",
                                    "LB BG2", "LB BG2_camera", "LB BG2_thumb",
                                    "LB BG3", "LB BG3_camera", "LB BG3_thumb",
                                    "LB BG4", "LB BG4_camera", "LB BG4_thumb",
                                    "Modern", "Modern_text", "Modern_thumb",
                                    "Wedding - Artistic", "Wedding - Artistic_thumb",
                                    "Wedding - Serene", "Wedding - Serene_text", "Wedding - Serene_thumb"};


        /// <summary>
        /// Guards _lastTimeStampId so concurrent callers in this process cannot be handed the same
        /// timestamp id.
        /// </summary>
        private static object _timestampIdLock = new object();

        private static string _lastTimeStampId = null;

        /// <summary>
        /// Eight date digits, one separator and nine time digits (hours, minutes, seconds,
        /// milliseconds): 8 + 1 + 9 = 18.
        /// </summary>
        public static int TimeStampIdLength = 18;
        /// <summary>
        /// Matches every character that is not an ASCII letter, digit, underscore or hyphen;
        /// SanitizeBaseFileName deletes those matches.
        /// </summary>
        private static readonly Regex _unsafeBaseFileNameCharacters = new Regex("[^a-zA-Z0-9_\\-]", RegexOptions.Compiled);

        /// <summary>
        /// Only the event and the event-asset flag are set here; Id stays unset until one of the
        /// GenerateAndSet methods runs.
        /// </summary>
        public EventAsset(string eventId)
        {
            EventId = eventId;

            IsEventAsset = true;
        }

        /// <summary>
        /// Returns local time at millisecond precision, with a hyphen between date and time when
        /// isTemplate is true and an underscore otherwise. If the result equals the last id handed
        /// out, the thread sleeps 1 ms and reads the clock again until it differs, so two calls
        /// within the same millisecond still get distinct ids.
        /// </summary>
        public static string GetNewTimeStampId(bool isTemplate)
        {
            string GenerateTimeStampId(bool useHyphenSeparator)
            {
                string fileNameSeparator = useHyphenSeparator ? EventAsset.HyphenSeparator : EventAsset.UnderscoreSeparador;

                return DateTime.Now.ToString("yyyyMMdd" + fileNameSeparator + "HHmmssfff", CultureInfo.InvariantCulture);
            }

            string timeStampId;

            lock (_timestampIdLock)
            {
                timeStampId = GenerateTimeStampId(isTemplate);

                while (_lastTimeStampId == timeStampId)
                {
                    Thread.Sleep(1);

                    timeStampId = GenerateTimeStampId(isTemplate);
                }

                _lastTimeStampId = timeStampId;
            }

            return timeStampId;
        }

        /// <summary>
        /// Strips every character the regex rejects, so a name such as "My Photo (1)" becomes
        /// "MyPhoto1". Null, empty or fully stripped input is replaced by the current local time in
        /// the underscore timestamp layout, so the result is never empty.
        /// </summary>
        public static string SanitizeBaseFileName(string fileNameWithoutExtension)
        {
            if (string.IsNullOrEmpty(fileNameWithoutExtension))
            {
                return DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture);
            }

            string sanitizedFileNameWithoutExtension = _unsafeBaseFileNameCharacters.Replace(fileNameWithoutExtension, string.Empty);

            if (string.IsNullOrEmpty(sanitizedFileNameWithoutExtension))
            {
                sanitizedFileNameWithoutExtension = DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture);
            }

            return sanitizedFileNameWithoutExtension;
        }

        /// <summary>
        /// Lays the id out in one of three shapes, with the extension appended exactly as passed,
        /// so it must carry its own dot: animated overlays give name_prefix_timestamp.ext,
        /// templates give name-timestamp.ext with every underscore in the timestamp turned into a
        /// hyphen, and every other type gives prefix_timestamp.ext, with _xxx_name inserted before
        /// the extension for sound types. The file name is sanitized first.
        /// </summary>
        public static string BuildEventAssetId(string timeStampId, Enums.EventAssetTypeEnum eventAssetType, string fileNameWithoutExtension, string extension, bool isThumbnail = false)
        {
            fileNameWithoutExtension = SanitizeBaseFileName(fileNameWithoutExtension);

            bool isSound = false;
            bool isTemplate = false;
            bool isPublic = false;
            bool hasFileNameWithoutExtension = false;
            string assetPrefix = string.Empty;

            // isThumbnail only changes the prefix for the boomerang before/after and the
            // pre/post-roll video types. A type with no case here keeps an empty prefix, so its id
            // starts with the separator, such as "_<timestamp>.png".
            switch (eventAssetType)
            {
                case Enums.EventAssetTypeEnum.Template:
                    isPublic = true;
                    isTemplate = true;
                    break;
                case Enums.EventAssetTypeEnum.BoomerangAfterRecordingVideo:
                    assetPrefix = isThumbnail ? LBEventPreferences.BoomerangAfterRecordingVideoThumbFileNamePrefix : LBEventPreferences.BoomerangAfterRecordingVideoFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.BoomerangBeforeRecordingVideo:
                    assetPrefix = isThumbnail ? LBEventPreferences.BoomerangBeforeRecordingVideoThumbFileNamePrefix : LBEventPreferences.BoomerangBeforeRecordingVideoFileNamePrefix;
                    break;
                // These three types are the only ones that keep the file name in front of the
                // prefix.
                case Enums.EventAssetTypeEnum.VideoAnimatedOverlaySquare:
                    hasFileNameWithoutExtension = true;
                    assetPrefix = LBEventPreferences.BoomerangAnimatedVideoOverlaySquare;
                    break;
                case Enums.EventAssetTypeEnum.VideoAnimatedOverlayPortrait:
                    hasFileNameWithoutExtension = true;
                    assetPrefix = LBEventPreferences.BoomerangAnimatedVideoOverlayPortrait;
                    break;
                case Enums.EventAssetTypeEnum.VideoAnimatedOverlayLandscape:
                    hasFileNameWithoutExtension = true;
                    assetPrefix = LBEventPreferences.BoomerangAnimatedVideoOverlayLandscape;
                    break;
                case Enums.EventAssetTypeEnum.BoomerangImageOverlay:
                    assetPrefix = LBEventPreferences.BoomerangImageOverlayFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.BoomerangSoundTrack:
                    isSound = true;
                    assetPrefix = LBEventPreferences.BoomerangSoundTrackFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.GifImageOverlay:
                    assetPrefix = LBEventPreferences.GifImageOverlayFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.VideoImageOverlay:
                    assetPrefix = LBEventPreferences.VideoImageOverlayFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.VideoPostRollVideo:
                    assetPrefix = isThumbnail ? LBEventPreferences.VideoPostRollVideoThumbFileNamePrefix : LBEventPreferences.VideoPostRollVideoFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.VideoPreRollVideo:
                    assetPrefix = isThumbnail ? LBEventPreferences.VideoPreRollVideoThumbFileNamePrefix : LBEventPreferences.VideoPreRollVideoFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.LUTFile:
                    assetPrefix = LBEventPreferences.CustomFilterFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.GreenScreenBackground:
                    assetPrefix = LBEventPreferences.GreenScreenBackgroundFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.GreenScreenImageOverlay:
                    assetPrefix = LBEventPreferences.GreenScreenOverlayFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.StartScreenThemeImage:
                    assetPrefix = LBEventPreferences.StartScreenImageFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.CustomSticker:
                    assetPrefix = LBEventPreferences.CustomStickerFileNamePrefix;
                    break;
                // Virtual attendant media is handled like a sound track, so the original file name
                // is kept after the literal xxx part.
                case Enums.EventAssetTypeEnum.MediaForVirtualAttendant:
                    assetPrefix = LBEventPreferences.VirtualAttendantFileNamePrefix;
                    isSound = true;
                    break;
                case Enums.EventAssetTypeEnum.StartScreenImage:
                    assetPrefix = LBEventPreferences.StartScreenImageFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.SayCheeseImage:
                    assetPrefix = LBEventPreferences.SayCheeseImageFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.Watermark:
                    assetPrefix = LBEventPreferences.WatermarkFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.StartScreenTemplate:
                    assetPrefix = LBEventPreferences.StartScreenTemplateFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.SharingScreenTemplate:
                    assetPrefix = LBEventPreferences.SharingScreenTemplateFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.StartScreenButtonImage:
                    assetPrefix = LBEventPreferences.StartScreenButtonPhotoFileNamePrefix;
                    break;
                case Enums.EventAssetTypeEnum.AIPortraitReferenceImage:
                    assetPrefix = LBEventPreferences.AIPortraitReferenceImageFileNamePrefix;
                    break;
            }

            // Templates use hyphens throughout: for a template named "Party", a timestamp whose
            // date and time parts are D and T, and extension ".png", the id is "Party-D-T.png".
            var fileSeparator = isTemplate ? EventAsset.HyphenSeparator : EventAsset.UnderscoreSeparador;
            var normalizedTimeStampId = isTemplate ? timeStampId.Replace(EventAsset.UnderscoreSeparador, EventAsset.HyphenSeparator) : timeStampId;

            var eventAssetId = new StringBuilder();

            if (hasFileNameWithoutExtension)
            {
                eventAssetId.Append(fileNameWithoutExtension);
                eventAssetId.Append(fileSeparator);
                eventAssetId.Append(assetPrefix);
                eventAssetId.Append(fileSeparator);
                eventAssetId.Append(normalizedTimeStampId);
                eventAssetId.Append(extension);
            }
            else if (isTemplate)
            {
                eventAssetId.Append(fileNameWithoutExtension);
                eventAssetId.Append(fileSeparator);
                eventAssetId.Append(normalizedTimeStampId);
                eventAssetId.Append(extension);
            }
            else
            {
                eventAssetId.Append(assetPrefix);
                eventAssetId.Append(fileSeparator);
                eventAssetId.Append(normalizedTimeStampId);

                // For a sound track with prefix P, timestamp D_T, file name "beat" and extension
                // ".mp3" this yields "P_D_T_xxx_beat.mp3".
                if (isSound)
                {
                    eventAssetId.Append(fileSeparator);
                    eventAssetId.Append("xxx");
                    eventAssetId.Append(fileSeparator);
                    eventAssetId.Append(fileNameWithoutExtension);
                }

                eventAssetId.Append(extension);
            }

            return eventAssetId.ToString();
        }

        /// <summary>
        /// Removes both separators and parses the remaining 17 digits, so ids in either layout
        /// compare numerically in time order; 17 digits stay below long.MaxValue. Any other
        /// character left over makes long.Parse throw.
        /// </summary>
        public static long GetTimeStampIdAsLong(string timeStampId)
        {
            return long.Parse(timeStampId.Replace("_", string.Empty).Replace("-", string.Empty));
        }

        /// <summary>
        /// Always uses the underscore layout from GetNewTimeStampId and never the thumbnail prefix;
        /// template ids still get hyphens because BuildEventAssetId converts them.
        /// </summary>
        public void GenerateAndSetEventAssetId(Enums.EventAssetTypeEnum eventAssetType, string fileNameWithoutExtension, string extension)
        {
            var eventTimeStampId = GetNewTimeStampId(false);
            Id = BuildEventAssetId(eventTimeStampId, eventAssetType, fileNameWithoutExtension, extension, false);
        }
        /// <summary>
        /// Produces virtual_attendant|folder|file; the Get...FromId methods rely on exactly this
        /// order, so neither name may contain '|'.
        /// </summary>
        public static string GenerateVirtualAttendantBuiltInEventAssetId(string virtualAttendantFolderName, string fileName)
        {
            return $"{VirtualAttendantBuiltInEventAssetPrefix}{BuiltInEventAssetSeparator}{virtualAttendantFolderName}{BuiltInEventAssetSeparator}{fileName}";
        }
        public void GenerateAndSetIdForVirtualAttendantBuiltInEventAsset(string virtualAttendantFolderName, string fileName)
        {
            Id = GenerateVirtualAttendantBuiltInEventAssetId(virtualAttendantFolderName, fileName);
        }

        /// <summary>
        /// Requires the separator right after the prefix, so an id that merely starts with the
        /// prefix text is not treated as built-in.
        /// </summary>
        public static bool IsAssetIdForVirtualAttendantBuiltInAsset(string assetId)
        {
            return assetId.StartsWith($"{VirtualAttendantBuiltInEventAssetPrefix}{BuiltInEventAssetSeparator}", StringComparison.Ordinal);
        }

        public static bool IsAssetIdForVideoAnimatedOverlayBuiltInAsset(string assetId)
        {
            return assetId.StartsWith($"{VideoAnimatedOverlayBuiltInEventAssetPrefix}{BuiltInEventAssetSeparator}", StringComparison.Ordinal);
        }

        /// <summary>
        /// Expects at least three '|'-separated parts, as written by
        /// GenerateVirtualAttendantBuiltInEventAssetId; fewer parts make the indexing throw, and a
        /// '|' inside a name shifts the parts.
        /// </summary>
        public static string GetVirtualAttendantFileFullPathFromId(string assetId)
        {
            var parts = assetId.Split(BuiltInEventAssetSeparator);

            var virtualAttendantFolderName = parts[1];
            var fileName = parts[2];
            
            return Path.Combine(AppDirectories.VirtualAttendantContent, virtualAttendantFolderName, fileName);
        }

        public static string GetVirtualAttendantFileNameFromId(string assetId)
        {
            var parts = assetId.Split(BuiltInEventAssetSeparator);

            return parts[2];
        }

        public static string GetVirtualAttendantFolderNameFromId(string assetId)
        {
            var parts = assetId.Split(BuiltInEventAssetSeparator);

            return parts[1];
        }

        /// <summary>
        /// Index 1 holds the file name with its .mp4 extension, as set by
        /// GenerateVideoAnimatedOverlayBuiltInEventAssetId.
        /// </summary>
        public static string GetVideoAnimatedOverlayFileNameFromId(string assetId)
        {
            var parts = assetId.Split(BuiltInEventAssetSeparator);

            return parts[1];
        }

        /// <summary>
        /// Whatever the input extension, the id names an .mp4 file: "wave.mov" becomes
        /// animated_overlay|wave.mp4. Any directory part of the input is dropped.
        /// </summary>
        public static string GenerateVideoAnimatedOverlayBuiltInEventAssetId(string fileName)
        {
            var baseName = Path.GetFileNameWithoutExtension(fileName) + ".mp4";
            return $"{VideoAnimatedOverlayBuiltInEventAssetPrefix}{BuiltInEventAssetSeparator}{baseName}";
        }

        public void GenerateAndSetIdForVideoAnimatedOverlayBuiltInEventAsset(string fileName)
        {
            Id = GenerateVideoAnimatedOverlayBuiltInEventAssetId(fileName);
        }

        /// <summary>
        /// Maps the id back to a .vao file in the animated overlay content folder:
        /// animated_overlay|wave.mp4 resolves to wave.vao there, not to the .mp4 named in the id.
        /// </summary>
        public static string GetVideoAnimatedOverlayFileFullPathFromId(string assetId)
        {
            var parts = assetId.Split(BuiltInEventAssetSeparator);
            var baseName = Path.GetFileNameWithoutExtension(parts[1]) + ".vao";

            return Path.Combine(AppDirectories.VideoAnimatedOverlaysContent, baseName);
        }

        public static bool IsAssetIdForThemeTemplateBuiltInAsset(string assetId)
        {
            return ThemeTemplateBuiltInEventAssetIds.Contains(assetId);
        }

        public static bool IsAssetIdAUrl(string assetId)
        {
            return assetId.StartsWith("https://", StringComparison.Ordinal);
        }
    }
}
