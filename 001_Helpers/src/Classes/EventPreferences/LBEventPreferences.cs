/*
 * Holds an event's booth configuration with its defaults and tracks the custom media files that
 * configuration references. The constructor fills a new LBConfig with default capture,
 * green-screen, sharing, disclaimer, survey and start-screen settings. GetReferencedEventAssets
 * walks the configuration and sends each media value through
 * GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn. That method skips built-in assets and
 * turns custom asset URLs into ids with GetEventAssetIdFromUri. BuildUriForEventAssetId goes the
 * other way, rebuilding a storage URL from an id with the same lb/event/{userId}/{eventId} path so
 * ids round-trip, and GetNewReferencedEventAssetIds and GetEventAssetIdsToBeDeleted diff two id
 * lists. Static helpers convert colour strings, and SerializeToJson writes the whole object as
 * camelCase JSON.
 */
using Helpers.Enums;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Helpers.Classes.EventPreferences
{
    /// <summary>
    /// Derives from LBEventPreferencesBasicInfo, so SerializeToJson also writes that base type's
    /// public members alongside Config.
    /// </summary>
    public class LBEventPreferences: LBEventPreferencesBasicInfo
    {
        /// <summary>
        /// Video size strings in width-x-height form; the constructor uses VideoSize1280x720 as the
        /// default size for both boomerang and video capture.
        /// </summary>
        public const string VideoSize720x720 = "720x720";
        public const string VideoSize1080x1080 = "1080x1080";
        public const string VideoSize1280x720 = "1280x720";
        public const string VideoSize1920x1080 = "1920x1080";
        public const string VideoSize1080x720 = "1080x720";

        /// <summary>
        /// Class-wide logger, used only when GetEventAssetIdFromUri cannot parse a URL;
        /// SerializeToJson logs through the logger passed to it instead.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Name prefixes for event asset files. Among the methods here, only the start-screen image
        /// and button-photo prefixes are read: a value starting with either is taken verbatim as an
        /// asset id when referenced assets are collected.
        /// </summary>
        public static string BoomerangAfterRecordingVideoThumbFileNamePrefix = "boom_after_recording_video_thumb";
        public static string BoomerangAfterRecordingVideoFileNamePrefix = "boom_after_recording_video";
        public static string BoomerangBeforeRecordingVideoThumbFileNamePrefix = "boom_before_recording_video_thumb";
        public static string BoomerangBeforeRecordingVideoFileNamePrefix = "boom_before_recording_video";
        public static string BoomerangAnimatedVideoOverlayPortrait = "portrait_boomerang_video_overlay";
        public static string BoomerangAnimatedVideoOverlayLandscape = "landscape_boomerang_video_overlay";
        public static string BoomerangAnimatedVideoOverlaySquare = "square_boomerang_video_overlay";
        public static string BoomerangSoundTrackFileNamePrefix = "sound_track";
        public static string BoomerangImageOverlayFileNamePrefix = "boom_overlay";
        public static string GifImageOverlayFileNamePrefix = "gif_overlay";
        public static string VideoImageOverlayFileNamePrefix = "video_overlay";
        public static string VideoPostRollVideoFileNamePrefix = "post_roll_video";
        public static string VideoPostRollVideoThumbFileNamePrefix = "post_roll_video_thumb";
        public static string VideoPreRollVideoFileNamePrefix = "pre_roll_video";
        public static string VideoPreRollVideoThumbFileNamePrefix = "pre_roll_video_thumb";
        public static string CustomFilterFileNamePrefix = "custom_filters";
        public static string SelectedFiltersFileNamePrefix = "custom_filters";
        public static string GreenScreenBackgroundFileNamePrefix = "green_screen_background";
        public static string GreenScreenOverlayFileNamePrefix = "green_screen_overlay";
        /// <summary>
        /// Matched case-sensitively at the start of a value, so "start_screen_asset_1.png" is
        /// reported with that same string as its id, while "Start_screen_asset_1.png" is not.
        /// </summary>
        public static string StartScreenImageFileNamePrefix = "start_screen_asset";
        public static string StartScreenButtonPhotoFileNamePrefix = "button_photo";
        public static string CustomStickerFileNamePrefix = "custom_stickers";
        public static string VirtualAttendantFileNamePrefix = "custom_virtual_attendant";
        public static string TextLayerImageFileNamePrefix = "text_layer_image";

        /// <summary>
        /// Base URL of built-in start-screen theme assets; the default background layer set in the
        /// constructor points to an image below it.
        /// </summary>
        public static string ScreenEditorThemeAssetUrlPrefix = "https://booth-assets.example/booth_apps/assets/screen_editor/welcome_screen";

        /// <summary>
        /// Values starting with this prefix count as built-in AI portrait assets:
        /// GetEventAssetIdFromUri and BuildUriForEventAssetId return them unchanged, and they are
        /// never added to the referenced-asset list.
        /// </summary>
        public static string AIPortraitsBuiltInAssetUrlPrefix = "https://booth-assets.example/booth_apps/assets/ai_portraits";

        /// <summary>
        /// Entries carry the leading dot because Path.GetExtension returns it; the set ignores
        /// case, so ".PNG" and ".png" both match.
        /// </summary>
        private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".png",
            ".jpg",
            ".jpeg",
            ".bmp",
            ".gif",
            ".webp"
        };

        public static bool IsLocalImageFile(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith("https://", StringComparison.Ordinal))
            {
                return false;
            }

            // A path with no extension, such as "photo", yields an empty string here and therefore
            // false.
            string extension = System.IO.Path.GetExtension(path);
            return !string.IsNullOrEmpty(extension) && ImageExtensions.Contains(extension);
        }

        public static string StartScreenTemplateFileNamePrefix = "start_screen_template";
        public static string AIPortraitReferenceImageFileNamePrefix = "ai_portrait_ref";
        public static string SharingScreenTemplateFileNamePrefix = "sharing_screen_template";
        public static string SayCheeseImageFileNamePrefix = "say_cheese_image";
        public static string WatermarkFileNamePrefix = "watermark";

        /// <summary>
        /// The whole event configuration. The constructor replaces it with a new LBConfig filled
        /// with defaults, and every lookup in GetReferencedEventAssets reads from it.
        /// </summary>
        public LBConfig Config { get; set; }

        /// <summary>
        /// Builds the defaults by writing into the nested objects of a freshly created LBConfig. It
        /// relies on LBConfig's constructor having created every nested settings object and list
        /// touched here, since a missing one would throw NullReferenceException. Numeric settings
        /// are stored as strings, so a five-second countdown is "5".
        /// </summary>
        public LBEventPreferences()
        {
            Config = new LBConfig();

            // All four capture modes start enabled.
            Config.CaptureSettings.BoothMode.IsPrintGIF = true;
            Config.CaptureSettings.BoothMode.Gif = true;
            Config.CaptureSettings.BoothMode.IsBoomerang = true;
            Config.CaptureSettings.BoothMode.IsVideo = true;

            Config.CaptureSettings.IsRoamingPhotographerModeEnabled = false;

            Config.CaptureSettings.PrintGif.TimeBeforeFirstPhoto = "5";
            Config.CaptureSettings.PrintGif.TimeBeforeOtherPhoto = "5";
            Config.CaptureSettings.PrintGif.IsGenerateGifEnabled = true;
            // Layouts starts with one entry, the same name later used for
            // PrintLayout.TemplatePath. GetReferencedEventAssets reports each layout only if it
            // starts with a start-screen prefix or EventAsset.IsAssetIdAUrl accepts it.
            Config.CaptureSettings.PrintGif.Layouts.Add("One Large, Three small (horizontal)");

            Config.CaptureSettings.Gif.TimeBeforeFirstPhoto = "5";
            Config.CaptureSettings.Gif.TimeBeforeOtherPhoto = "5";
            Config.CaptureSettings.Gif.TimeDisplayEachPhoto = "2";
            Config.CaptureSettings.Gif.FrameDelay = "2";
            Config.CaptureSettings.Gif.PhotosNumber = "2";
            Config.CaptureSettings.Gif.IsReverse = false;
            Config.CaptureSettings.Gif.IsSquareGif = false;

            Config.CaptureSettings.Boomerang.CountDown = "5";
            Config.CaptureSettings.Boomerang.FrameDelay = "30";
            Config.CaptureSettings.Boomerang.Duration = "1000";
            Config.CaptureSettings.Boomerang.PhotosNumber = "4";
            Config.CaptureSettings.Boomerang.GetReadyLabel = "Get Ready";
            Config.CaptureSettings.Boomerang.RecordingLabel = "RECORDING";
            Config.CaptureSettings.Boomerang.IsReverse = true;
            Config.CaptureSettings.Boomerang.IsSquareBoomerang = false;
            Config.CaptureSettings.Boomerang.SaveOriginalVideo = true;
            Config.CaptureSettings.Boomerang.TriggerWithMotion = false;
            Config.CaptureSettings.Boomerang.BlinkFlash = true;
            Config.CaptureSettings.Boomerang.Sensitivity = "0.5";
            // Media fields default to string.Empty rather than null. The asset filter returns
            // early on empty values, so untouched defaults add nothing to the referenced-asset
            // list.
            Config.CaptureSettings.Boomerang.SoundTrack = string.Empty;
            Config.CaptureSettings.Boomerang.BeforeRecordingVideo = string.Empty;
            Config.CaptureSettings.Boomerang.AfterRecordingVideo = string.Empty;
            Config.CaptureSettings.Boomerang.BeforeRecordingThumb = string.Empty;
            Config.CaptureSettings.Boomerang.AfterRecordingThumb = string.Empty;
            Config.CaptureSettings.Boomerang.OverlayImage = string.Empty;
            Config.CaptureSettings.Boomerang.Quality = "4";
            Config.CaptureSettings.Boomerang.BoomerangSize = VideoSize1280x720;
            // Timelines starts with this single segment added to the list that LBConfig created.
            Config.CaptureSettings.Boomerang.Timelines.Add(new LBTimeline
            {
                Speed = "0.5",
                Duration = "2.0",
                StartTime = "0"
            });

            Config.CaptureSettings.Video.CountDown = "5";
            Config.CaptureSettings.Video.Duration = "15";
            Config.CaptureSettings.Video.GetReadyLabel = "Get Ready";
            Config.CaptureSettings.Video.SaveOriginalVideo = true;
            Config.CaptureSettings.Video.PreRollVideo = string.Empty;
            Config.CaptureSettings.Video.PostRollVideo = string.Empty;
            Config.CaptureSettings.Video.OverlayImage = string.Empty;
            Config.CaptureSettings.Video.Quality = "4";
            Config.CaptureSettings.Video.PreRollVideoThumb = string.Empty;
            Config.CaptureSettings.Video.VideoSize = VideoSize1280x720;
            Config.CaptureSettings.Video.PostRollVideoThumb = string.Empty;

            // ColorToReplace is a six-digit #RRGGBB string, the form ConvertRGBColorToARGB
            // accepts; it would turn this value into "#FF00FF00".
            Config.GreenScreen.IsEnabled = false;
            Config.GreenScreen.ColorToReplace = "#00FF00";
            Config.GreenScreen.IsAutoCycle = true;
            Config.GreenScreen.Smoothness = "11";
            Config.GreenScreen.Sensitivity = "10";
            Config.GreenScreen.SelectedBackgroundIndex = "0";
            Config.GreenScreen.IsAIBackgroundProcess = false;

            Config.Effects.IsBeautyModeEnabled = false;
            // This list replaces whatever SelectedFilters list LBConfig created. These .cube names
            // are never passed to the asset filter; only Effects.CustomFilters is walked, as LUT
            // files.
            Config.Effects.SelectedFilters = new System.Collections.Generic.List<string>
            {
                "Original.cube",
                "1977.cube",
                "Black and White.cube",
                "Brannan.cube",
                "Gotham.cube",
                "Hefe.cube",
                "Lord Kelvin.cube",
                "Nashville.cube",
                "X Pro II.cube"
            };
            Config.Effects.IsAutoCycle = false;
            Config.Effects.IsFilterEnabled = false;
            Config.Effects.Smoothness = "4";

            Config.Stickers.IsEnabled = false;
            Config.Stickers.SelectedStyle = "Default";

            Config.PrintLayout.TemplatePath = "One Large, Three small (horizontal)";

            Config.Sharing.Email.IsEnabled = true;
            Config.Sharing.Email.ReplyTo = string.Empty;
            // The body is HTML and holds an {image} token; nothing in this class replaces that
            // token.
            Config.Sharing.Email.Body = "<h2>Here is Your Photo</h2>{image}<br>";
            Config.Sharing.Email.Subject = "Here is your photo";
            Config.Sharing.Email.HeaderLabel = "Enter email";
            Config.Sharing.Email.SendEmailButton = "Send email";

            Config.Sharing.Instagram.IsEnabled = true;
            Config.Sharing.Instagram.UiLabel = "You will receive an email with an attachment ready to post to Instagram.";
            Config.Sharing.Instagram.Subject = "Your Instagram File is Attached";
            Config.Sharing.Instagram.Body = "Your file is ready to be posted to Instagram. Save the attached file and share to Instagram.";

            Config.Sharing.Sms.IsEnabled = true;
            // The country code defaults to "1" for both SMS and WhatsApp, written without a
            // leading plus sign.
            Config.Sharing.Sms.CountryCode = "1";
            Config.Sharing.Sms.Message = "Here is your photo";
            Config.Sharing.Sms.HeaderLabel = "Enter phone number";
            Config.Sharing.Sms.SendSMSButton = "Send SMS";

            Config.Sharing.Whatsapp.IsEnabled = true;
            Config.Sharing.Whatsapp.CountryCode = "1";
            Config.Sharing.Whatsapp.EnterPhoneNumberText = "Enter phone number";
            Config.Sharing.Whatsapp.QrCodeHeaderText = "Scan with your mobile phone";

            Config.Sharing.SharingOptions.IsCloudSharingEnabled = true;
            Config.Sharing.SharingOptions.IsAirDropEnabled = true;
            Config.Sharing.SharingOptions.IsQrCodeEnabled = true;
            Config.Sharing.SharingOptions.SharingScreenTimeOut = "30";
            Config.Sharing.SharingOptions.ShowOriginalPhotos = true;
            Config.Sharing.SharingOptions.ShowRetakeOption = true;
            Config.Sharing.SharingOptions.UploadOriginalPhotos = true;
            Config.Sharing.SharingOptions.RetakeButtonText = "DELETE";
            Config.Sharing.SharingOptions.MessageOnsharingScreen = "You look great!";

            Config.VirtualAttendent.IsEnabled = false;
            // Custom virtual-attendant media default to empty strings. Values set here later are
            // reported as MediaForVirtualAttendant assets unless EventAsset identifies them as
            // built-in.
            Config.VirtualAttendent.SelectedStyle = "Audio - American Female";
            Config.VirtualAttendent.Custom.IsAfterCaptureRandomEnabled = false;
            Config.VirtualAttendent.Custom.IsBeforeCountRandomDownEnabled = false;
            Config.VirtualAttendent.Custom.StartScreen = string.Empty;
            Config.VirtualAttendent.Custom.BeforeProcessing = string.Empty;
            Config.VirtualAttendent.Custom.AfterProcessing = string.Empty;
            Config.VirtualAttendent.Custom.EndOfSession = string.Empty;

            Config.Disclaimer.IsEnabled = false;
            Config.Disclaimer.AgreeLabel = "I Agree";
            Config.Disclaimer.DisagreeLabel = "Cancel Session";
            // The release text keeps {Name of Organization} placeholders and \n\n paragraph
            // breaks. It is assembled from adjacent literals that split words mid-way, so edit the
            // joined text rather than single pieces.
            Config.Disclaimer.DisclaimerText = "I hereby grant the {Name of Organization} permission to use my likeness in a photograph, video, or other digital" +
                " media (“photo”) in any and all of its publications, including web-based publications, without payment" +
                " or other consideration.\n\nI understand and agree that all photos will become the property of the " +
                "{Name of Organization} and will not be returned.\n\nI hereby irrevocably authorize the {Name of Organi" +
                "zation} to edit, alter, copy, exhibit, publish, or distribute these photos for any lawful purpose. In a" +
                "ddition, I waive any right to inspect or approve the finished product wherein my likeness appears. Addit" +
                "ionally, I waive any right to royalties or other compensation arising or related to the use of the photo." +
                "\n\nI hereby hold harmless, release, and forever discharge the {Name of Organization} from all claims, d" +
                "emands, and causes of action which I, my heirs, representatives, executors, administrators, or any other" +
                " persons acting on my behalf or on behalf of my estate have or may have by reason of this authorization." +
                "\n\nI HAVE READ AND UNDERSTAND THE ABOVE PHOTO RELEASE.";
            Config.Disclaimer.Warning = "Your session will be cancelled";
            Config.Disclaimer.HeaderLabel = "Do you agree to these terms?";

            Config.Survey.IsEnabled = false;
            Config.Survey.NextButton = "Next";
            Config.Survey.PreviousButton = "Previous";
            Config.Survey.FinishButton = "Finish";
            // The survey starts with one required short-answer question whose text is empty.
            Config.Survey.Questions = new System.Collections.Generic.List<LBQuestion>()
            {
                new LBQuestion
                {
                    IsRequired = true,
                    Type = "Short Answer",
                    Question = string.Empty
                }
            };

            Config.GuestUserInterface.ScreenWidth = string.Empty;
            Config.GuestUserInterface.ScreenHeight = string.Empty;
            // ThemePath and the theme template's Name share the value "LB BG1".
            Config.GuestUserInterface.ThemePath = "LB BG1";
            // Interface colours are six-digit #RRGGBB strings; ConvertRGBColorToARGB would give
            // "#FFEE4643" for this primary colour.
            Config.GuestUserInterface.PrimaryColor = "#EE4643";
            Config.GuestUserInterface.BackgroundColor = "#D4DFDE";
            Config.GuestUserInterface.BackgroundImage = string.Empty;
            Config.GuestUserInterface.IsBackgroundImageEnabled = true;
            Config.GuestUserInterface.StartScreen.ShowLiveViewOnStartScreen = false;
            Config.GuestUserInterface.StartScreen.IsHideTextOnScreenEnabled = false;
            Config.GuestUserInterface.StartScreen.FillStartScreen = true;
            Config.GuestUserInterface.StartScreen.IsDisplayBrowseButtonEnabled = true;
            Config.GuestUserInterface.StartScreen.TitleBackgroundViewX = "74";
            Config.GuestUserInterface.StartScreen.TitleBackgroundViewY = "114";
            Config.GuestUserInterface.StartScreen.AreWelcomeScreenBoothIconsEnabled = false;
            // Default start-screen template with a background image, title and subtitle text
            // layers, four capture-mode buttons and a browse button. The four mode buttons are 150
            // wide at LeftX 84, 234, 384 and 534, so each begins where the previous one ends, all
            // at TopY 650. Each layer's ImagePath is later passed to the asset filter as a
            // StartScreenThemeImage.
            Config.GuestUserInterface.StartScreen.ThemeTemplate = new LBThemeTemplate
            {
                Height = "1024",
                Width = "768",
                Name = "LB BG1",
                Layers = new System.Collections.Generic.List<LBLayer>()
                {
                    new LBLayer
                    {
                        // This image lies below ScreenEditorThemeAssetUrlPrefix. It stays out of
                        // the referenced-asset list only if
                        // EventAsset.IsAssetIdForThemeTemplateBuiltInAsset recognises it.
                        Type = "Image",
                        ImagePath = "https://booth-assets.example/booth_apps/assets/screen_editor/welcome_screen/lb_bg1/lb_bg1.png",
                        Width = "1024",
                        Height = "768",
                        LeftX = "0",
                        TopY = "0",
                        Rotation = "0",
                        OrderIndex = "0",
                        KeepAspect = true,
                        Name = "background"
                    },
                    new LBLayer
                    {
                        Type = "Text",
                        Text = "Your Title Here",
                        FontStyle = "Avenir",
                        FontColor = "#FFFFFF",
                        FontSize = "28",
                        Width = "450",
                        Height = "150",
                        LeftX = "150",
                        TopY = "190",
                        Rotation = "0",
                        OrderIndex = "1",
                        Name="title"
                    },
                    new LBLayer
                    {
                        Type = "Text",
                        Text = "Your Subtitle Here",
                        FontStyle = "Avenir",
                        FontColor = "#FFFFFF",
                        FontSize = "15",
                        Width = "250",
                        Height = "70",
                        LeftX = "250",
                        TopY = "285",
                        Rotation = "0",
                        OrderIndex = "2",
                        Name="subtitle"
                    },
                    new LBLayer
                    {
                        Type = "Button",
                        ImagePath = "Photo_white",
                        FontStyle = "Arial",
                        FontSize = "15",
                        Width = "150",
                        Height = "150",
                        LeftX = "84",
                        TopY = "650",
                        Rotation = "0",
                        OrderIndex = "4",
                        FontColor = "#FFFFFF",
                        KeepAspect = true,
                        Name="Photo",
                        Text="Photo"
                    },
                    new LBLayer
                    {
                        Type = "Button",
                        ImagePath = "GIF_white",
                        FontStyle = "Arial",
                        FontSize = "15",
                        Width = "150",
                        Height = "150",
                        LeftX = "234",
                        TopY = "650",
                        Rotation = "0",
                        OrderIndex = "5",
                        FontColor = "#FFFFFF",
                        KeepAspect = true,
                        Name="GIF",
                        Text="GIF"
                    },
                    new LBLayer
                    {
                        Type = "Button",
                        ImagePath = "Boomerang_white",
                        FontStyle = "Arial",
                        FontSize = "15",
                        Width = "150",
                        Height = "150",
                        LeftX = "384",
                        TopY = "650",
                        Rotation = "0",
                        OrderIndex = "6",
                        FontColor = "#FFFFFF",
                        KeepAspect = true,
                        Name="Boomerang",
                        Text="Boomerang"
                    },
                    new LBLayer
                    {
                        Type = "Button",
                        ImagePath = "Video_white",
                        FontStyle = "Arial",
                        FontSize = "15",
                        Width = "150",
                        Height = "150",
                        LeftX = "534",
                        TopY = "650",
                        Rotation = "0",
                        OrderIndex = "7",
                        FontColor = "#FFFFFF",
                        KeepAspect = true,
                        Name="Video",
                        Text="Video"
                    },
                    new LBLayer
                    {
                        Type = "Button",
                        FontStyle = "Arial",
                        FontSize = "15",
                        ImagePath = "browse_white",
                        Width = "150",
                        Height = "150",
                        LeftX = "20",
                        TopY = "20",
                        Rotation = "0",
                        OrderIndex = "8",
                        FontColor = "#FFFFFF",
                        KeepAspect = true,
                        Name="browse"
                    }
                }

            };
        }

        /// <summary>
        /// Drops the two alpha digits of a "#AARRGGBB" string by keeping everything from index 3,
        /// so "#80112233" becomes "#112233". Null, empty or anything shorter than nine characters
        /// gives white "#FFFFFF". Longer input is not trimmed, and the digits themselves are not
        /// checked.
        /// </summary>
        public static string ConvertARGBColorToRGB(string argbColor)
        {
            if (string.IsNullOrEmpty(argbColor) || argbColor.Length < 9)
            {
                return "#FFFFFF";
            }

            return "#" + argbColor.Substring(3);
        }

        /// <summary>
        /// Turns "#RRGGBB" into the opaque form "#FFRRGGBB". Null, empty or a value without a
        /// leading '#' gives opaque white "#FFFFFFFF".
        /// </summary>
        public static string ConvertRGBColorToARGB(string rgbColor)
        {
            if (string.IsNullOrEmpty(rgbColor) || !rgbColor.StartsWith("#", StringComparison.Ordinal))
            {
                return "#FFFFFFFF";
            }

            // Ensure the hex value has 6 digits
            string normalizedRgbColor = rgbColor.Length < 7
                ? new string('0', 7 - rgbColor.Length) + rgbColor[1..]
                : rgbColor[1..];

            // Short values are padded with leading zeros, not expanded as shorthand: "#ABC"
            // becomes "000ABC" and then "#FF000ABC", and a bare "#" gives "#FF000000". Longer
            // values pass through unchanged, so "#11223344" yields "#FF11223344".
            try
            {
                // Will throw FormatException if invalid hex value
                Convert.FromHexString(normalizedRgbColor);

                // FromHexString is called only to validate; its byte array is discarded, and the
                // normalized digits keep their original case.
                return "#FF" + normalizedRgbColor;
            }
            catch (FormatException)
            {
                // An odd digit count also lands here: "#1234567" leaves seven digits, which
                // FromHexString rejects, so the result is white.
                return "#FFFFFFFF";
            }
        }
        /// <summary>
        /// Serializes this object, including Config and inherited members, to indented JSON with
        /// camelCase property names. Errors raised while serializing are logged through the given
        /// logger and marked handled, so the failing value is skipped and text is still returned
        /// instead of an exception. The logger must be non-null whenever an error can occur.
        /// </summary>
        public string SerializeToJson(ILog logger)
        {
            var settings = new JsonSerializerSettings
            {
                Error = (object serializer, ErrorEventArgs err) =>
                {
                    logger.Error("Error saving json: ", err.ErrorContext.Error);
                    // Without this flag Json.NET rethrows the error once the callback returns.
                    err.ErrorContext.Handled = true;
                }
            };
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Maps a virtual-attendant media value to an asset id. Empty input gives empty output, and
        /// a value that EventAsset.IsAssetIdAUrl accepts goes through GetEventAssetIdFromUri.
        /// Anything else is treated as a built-in file name and combined with the helper's
        /// WindowsVirtualAttendantFolderName, so the helper must be non-null on that path only.
        /// </summary>
        public static string GetVirtualAttendantEventAssetIdFromUri(string url, LBEventPreferencesHelper eventPreferencesHelper)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            if (EventAsset.IsAssetIdAUrl(url))
            {
                return GetEventAssetIdFromUri(url);
            }

            return EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(eventPreferencesHelper.WindowsVirtualAttendantFolderName, url);
        }

        public static string GetEventAssetIdFromUri(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }

                if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(url))
                {
                    return url;
                }

                if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(url))
                {
                    return url;
                }

                if (url.StartsWith(LBEventPreferences.AIPortraitsBuiltInAssetUrlPrefix, StringComparison.Ordinal))
                {
                    return url;
                }

                Uri uri = new Uri(url);
                return uri.Segments.Length > 5 ? String.Join("", uri.Segments.Skip(5)) : uri.Segments.Last();
            }
            catch (Exception e)
            {
                // A relative or malformed string makes the Uri constructor throw
                // UriFormatException. The failure is logged and an empty id returned, which
                // GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn then skips.
                _log.Error("Invalid URL for event asset: " + url, e);
                return String.Empty;
            }
        }

        /// <summary>
        /// Appends one entry to eventAssetIdsAndTypes when url names a custom uploaded asset. The
        /// list is not checked for duplicates, so the same id can be added more than once. The
        /// helper is consulted only for the three animated-overlay types, and a null helper skips
        /// that check.
        /// </summary>
        public void GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(string url, List<EventAssetIdAndType> eventAssetIdsAndTypes, EventAssetTypeEnum eventAssetType, LBEventPreferencesHelper eventPreferencesHelper = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // Built-in values are filtered first, in order: animated overlays, virtual-attendant
            // media, theme templates, then AI portrait URLs. None of them produces an entry.
            if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(url))
            {
                return;
            }

            if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(url))
            {
                return;
            }

            if (EventAsset.IsAssetIdForThemeTemplateBuiltInAsset(url))
            {
                return;
            }

            if (url.StartsWith(AIPortraitsBuiltInAssetUrlPrefix, StringComparison.Ordinal))
            {
                return;
            }

            if ((eventAssetType == EventAssetTypeEnum.VideoAnimatedOverlayLandscape) ||
                (eventAssetType == EventAssetTypeEnum.VideoAnimatedOverlayPortrait) ||
                (eventAssetType == EventAssetTypeEnum.VideoAnimatedOverlaySquare))
            {
                if (eventPreferencesHelper != null)
                {
                    // A URL that is a key in the helper's built-in overlay table is skipped, even
                    // though it would otherwise be parsed as a custom asset.
                    if (eventPreferencesHelper.BuiltInLumaBoothAndDslrBoothVideoAnimatedOverlayAssets.ContainsKey(url))
                    {
                        return;
                    }
                }
            }

            string eventAssetId;
            // Values starting with a start-screen prefix are already ids and are stored as they
            // are, so "button_photo_2.png" yields the id "button_photo_2.png".
            if (url.StartsWith(StartScreenImageFileNamePrefix, StringComparison.Ordinal) ||
                url.StartsWith(StartScreenButtonPhotoFileNamePrefix, StringComparison.Ordinal))
            {
                eventAssetId = url;
            }
            else if (EventAsset.IsAssetIdAUrl(url))
            {
                eventAssetId = GetEventAssetIdFromUri(url);
            }
            else
            {
                // Any other value that is neither start-screen prefixed nor accepted as a URL is
                // not reported.
                return;
            }

            // The id can still be empty when GetEventAssetIdFromUri failed to parse the URL; such
            // values are dropped.
            if (!string.IsNullOrEmpty(eventAssetId))
            {
                // Url keeps the original value, so the caller receives both the derived id and the
                // string it came from.
                EventAssetIdAndType eventAsset = new EventAssetIdAndType
                {
                    Id = eventAssetId,
                    Type = eventAssetType,
                    Url = url
                };

                eventAssetIdsAndTypes.Add(eventAsset);
            }
        }

        /// <summary>
        /// Builds the storage key for an uploaded asset. The values are inserted as given, without
        /// escaping, so ("a.png", "u1", "e1") gives "lb/event/u1/e1/a.png".
        /// </summary>
        public static string GetEventAssetUploadPathForBackblazeB2(string uploadFileNameWithExtension, string userId, string eventId)
        {
            return $"lb/event/{userId}/{eventId}/{uploadFileNameWithExtension}";
        }

        /// <summary>
        /// Inverse of GetEventAssetIdFromUri. Empty gives empty, built-in overlay ids are looked up
        /// in the helper's table, and virtual-attendant ids become a file name rather than a URL.
        /// AI portrait URLs come back unchanged. Any other id becomes the storage host plus
        /// GetEventAssetUploadPathForBackblazeB2, whose five leading segments
        /// GetEventAssetIdFromUri strips off again.
        /// </summary>
        public static string BuildUriForEventAssetId(LBEventPreferencesHelper eventPreferencesHelper, string eventAssetId, string userId, string eventId)
        {
            if (string.IsNullOrEmpty(eventAssetId))
            {
                return string.Empty;
            }

            if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(eventAssetId))
            {
                string builtInAssetUrl;
                try
                {
                    // A missing key throws KeyNotFoundException and a null helper throws
                    // NullReferenceException; both are caught here and give an empty URL.
                    builtInAssetUrl = eventPreferencesHelper.BuiltInDslrBoothAndLumaBoothVideoAnimatedOverlayAssets[eventAssetId];
                }
                catch (Exception)
                {
                    builtInAssetUrl = string.Empty;
                }
                return builtInAssetUrl;
            }

            if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(eventAssetId))
            {
                return EventAsset.GetVirtualAttendantFileNameFromId(eventAssetId);
            }

            if (eventAssetId.StartsWith(AIPortraitsBuiltInAssetUrlPrefix, StringComparison.Ordinal))
            {
                return eventAssetId;
            }

            // For id "a.png", user "u1" and event "e1" this yields the storage host followed by
            // "lb/event/u1/e1/a.png".
            string fullPath = GetEventAssetUploadPathForBackblazeB2(eventAssetId, userId, eventId);
            return "https://asset-storage.example/" + fullPath;
        }

        /// <summary>
        /// Returns ids that are in the new list but not the old one. Except is a set difference, so
        /// the result has no duplicates, keeps the order of first appearance in newEventAssetIds,
        /// and compares ordinally and case-sensitively. Old [a, b] and new [b, c, c] give [c], and
        /// a null list throws ArgumentNullException.
        /// </summary>
        public List<string> GetNewReferencedEventAssetIds(List<string> oldEventAssetIds, List<string> newEventAssetIds)
        {
            return [.. newEventAssetIds.Except(oldEventAssetIds)];
        }

        /// <summary>
        /// Returns old ids that the new list no longer references, with the same set rules as the
        /// method above; old [a, b] and new [b, c] give [a].
        /// </summary>
        public List<string> GetEventAssetIdsToBeDeleted(List<string> oldEventAssetIds, List<string> newEventAssetIds)
        {
            return [.. oldEventAssetIds.Except(newEventAssetIds)];
        }

        /// <summary>
        /// Appends an entry for every custom asset referenced by Config to the caller's list
        /// without clearing it, so existing entries stay and new ones follow them. Each value goes
        /// through GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn, tagged with the asset
        /// type of the setting it came from. Each collection walked here must be non-null, because
        /// foreach would throw; only a preset's ReferenceImages is checked for null.
        /// </summary>
        public void GetReferencedEventAssets(List<EventAssetIdAndType> eventAssetIdsAndTypes)
        {
            // A fresh helper supplies the built-in overlay table. It is passed only for the
            // Windows video overlays below, so every other value skips the table check.
            LBEventPreferencesHelper eventPreferencesHelper = new LBEventPreferencesHelper();
            foreach(var layout in this.Config.CaptureSettings.PrintGif.Layouts)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(layout, eventAssetIdsAndTypes, EventAssetTypeEnum.Template);
            }

            foreach (var overlayImage in this.Config.CaptureSettings.Gif.OverlayImages)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(overlayImage, eventAssetIdsAndTypes, EventAssetTypeEnum.GifImageOverlay);
            }

            foreach (var overlayImage in this.Config.CaptureSettings.Boomerang.OverlayImages)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(overlayImage, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangImageOverlay);
            }

            foreach (var soundTrack in this.Config.CaptureSettings.Boomerang.SoundTracks)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(soundTrack, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangSoundTrack);
            }

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Video.PreRollVideo, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoPreRollVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Video.PostRollVideo, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoPostRollVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Video.PreRollVideoThumb, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoPreRollVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Video.PostRollVideoThumb, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoPostRollVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Video.OverlayImage, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoImageOverlay);

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.AfterRecordingVideo, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangAfterRecordingVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.AfterRecordingThumb, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangAfterRecordingVideoThumb);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.BeforeRecordingVideo, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangBeforeRecordingVideo);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.BeforeRecordingThumb, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangBeforeRecordingVideoThumb);

            foreach (var customVideoOverlay in this.Config.CaptureSettings.Boomerang.CustomVideoOverlays)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(customVideoOverlay.OverlayPath, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoImageOverlay);
            }

            foreach (var windowsVideoOverlay in this.Config.CaptureSettings.Boomerang.WindowsVideoOverlays)
            {
                // Windows overlays are tagged VideoAnimatedOverlayPortrait, one of the three types
                // for which the filter consults the helper's built-in table.
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(windowsVideoOverlay.Path, eventAssetIdsAndTypes, EventAssetTypeEnum.VideoAnimatedOverlayPortrait,eventPreferencesHelper);
            }

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.OverlayImage, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangImageOverlay);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.CaptureSettings.Boomerang.SoundTrack, eventAssetIdsAndTypes, EventAssetTypeEnum.BoomerangSoundTrack);

            // Text layers leave ImagePath unset, and such null or empty paths return early inside
            // the filter.
            foreach (var layer in this.Config.GuestUserInterface.StartScreen.ThemeTemplate.Layers)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(layer.ImagePath, eventAssetIdsAndTypes, EventAssetTypeEnum.StartScreenThemeImage);
            }

            foreach (var backgroundImage in this.Config.GreenScreen.BackgroundImages)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(backgroundImage, eventAssetIdsAndTypes, EventAssetTypeEnum.GreenScreenBackground);
            }

            foreach (var overlayImage in this.Config.GreenScreen.OverlayImages)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(overlayImage, eventAssetIdsAndTypes, EventAssetTypeEnum.GreenScreenImageOverlay);
            }

            foreach (var beforeCaptureItem in this.Config.VirtualAttendent.Custom.BeforeCapture)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(beforeCaptureItem, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            }

            foreach (var afterCaptureItem in this.Config.VirtualAttendent.Custom.AfterCapture)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(afterCaptureItem, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            }

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.AfterProcessing, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.EndOfSession, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.StartScreen, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.SelectAnEffect, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.BeforeSignature, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.BeforeProcessing, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);
            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.VirtualAttendent.Custom.CountdownVideo, eventAssetIdsAndTypes, EventAssetTypeEnum.MediaForVirtualAttendant);

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.GuestUserInterface.SharingScreenTemplateId, eventAssetIdsAndTypes, EventAssetTypeEnum.SharingScreenTemplate);

            GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(this.Config.GuestUserInterface.SayCheeseImage, eventAssetIdsAndTypes, EventAssetTypeEnum.SayCheeseImage);

            foreach (var customSticker in this.Config.Stickers.CustomStickers)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(customSticker, eventAssetIdsAndTypes, EventAssetTypeEnum.CustomSticker);
            }

            // The preset's own image and every prompt reference image are all reported as
            // AIPortraitReferenceImage.
            foreach (var preset in this.Config.AIPortraits.Presets)
            {
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(preset.ImageUrl, eventAssetIdsAndTypes, EventAssetTypeEnum.AIPortraitReferenceImage);
                // Prompt may be null; the null-conditional access covers both a missing prompt and
                // a missing reference-image list.
                if (preset.Prompt?.ReferenceImages != null)
                {
                    foreach (var refImage in preset.Prompt.ReferenceImages)
                    {
                        GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(refImage.Url, eventAssetIdsAndTypes, EventAssetTypeEnum.AIPortraitReferenceImage);
                    }
                }
            }

            foreach (var customFilter in this.Config.Effects.CustomFilters)
            {
                // Custom filter entries are the last values walked and are reported as LUTFile
                // assets.
                GetEventAssetIdFromUriAndAddToListIfValidAndNotBuiltIn(customFilter, eventAssetIdsAndTypes, EventAssetTypeEnum.LUTFile);
            }
        }
    }
}
