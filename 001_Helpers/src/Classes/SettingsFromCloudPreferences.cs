/*
 * Copies a cloud event preferences object into this settings instance, section by section: booth
 * modes, GIF, boomerang and video capture, sharing, start screen, effects, stickers, green screen,
 * survey, disclaimer, virtual attendant, guest labels, export, payments, AI portraits and
 * printing. Along the way it converts cloud values into local forms: numeric strings go through
 * int.Parse or float.Parse, size strings become enum values, asset URLs become asset ids through
 * GetEventAssetIdFromUri, and RGB colors become ARGB strings. A single LBEventPreferencesHelper is
 * created for the call and shared by the built-in overlay lookup and the virtual attendant steps.
 * Some steps must run after the lists they work on are complete, such as the timeline start-time
 * recalculation, survey positioning and the guest text defaulting. A few properties are assigned
 * twice, and the later assignment wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Helpers.Enums;
using System.Windows.Media;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Helpers.Classes.EventPreferences;
using Helpers.Localization;
using Timer = System.Threading.Timer;
using System.Data.Common;
using static Helpers.Classes.EventPreferences.LBEventPreferences;
namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass 
    {
        /// <summary>
        /// Expects eventPreferences, its Config and every nested section read below to be non-null,
        /// and every numeric string to hold a whole number. A null or malformed value makes
        /// int.Parse throw partway through. Everything assigned before that point stays changed, so
        /// the instance is left half updated. Lists are rebuilt from scratch on every call, while
        /// several sub-objects (GifAndBoomerang, EmailSettings, SmsSettings, SurveyQuestions) are
        /// reused when they already exist.
        /// </summary>
        public void LoadCloudEventPreferences(LBEventPreferences eventPreferences)
        {
            this.TargetDevice = eventPreferences.TargetDevice;
            this.ExperienceType = eventPreferences.ExperienceType;
            this.EventSchemaVersion = eventPreferences.Version;
            this.IsSlowMoOr360ModeEnabled = eventPreferences.Config.CaptureSettings.BoothMode.IsBoomerang;
            this.IsOnlyGIF = eventPreferences.Config.CaptureSettings.BoothMode.Gif;
            this.IsPhotoModeEnabled = eventPreferences.Config.CaptureSettings.BoothMode.IsPrintGIF;
            this.IsVideo = eventPreferences.Config.CaptureSettings.BoothMode.IsVideo;
            this.IsAutomaticAnimatedGIFGenerationEnabled = eventPreferences.Config.CaptureSettings.PrintGif.IsGenerateGifEnabled;
            // A new list replaces any previous favorites. Unlike the boomerang, sticker and effect
            // lists further down, an id that comes back empty is still added here.
            this.FavoriteTemplateIds = new List<string>();
            foreach (string imageUrl in eventPreferences.Config.CaptureSettings.PrintGif.Layouts)
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(imageUrl);
                this.FavoriteTemplateIds.Add(assetId);
            }

            var helper = new LBEventPreferencesHelper();

            // These timing strings must be whole numbers. "3" parses to 3, but "2.5" throws
            // FormatException and null throws ArgumentNullException, either of which stops the
            // whole load.
            this.SecondsFirstShots = int.Parse(eventPreferences.Config.CaptureSettings.PrintGif.TimeBeforeFirstPhoto);
            this.SecondsBetweenShots = int.Parse(eventPreferences.Config.CaptureSettings.PrintGif.TimeBeforeOtherPhoto);
            this.SecondsDisplayPhotos = int.Parse(eventPreferences.Config.CaptureSettings.PrintGif.TimeDisplayEachPhoto);

            // GifAndBoomerang is created only when missing, so an existing instance keeps any
            // members this method does not assign, and the writes below never dereference null.
            if (this.GifAndBoomerang == null)
            {
                this.GifAndBoomerang = new SettingsGifAndBoomerang();
            }

            {
                string value = eventPreferences.Config.CaptureSettings.Gif.GifSize;
                // This switch has no default branch. A size outside these five strings, such as
                // "640x480" or null, leaves GifSize at whatever it held before the call.
                switch (value)
                {
                    case "720x720":
                        this.GifSize = GifModeEnum.Square720p;
                        break;
                    case "1080x1080":
                        this.GifSize = GifModeEnum.Square1080p;
                        break;
                    case "1280x720":
                        this.GifSize = GifModeEnum.Rectangle720p;
                        break;
                    case "1920x1080":
                        this.GifSize = GifModeEnum.Rectangle1080p;
                        break;
                    case "1080x720":
                        this.GifSize = GifModeEnum.Rectangle1080x720;
                        break;
                }
            }
            this.GifAndBoomerang.GifSecondsFirstShots = int.Parse(eventPreferences.Config.CaptureSettings.Gif.TimeBeforeFirstPhoto);
            this.GifAndBoomerang.GifSecondsBetweenShots = int.Parse(eventPreferences.Config.CaptureSettings.Gif.TimeBeforeOtherPhoto);
            this.GifAndBoomerang.GifSecondsDisplayPhotos = int.Parse(eventPreferences.Config.CaptureSettings.Gif.TimeDisplayEachPhoto);
            this.GifDelayBetweenFrames = int.Parse(eventPreferences.Config.CaptureSettings.Gif.FrameDelay);
            this.GifReverse = eventPreferences.Config.CaptureSettings.Gif.IsReverse;
            // The GIF photo count is parsed like the timings, so it must also be a whole-number
            // string.
            this.GifNumberPhotos = int.Parse(eventPreferences.Config.CaptureSettings.Gif.PhotosNumber);
            // The GIF overlay list keeps every converted id, including empty ones, unlike the
            // boomerang overlays below, which filter them out.
            this.GifOverlayAssetIds = new List<string>();
            foreach (string imageUrl in eventPreferences.Config.CaptureSettings.Gif.OverlayImages)
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(imageUrl);
                this.GifOverlayAssetIds.Add(assetId);
            }

            {
                string value = eventPreferences.Config.CaptureSettings.Boomerang.BoomerangSize;
                // The boomerang switch recognizes only four sizes: it has no "1080x720" case and
                // no default branch. Any other value, including "1080x720", keeps the previous
                // BoomerangSize.
                switch (value)
                {
                    case "720x720":
                        this.GifAndBoomerang.BoomerangSize = GifModeEnum.Square720p;
                        break;
                    case "1080x1080":
                        this.GifAndBoomerang.BoomerangSize = GifModeEnum.Square1080p;
                        break;
                    case "1280x720":
                        this.GifAndBoomerang.BoomerangSize = GifModeEnum.Rectangle720p;
                        break;
                    case "1920x1080":
                        this.GifAndBoomerang.BoomerangSize = GifModeEnum.Rectangle1080p;
                        break;
                }
            }
            this.GifAndBoomerang.CountdownBeforeBoomerangInSeconds = int.Parse(eventPreferences.Config.CaptureSettings.Boomerang.CountDown);
            this.BoomerangDelayBetweenFrames = int.Parse(eventPreferences.Config.CaptureSettings.Boomerang.FrameDelay);
            this.IsReverseVideoEnabled = eventPreferences.Config.CaptureSettings.Boomerang.IsReverse;
            // The duration is divided by 1000d so the result is a double: "3500" becomes 3.5,
            // where integer division would have produced 3.
            this.BoomerangLength = int.Parse(eventPreferences.Config.CaptureSettings.Boomerang.Duration) / 1000d;
            // The pre-roll and post-roll ids are stored as converted, with no empty check, so a
            // missing video URL yields whatever GetEventAssetIdFromUri returns for it.
            this.GifAndBoomerang.SlowMoPreRollVideoAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.CaptureSettings.Boomerang.BeforeRecordingVideo);
            this.GifAndBoomerang.SlowMoPostRollVideoAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.CaptureSettings.Boomerang.AfterRecordingVideo);
            this.GifAndBoomerang.BoomerangOverlayAssetIds = new List<string>();
            foreach (string imageUrl in eventPreferences.Config.CaptureSettings.Boomerang.OverlayImages)
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(imageUrl);
                // Any overlay URL whose converted id is null or empty is dropped, so the list
                // holds only usable ids.
                if (!string.IsNullOrEmpty(assetId))
                {
                    this.GifAndBoomerang.BoomerangOverlayAssetIds.Add(assetId);
                }
            }
            this.GifAndBoomerang.SlowMoMp3SoundTrackAssetIds = new List<string>();
            // Sound tracks use the same filter: only non-empty ids reach
            // SlowMoMp3SoundTrackAssetIds.
            foreach (string soundTrackUrl in eventPreferences.Config.CaptureSettings.Boomerang.SoundTracks)
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(soundTrackUrl);
                if (!string.IsNullOrEmpty(assetId))
                {
                    this.GifAndBoomerang.SlowMoMp3SoundTrackAssetIds.Add(assetId);
                }
            }
            this.VideoAnimatedOverlayAssetConfigurations = new List<VideoAnimatedOverlayAssetConfiguration>();
            foreach (LBWindowsVideoOverlay windowsVideoOverlay in eventPreferences.Config.CaptureSettings.Boomerang.WindowsVideoOverlays)
            {
                string assetId;
                // The overlay path is first checked against the helper's built-in table. A match
                // takes the mapped id; any other path is treated as a cloud upload and converted
                // from its URI.
                if (helper.BuiltInLumaBoothAndDslrBoothVideoAnimatedOverlayAssets.ContainsKey(windowsVideoOverlay.Path))
                {
                    // dslrBooth Animation Overlay
                    assetId = helper.BuiltInLumaBoothAndDslrBoothVideoAnimatedOverlayAssets[windowsVideoOverlay.Path];
                }
                else
                {
                    // Animation Overlay uploaded from the cloud, look for the asset Id for its path.
                    assetId = LBEventPreferences.GetEventAssetIdFromUri(windowsVideoOverlay.Path);
                }
                // Each overlay's display options (color, loop, opacity, video type) are copied
                // onto a new configuration beside the resolved asset id.
                var animatedOverlayAssetConfiguration = new VideoAnimatedOverlayAssetConfiguration();
                animatedOverlayAssetConfiguration.AssetId = assetId;
                animatedOverlayAssetConfiguration.CustomColor = windowsVideoOverlay.CustomColor;
                animatedOverlayAssetConfiguration.IsCustomColorEnabled = windowsVideoOverlay.IsCustomColorEnabled;
                animatedOverlayAssetConfiguration.IsLoopEnabled = windowsVideoOverlay.IsLoopEnabled;
                animatedOverlayAssetConfiguration.Opacity = windowsVideoOverlay.Opacity;
                animatedOverlayAssetConfiguration.VideoType = windowsVideoOverlay.VideoType;
                this.VideoAnimatedOverlayAssetConfigurations.Add(animatedOverlayAssetConfiguration);
            }
            // Timelines are built in the cloud's order, so list order is playback order.
            this.VideoTimelines = new List<VideoTimeline>();
            foreach (LBTimeline savedVideoTimeline in eventPreferences.Config.CaptureSettings.Boomerang.Timelines)
            {
                var timeline = VideoTimeline.BuildFromLBTimeline(savedVideoTimeline);
                this.VideoTimelines.Add(timeline);
            }
            // Guards the empty case: Last() on an empty list throws InvalidOperationException, so
            // with no timelines nothing is flagged.
            if (this.VideoTimelines.Count > 0)
            {
                this.VideoTimelines.Last().IsLast = true;
            }
            // Runs only after the list is complete and its final entry is flagged, so it sees the
            // whole ordered set.
            VideoTimeline.RecalculateOutputAdjustedStartTimes(this.VideoTimelines);
            {
                string value = eventPreferences.Config.CaptureSettings.Video.VideoSize;
                // Here "1920x1080" shares the default branch, so an unknown or null size falls
                // back to FullHD. Unlike the GIF and boomerang switches, this setting is therefore
                // always overwritten.
                switch (value)
                {
                    case "720x720":
                        this.VideoResolution = VideoResolutionEnum.Square_720x720;
                        break;
                    case "1080x1080":
                        this.VideoResolution = VideoResolutionEnum.Square_1080x1080;
                        break;
                    case "1280x720":
                        this.VideoResolution = VideoResolutionEnum.HD_1280x720;
                        break;
                    case "1920x1080":
                    default:
                        this.VideoResolution = VideoResolutionEnum.FullHD_1920x1080;
                        break;
                }
            }
            this.VideoOutputQuality = int.Parse(eventPreferences.Config.CaptureSettings.Video.Quality);
            // The motion trigger is read from the boomerang section but stored in a general
            // setting.
            this.IsStartCaptureWhenMotionIsDetectedEnabled = eventPreferences.Config.CaptureSettings.Boomerang.TriggerWithMotion;
            this.CountdownBeforeVideo1InSeconds = int.Parse(eventPreferences.Config.CaptureSettings.Video.CountDown);
            this.VideoMaxLength = int.Parse(eventPreferences.Config.CaptureSettings.Video.Duration);

            // The single video overlay image becomes a list of at most one id: an empty id leaves
            // the list empty.
            this.VideoImageOverlayAssetIds = new List<string>();
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.CaptureSettings.Video.OverlayImage);
                if (!string.IsNullOrEmpty(assetId))
                {
                    this.VideoImageOverlayAssetIds.Add(assetId);
                }
            }
            this.PreRollVideoAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.CaptureSettings.Video.PreRollVideo);
            this.PostRollVideoAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.CaptureSettings.Video.PostRollVideo);
            // These nullable flags treat a missing value as enabled: null ?? true gives true.
            this.ClipLiveviewToTemplate = eventPreferences.Config.CaptureSettings.IsCropLiveViewEnabled ?? true;
            this.TriggerCameraAutomatically = eventPreferences.Config.CaptureSettings.IsTriggerCameraAutomaticallyEnabled ?? true;
            this.IsFlashScreenEnabled = eventPreferences.Config.CaptureSettings.IsFlashScreenEnabled ?? true;
            // The lifted ! keeps null as null, so null ?? false gives false and the cancel button
            // is not hidden. A cloud value of true gives false, and false gives true.
            this.HideCancelButton = !eventPreferences.Config.CaptureSettings.IsShowCancelButtonEnabled ?? false;
            this.ShowThumbs = eventPreferences.Config.CaptureSettings.IsShowPhotoThumbnailsEnabled ?? true;
            // A missing thumbnail location becomes 0, and a missing fullscreen or keyboard flag
            // becomes false.
            this.ThumbnailLocationIndex = eventPreferences.Config.CaptureSettings.PhotoThumbnailsLocation.GetValueOrDefault();
            this.FlipHorizontal = eventPreferences.Config.CaptureSettings.FlipHorizontal;
            this.StartInFullscreen = eventPreferences.Config.CaptureSettings.IsStartInFullscreenEnabled.GetValueOrDefault();
            this.IsForceWindowsVirtualKeyboardToShowEnabled = eventPreferences.Config.CaptureSettings.IsForceWindowsVirtualKeyboardToShowEnabled.GetValueOrDefault();
            this.UseEmail = eventPreferences.Config.Sharing.Email.IsEnabled;
            TextRetake = eventPreferences.Config.Sharing.SharingOptions.RetakeButtonText;
            // EmailSettings is created only when missing, so its other members survive the reload.
            if (EmailSettings == null)
            {
                EmailSettings = new EmailSettings();
            }
            this.EmailSettings.FromEmail = eventPreferences.Config.Sharing.Email.ReplyTo;
            this.EmailSettings.DefaultBody = eventPreferences.Config.Sharing.Email.Body;
            this.EmailSettings.DefaultSubject = eventPreferences.Config.Sharing.Email.Subject;
            this.TextEnterEmail = eventPreferences.Config.Sharing.Email.HeaderLabel;
            this.TextSendEmail = eventPreferences.Config.Sharing.Email.SendEmailButton;
            this.UseSms = eventPreferences.Config.Sharing.Sms.IsEnabled;
            if (SmsSettings == null)
            {
                SmsSettings = new SmsSettings();
            }
            // Country code precedence: the cloud value if present; otherwise any code already
            // held; otherwise the app-wide SmsCountryCode; and "1" if that is also null.
            if (eventPreferences.Config.Sharing.Sms.CountryCode != null)
            {
                this.SmsSettings.CountryCode = eventPreferences.Config.Sharing.Sms.CountryCode;
            }
            else if (this.SmsSettings.CountryCode == null)
            {
                this.SmsSettings.CountryCode = AppSettings.Instance.SmsCountryCode ?? "1";
            }
            this.SmsMessage = eventPreferences.Config.Sharing.Sms.Message;
            this.TextEnterPhoneNumber = eventPreferences.Config.Sharing.Sms.HeaderLabel;
            this.TextSendSMS = eventPreferences.Config.Sharing.Sms.SendSMSButton;
            this.IsWhatsAppSharingEnabled = eventPreferences.Config.Sharing.Whatsapp.IsEnabled;
            this.WhatsAppCountryCode = eventPreferences.Config.Sharing.Whatsapp.CountryCode;
            this.WhatsAppMessage = eventPreferences.Config.Sharing.Whatsapp.Message;
            this.TextEnterPhoneNumber = eventPreferences.Config.Sharing.Whatsapp.EnterPhoneNumberText;
            this.TextScanWithYourMobilePhone = eventPreferences.Config.Sharing.Whatsapp.QrCodeHeaderText;
            this.UseQrCode = eventPreferences.Config.Sharing.SharingOptions.IsQrCodeEnabled;
            this.SharingShowOriginals = eventPreferences.Config.Sharing.SharingOptions.ShowOriginalPhotos;
            this.EnableUpload = eventPreferences.Config.Sharing.SharingOptions.IsCloudSharingEnabled;
            this.IsUploadOriginalPhotosEnabled = eventPreferences.Config.Sharing.SharingOptions.UploadOriginalPhotos;
            this.IsRetakeButtonEnabled = eventPreferences.Config.Sharing.SharingOptions.ShowRetakeOption;
            // The sharing screen timeout must be a whole-number string, like the capture timings.
            this.SecondsBetweenGroups = int.Parse(eventPreferences.Config.Sharing.SharingOptions.SharingScreenTimeOut);
            this.IsSkipSharingScreenEnabled = eventPreferences.Config.Sharing.SharingOptions.IsSkipSharingScreenEnabled;
            this.SharingHideDoneButton = eventPreferences.Config.Sharing.SharingOptions.IsDoneButtonHidden;
            this.SharingButtonLocation = eventPreferences.Config.Sharing.SharingOptions.ButtonLocation;
            this.SharingShowLabels = eventPreferences.Config.Sharing.SharingOptions.AreButtonsLabelsVisible;
            // Both colors go through ConvertRGBColorToARGB before being stored as strings. The
            // same conversion feeds the green screen key colors further down.
            this.ThemeColor = LBEventPreferences.ConvertRGBColorToARGB(eventPreferences.Config.GuestUserInterface.PrimaryColor);
            this.StartScreenColor = LBEventPreferences.ConvertRGBColorToARGB(eventPreferences.Config.GuestUserInterface.BackgroundColor);
            this.ShowBrowseButton = eventPreferences.Config.GuestUserInterface.StartScreen.IsDisplayBrowseButtonEnabled;
            // Only two stretch values can come from the cloud: 3 when the start screen should be
            // filled, 2 otherwise.
            this.StartScreenStretch = eventPreferences.Config.GuestUserInterface.StartScreen.FillStartScreen ? 3 : 2;
            this.LiveViewStartScreen = eventPreferences.Config.GuestUserInterface.StartScreen.ShowLiveViewOnStartScreen;
            this.EnableLiveview = eventPreferences.Config.GuestUserInterface.StartScreen.IsLiveViewDuringCountdownEnabled;
            this.AreWelcomeScreenBoothIconsEnabled = eventPreferences.Config.GuestUserInterface.StartScreen.AreWelcomeScreenBoothIconsEnabled ?? true;

            this.IsBeautifyFilterEnabled = eventPreferences.Config.Effects.IsBeautyModeEnabled;
            // Smoothness is scaled by 10: "5" gives a filter level of 50.
            this.BeautifyFilterLevel = int.Parse(eventPreferences.Config.Effects.Smoothness) * 10;
            // Three outcomes: filters off gives No regardless of auto-cycle; filters on with
            // auto-cycle gives Automatically; filters on without it gives Ask.
            if (eventPreferences.Config.Effects.IsFilterEnabled)
            {
                if (eventPreferences.Config.Effects.IsAutoCycle)
                {
                    this.EffectSetting = EffectSettingEnum.Automatically;
                }
                else
                {
                    this.EffectSetting = EffectSettingEnum.Ask;
                }
            }
            else
            {
                this.EffectSetting = EffectSettingEnum.No;
            }
            this.AvailableDefaultEffects = new List<string>();
            this.AvailableCustomEffectsAssetsIds = new List<string>();
            foreach (string selectedFilter in eventPreferences.Config.Effects.SelectedFilters)
            {
                // A filter given as a URL is a custom effect stored by asset id. Anything else is
                // a built-in file name mapped to a display name.
                if (EventAsset.IsAssetIdAUrl(selectedFilter))
                {
                    var assetId = LBEventPreferences.GetEventAssetIdFromUri(selectedFilter);
                    if (!string.IsNullOrEmpty(assetId))
                    {
                        this.AvailableCustomEffectsAssetsIds.Add(assetId);
                    }
                }
                else
                {
                    string name;
                    switch (selectedFilter)
                    {
                        // "Original.cube" maps to an empty name, which is still added to
                        // AvailableDefaultEffects.
                        case "Original.cube":
                            name = "";
                            break;
                        case "BW Glam.cube":
                            name = "Black and White Glam";
                            break;
                        default:
                            // Chop off the .cube and use the resulting name.
                            name = selectedFilter.Replace(".cube", "");
                            break;
                    }
                    this.AvailableDefaultEffects.Add(name);
                }
            }
            this.IsDigitalPropsChecked = eventPreferences.Config.Stickers.IsEnabled;
            // The sticker style changes only when the cloud sends a non-empty value, so an empty
            // style keeps the previous one.
            if (!string.IsNullOrEmpty(eventPreferences.Config.Stickers.SelectedStyle))
            {
                this.DigitalPropsStyle = eventPreferences.Config.Stickers.SelectedStyle;
            }
            this.DigitalPropsAssetIds = new List<string>();
            foreach (var url in eventPreferences.Config.Stickers.CustomStickers)
            {
                var assetId = LBEventPreferences.GetEventAssetIdFromUri(url);
                if (!string.IsNullOrEmpty(assetId))
                {
                    this.DigitalPropsAssetIds.Add(assetId);
                }
            }

            // At most one background mode ends up on: AI removal or chroma keying, chosen by
            // IsAIBackgroundProcess. With green screen disabled, both are false.
            if (eventPreferences.Config.GreenScreen.IsEnabled)
            {
                if (eventPreferences.Config.GreenScreen.IsAIBackgroundProcess)
                {
                    this.IsAIBackgroundRemovalEnabled = true;
                    this.GreenscreenEnable = false;
                }
                else
                {
                    this.GreenscreenEnable = true;
                    this.IsAIBackgroundRemovalEnabled = false;
                }
            }
            else
            {
                this.IsAIBackgroundRemovalEnabled = false;
                this.GreenscreenEnable = false;
            }
            // Auto-cycling is copied whether or not green screen is enabled.
            this.AutoGSBackground = eventPreferences.Config.GreenScreen.IsAutoCycle;
            this.GreenScreenFlashSettings.KeyColor = (Color)ColorConverter.ConvertFromString(LBEventPreferences.ConvertRGBColorToARGB(eventPreferences.Config.GreenScreen.ColorToReplace));
            // Parsing uses the invariant culture, so "85.5" reads with a dot on any locale.
            // Missing values default to "100". Division by 100 maps to a fraction: "85" gives
            // 0.85, and a missing value gives 1.0.
            this.GreenScreenFlashSettings.Sensitivity = float.Parse(eventPreferences.Config.GreenScreen.Sensitivity ?? "100", System.Globalization.CultureInfo.InvariantCulture) / 100;
            this.GreenScreenFlashSettings.Smoothing = float.Parse(eventPreferences.Config.GreenScreen.Smoothness ?? "100", System.Globalization.CultureInfo.InvariantCulture) / 100;
            this.GreenScreenFlashSettings.Auto = eventPreferences.Config.GreenScreen.IsAutoModeEnabled;
            this.GreenScreenNonFlashSettings.Auto = eventPreferences.Config.GreenScreen.IsNoFlashAutoModeEnabled;
            this.GreenScreenNonFlashSettings.KeyColor = (Color)ColorConverter.ConvertFromString(LBEventPreferences.ConvertRGBColorToARGB(eventPreferences.Config.GreenScreen.NoFlashColorToReplace ?? string.Empty));
            this.GreenScreenNonFlashSettings.Sensitivity = float.Parse(eventPreferences.Config.GreenScreen.NoFlashSensitivity ?? "100", System.Globalization.CultureInfo.InvariantCulture) / 100;
            this.GreenScreenNonFlashSettings.Smoothing = float.Parse(eventPreferences.Config.GreenScreen.NoFlashSmoothness ?? "100", System.Globalization.CultureInfo.InvariantCulture) / 100;
            this.GreenScreenBackgrounds = new List<GreenScreenBackground>();
            foreach (string imageUrl in eventPreferences.Config.GreenScreen.BackgroundImages)
            {
                string newGreenScreenBackgroundImageAssetId = LBEventPreferences.GetEventAssetIdFromUri(imageUrl);
                string newGreenScreenBackgroundOverlayImageAssetId = string.Empty;
                // Only backgrounds whose id starts with the background prefix get an overlay. All
                // others keep an empty OverlayAssetId.
                if (newGreenScreenBackgroundImageAssetId.StartsWith(LBEventPreferences.GreenScreenBackgroundFileNamePrefix, StringComparison.Ordinal))
                {
                    // The identifier is the file name without extension, minus the prefix and one
                    // separator character. With prefix P, the id "P_abc.png" yields "abc", and the
                    // search below then looks for an overlay id starting with the overlay prefix
                    // followed by "_abc".
                    string uniqueIdentifier = Path.GetFileNameWithoutExtension(newGreenScreenBackgroundImageAssetId).Substring(LBEventPreferences.GreenScreenBackgroundFileNamePrefix.Length + 1);
                    string overlayPrefix = LBEventPreferences.GreenScreenOverlayFileNamePrefix + "_" + uniqueIdentifier;

                    foreach (var overlayImageUrl in eventPreferences.Config.GreenScreen.OverlayImages)
                    {
                        var candidateOverlayId = LBEventPreferences.GetEventAssetIdFromUri(overlayImageUrl);

                        // This is a prefix match in list order: the first overlay whose id begins
                        // with overlayPrefix is paired, and the loop stops there.
                        if (candidateOverlayId.StartsWith(overlayPrefix, StringComparison.Ordinal))
                        {
                            newGreenScreenBackgroundOverlayImageAssetId = candidateOverlayId;
                            break;
                        }
                    }
                }
                GreenScreenBackground greenScreenBackground = new GreenScreenBackground
                {
                    BackgroundAssetId = newGreenScreenBackgroundImageAssetId,
                    OverlayAssetId = newGreenScreenBackgroundOverlayImageAssetId
                };
                // Placement comes from the first photo config whose BackgroundAssetId equals this
                // background's id. With no match, Top, Left, Width and Height keep the defaults of
                // a new GreenScreenBackground.
                var lbGreenScreenPhotoConfig = eventPreferences.Config.GreenScreen.PhotoConfigs.FirstOrDefault(p => p.BackgroundAssetId == newGreenScreenBackgroundImageAssetId);
                if (lbGreenScreenPhotoConfig != null)
                {
                    greenScreenBackground.Top = lbGreenScreenPhotoConfig.Top;
                    greenScreenBackground.Left = lbGreenScreenPhotoConfig.Left;
                    greenScreenBackground.Width = lbGreenScreenPhotoConfig.Width;
                    greenScreenBackground.Height = lbGreenScreenPhotoConfig.Height;
                }
                this.GreenScreenBackgrounds.Add(greenScreenBackground);
            }
            this.SurveyEnabled = eventPreferences.Config.Survey.IsEnabled;
            this.TextNextButtonOnSurvey = eventPreferences.Config.Survey.NextButton;
            this.TextBackButtonOnSurvey = eventPreferences.Config.Survey.PreviousButton;
            this.TextFinishButtonOnSurvey = eventPreferences.Config.Survey.FinishButton;
            // An existing collection is cleared rather than replaced, so anything already holding
            // this instance sees the new questions.
            if (this.SurveyQuestions == null)
            {
                this.SurveyQuestions = new AsyncObservableCollection<Survey.SurveyQuestion>();
            }
            else
            {
                this.SurveyQuestions.Clear();
            }
            foreach (LBQuestion savedSurveyQuestion in eventPreferences.Config.Survey.Questions)
            {
                var surveyQuestion = new Survey.SurveyQuestion();
                // Answers are added in cloud order, one AnswerItem per choice string.
                foreach (string answerChoice in savedSurveyQuestion.AnswerChoices)
                {
                    var answerItem = new Survey.AnswerItem { Title = answerChoice };
                    surveyQuestion.Answers.Add(answerItem);
                }
                surveyQuestion.QuestionType = ParseSurveyQuestionType(savedSurveyQuestion.Type);
                surveyQuestion.Question = savedSurveyQuestion.Question;
                surveyQuestion.Required = savedSurveyQuestion.IsRequired;
                this.SurveyQuestions.Add(surveyQuestion);
            }
            // Runs after every question has been added, so it works on the complete, ordered
            // collection.
            SetPositionsForSurveyQuestions();

            // Disclaimer
            this.DisclaimerDisplay = eventPreferences.Config.Disclaimer.IsEnabled;
            this.DisclaimerText = eventPreferences.Config.Disclaimer.DisclaimerText;
            this.TextDisclaimerHeader = eventPreferences.Config.Disclaimer.HeaderLabel;
            this.TextIAgree = eventPreferences.Config.Disclaimer.AgreeLabel;
            this.TextCancelSession = eventPreferences.Config.Disclaimer.DisagreeLabel;
            this.TextDisclaimerWarning = eventPreferences.Config.Disclaimer.Warning;
            // CreateLists runs before the loops below add ids to AfterCaptureAssetIds and
            // BeforeCountdownAssetIds.
            VirtualAttendant.Enable = eventPreferences.Config.VirtualAttendent.IsEnabled;
            VirtualAttendant.CreateLists();
            var newVirtualAttendantFolderName = string.Empty;
            // Any exception from the style lookup, such as an unknown or null style, is logged and
            // swallowed. The folder then stays an empty string, and loading continues.
            try
            {
                newVirtualAttendantFolderName = helper.LumaBoothAndDslrBoothVirtualAttendantFolderNames[eventPreferences.Config.VirtualAttendent.SelectedStyle];
            }
            catch (Exception e)
            {
                Log.Error("Error geting dslrBooth Virtual Attendant folder name for selectedStyle: " + (eventPreferences.Config.VirtualAttendent.SelectedStyle ?? string.Empty), e);
            }

            VirtualAttendant.Folder = newVirtualAttendantFolderName;
            // The helper receives both folder names before the
            // GetVirtualAttendantEventAssetIdFromUri calls below, each of which is passed this
            // helper.
            helper.AppleVirtualAttendantFolderName = eventPreferences.Config.VirtualAttendent.SelectedStyle;
            helper.WindowsVirtualAttendantFolderName = VirtualAttendant.Folder;
            // After-capture and before-capture clips keep every converted id, with no empty
            // filtering and in cloud order.
            foreach (string systemVoiceUrl in eventPreferences.Config.VirtualAttendent.Custom.AfterCapture)
            {
                var eventAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(systemVoiceUrl, helper);
                VirtualAttendant.AfterCaptureAssetIds.Add(eventAssetId);
            }

            VirtualAttendant.AfterProcessingAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.AfterProcessing, helper);
            foreach (string systemVoiceUrl in eventPreferences.Config.VirtualAttendent.Custom.BeforeCapture)
            {
                var eventAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(systemVoiceUrl, helper);
                VirtualAttendant.BeforeCountdownAssetIds.Add(eventAssetId);
            }

            VirtualAttendant.EndOfSessionAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.EndOfSession, helper);
            VirtualAttendant.AfterCaptureRandom = eventPreferences.Config.VirtualAttendent.Custom.IsAfterCaptureRandomEnabled;
            VirtualAttendant.BeforeCountdownRandom = eventPreferences.Config.VirtualAttendent.Custom.IsBeforeCountRandomDownEnabled;
            VirtualAttendant.StartScreenAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.StartScreen, helper);
            VirtualAttendant.SelectAnEffectAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.SelectAnEffect, helper);
            VirtualAttendant.SignYourPhotosAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.BeforeSignature, helper);
            VirtualAttendant.DuringProcessingAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.BeforeProcessing, helper);
            VirtualAttendant.CountdownVideoAssetId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(eventPreferences.Config.VirtualAttendent.Custom.CountdownVideo, helper);

            // The four start-button texts come from the theme template's own getters rather than
            // the labels section.
            LBThemeTemplate themeTemplate = eventPreferences.Config.GuestUserInterface.StartScreen.ThemeTemplate;
            // Start Screen
            string TextSelectedCursiveSlowMoOr360= themeTemplate.GetTextForStartSlowMoOr360SessionButton();
            string TextSelectedCursiveGIF = themeTemplate.GetTextForStartGIFSessionButton();
            string TextSelectedCursivePrintOnly = themeTemplate.GetTextForStartPrintSessionSessionButton();
            string TextSelectedCursiveVideo = themeTemplate.GetTextForStartVideoSessionButton();

            this.TextSlowMoOr360 = TextSelectedCursiveSlowMoOr360;
            this.TextGIF = TextSelectedCursiveGIF;
            this.TextPrintOnly = TextSelectedCursivePrintOnly;

            this.TextVideo = TextSelectedCursiveVideo;
            this.TextChooseBackground = eventPreferences.Config.GuestUserInterface.Labels.TextChooseBackground;
            this.TextSelectAnEffect = eventPreferences.Config.GuestUserInterface.Labels.TextSelectAnEffect;
            this.textAutoFocus = eventPreferences.Config.GuestUserInterface.Labels.TextAutoFocus;
            this.textEmailQueued = eventPreferences.Config.GuestUserInterface.Labels.TextEmailQueued;
            this.textSmsQueued = eventPreferences.Config.GuestUserInterface.Labels.TextSmsQueued;
            this.TextWhatsAppQueued = eventPreferences.Config.GuestUserInterface.Labels.TextWhatsAppQueued;
            this.TextStart = eventPreferences.Config.GuestUserInterface.Labels.TextStart;
            this.TextPrint = eventPreferences.Config.GuestUserInterface.Labels.TextPrint;
            this.TextEmail = eventPreferences.Config.GuestUserInterface.Labels.TextEmail;
            this.TextConnectToWifi = eventPreferences.Config.GuestUserInterface.Labels.TextConnectToWifi;

            // Digital Props
            this.TextDeleteButtonOnDigitalProps = eventPreferences.Config.GuestUserInterface.Labels.TextDeleteButtonOnDigitalProps;
            this.TextNextButtonOnDigitalProps = eventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnDigitalProps;

            // Themes
            this.TextNextButtonOnTemplateSelection = eventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnTemplateSelection;

            this.TextNextButtonOnChooseAnEffect = eventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnChooseAnEffect;
            this.TextSendWhatsApp = eventPreferences.Config.GuestUserInterface.Labels.TextSendWhatsApp;
            this.TextSms = eventPreferences.Config.GuestUserInterface.Labels.TextSms;
            // The localized default is used only when the label is null. An empty string is kept
            // as is.
            this.TextWhatsApp = eventPreferences.Config.GuestUserInterface.Labels.TextWhatsApp ?? Helpers.Localization.SettingsText.Instance.DefaultTextWhatsApp;
            this.TextTwitter = eventPreferences.Config.GuestUserInterface.Labels.TextTwitter;
            this.TextScanQR = eventPreferences.Config.GuestUserInterface.Labels.TextScanQR;
            this.TextDone = eventPreferences.Config.GuestUserInterface.Labels.TextDone;
            this.TextProcessingVideo = eventPreferences.Config.GuestUserInterface.Labels.TextProcessingVideo;
            this.TextPhoto = eventPreferences.Config.GuestUserInterface.Labels.TextPhoto;
            this.TextPhotos = eventPreferences.Config.GuestUserInterface.Labels.TextPhotos;
            this.TextNext = eventPreferences.Config.GuestUserInterface.Labels.TextNext;
            this.TextThankYou = eventPreferences.Config.GuestUserInterface.Labels.TextThankYou;
            this.TextContinueOnBooth = eventPreferences.Config.GuestUserInterface.Labels.TextContinueOnBooth;
            this.TextPleaseScanTheQRCodeAgain = eventPreferences.Config.GuestUserInterface.Labels.TextPleaseScanTheQRCodeAgain;
            this.TextAnotherDeviceHasStartedASession = eventPreferences.Config.GuestUserInterface.Labels.TextAnotherDeviceHasStartedASession;
            this.TextSkipButton = eventPreferences.Config.GuestUserInterface.Labels.TextSkipButton;
            this.TextQuestionOnSurvey = eventPreferences.Config.GuestUserInterface.Labels.TextQuestionOnSurvey;
            this.TextDownloadingVideo = eventPreferences.Config.GuestUserInterface.Labels.TextDownloadingVideo;
            this.ChooseTemplateText = eventPreferences.Config.GuestUserInterface.Labels.TextChooseTemplate;
            this.ChooseEffectText = eventPreferences.Config.GuestUserInterface.Labels.TextChooseEffect;
            this.TextClearSignature = eventPreferences.Config.GuestUserInterface.Labels.TextClearSignature;
            this.TextAcceptSignature = eventPreferences.Config.GuestUserInterface.Labels.TextAcceptSignature;
            this.TextAreaToSign = eventPreferences.Config.GuestUserInterface.Labels.TextAreaToSign;
            this.TextFinish = eventPreferences.Config.GuestUserInterface.Labels.TextFinish;
            this.TextLock = eventPreferences.Config.GuestUserInterface.Labels.TextLock;
            this.TextStartSessionOnBoothGuestControl = eventPreferences.Config.GuestUserInterface.Labels.TextStartSessionOnBoothGuestControl;
            this.TextScanWithYourCameraAppToControlFromYourPhone = eventPreferences.Config.GuestUserInterface.Labels.TextScanWithYourCameraAppToControlFromYourPhone;
            this.TextNextButtonOnGreenScreenBackgroundSelection = eventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnGreenScreenBackgroundSelection;
            TextRetake = eventPreferences.Config.GuestUserInterface.Labels.TextRetake;
            this.TextDeleteSessionConfirmation = eventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmation;
            this.TextDeleteSessionConfirmationYesButton = eventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmationYesButton;
            this.TextDeleteSessionConfirmationNoButton = eventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmationNoButton;
            this.TextRecording = eventPreferences.Config.GuestUserInterface.Labels.TextRecording;
            this.TextDownloading = eventPreferences.Config.GuestUserInterface.Labels.TextDownloading;
            this.TextProcessing = eventPreferences.Config.GuestUserInterface.Labels.TextProcessing;
            this.TextConnectingToGoPro = eventPreferences.Config.GuestUserInterface.Labels.TextConnectingToGoPro;
            // Runs after every guest label above has been assigned. TextPrint, TextPrinting,
            // TextHowManyCopies and TextCopies are set again below it, from print settings.
            SetGuestFacingTextToDefaultValuesIfNecessary();

            this.IsPrintChecked = eventPreferences.Config.RealTimeExport.IsExportPrintsEnabled;
            this.IsOriginalsChecked = eventPreferences.Config.RealTimeExport.IsExportOriginalsEnabled;
            this.IsGIFsChecked = eventPreferences.Config.RealTimeExport.IsExportGifsEnabled;
            this.IsVideosChecked = eventPreferences.Config.RealTimeExport.IsExportVideosEnabled;
            // Payments is written into directly and never created here, unlike EmailSettings and
            // SmsSettings.
            this.Payments.ArePaymentsEnabled = eventPreferences.Config.Payments.ArePaymentsEnabled;
            this.Payments.IsTestModeEnabled = eventPreferences.Config.Payments.IsTestModeEnabled;
            this.Payments.CurrencyCode = eventPreferences.Config.Payments.CurrencyCode;
            this.Payments.IsDownloadEnabled = eventPreferences.Config.Payments.IsDownloadEnabled;
            this.Payments.DownloadProductName = eventPreferences.Config.Payments.DownloadProductName;
            this.Payments.DownloadProductPrice = eventPreferences.Config.Payments.DownloadProductPrice;
            this.Payments.IsPrintEnabled = eventPreferences.Config.Payments.IsPrintEnabled;
            this.Payments.PrintProductName = eventPreferences.Config.Payments.PrintProductName;
            this.Payments.PrintProductPrice = eventPreferences.Config.Payments.PrintProductPrice;
            this.Payments.RequestPaymentOn = eventPreferences.Config.Payments.RequestPaymentOn;
            this.Payments.HasQRCodeBeenPlacedOnSelectedScreen = eventPreferences.Config.Payments.HasQRCodeBeenPlacedOnSelectedScreen;
            this.Payments.ScanToPayQRCodeElementOuterXml = eventPreferences.Config.Payments.ScanToPayQRCodeElementOuterXml;
            this.TriggerApplication = eventPreferences.Config.Triggers.TriggerApplication;
            this.TriggerUrl = eventPreferences.Config.Triggers.TriggerUrl;
            this.PostProcessExe = eventPreferences.Config.Effects.DslrBoothPostProcessExe;
            // The watermark is a single asset id converted from its URL, with no empty check.
            this.WatermarkAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.Effects.Watermark);
            this.LiveviewMirror = eventPreferences.Config.LiveView.Mirror;
            this.LiveViewRotation = eventPreferences.Config.LiveView.Rotation;
            this.SharingScreenTemplateId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.GuestUserInterface.SharingScreenTemplateId);
            this.SayCheeseImageAssetId = LBEventPreferences.GetEventAssetIdFromUri(eventPreferences.Config.GuestUserInterface.SayCheeseImage);
            this.IsAIPortraitsEnabled = eventPreferences.Config.AIPortraits.IsEnabled;
            this.ShowSkipAiPortraitButton = eventPreferences.Config.AIPortraits.ShowSkipAiPortraitButton;
            // A null preset list becomes an empty one, so the Select on the next line never runs
            // on null.
            this.AIPortraitPresets = eventPreferences.Config.AIPortraits.Presets ?? new List<LBAIPortraitPreset>();
            // Ids stay parallel to AIPortraitPresets: index i holds the asset id for preset i's
            // ImageUrl.
            this.AIPortraitPresetImageAssetIds = AIPortraitPresets.Select(p => LBEventPreferences.GetEventAssetIdFromUri(p.ImageUrl)).ToList();
            this.AIPortraitsCustomTexts = eventPreferences.Config.AIPortraits.CustomTexts ?? new LBAIPortraitsCustomTexts();
            // The three thumbnail steps run in this order on the same preset list: stale entries
            // are cleaned first, then presets are pre-cached, then missing thumbnails are
            // downloaded. The last step also receives the parallel id list.
            CleanUpStaleCachedAIPresetThumbnails(this.AIPortraitPresets);
            PreCacheAIPresetThumbnails(this.AIPortraitPresets);
            DownloadMissingPresetThumbnailsToEventFolder(this.AIPortraitPresets, this.AIPortraitPresetImageAssetIds);
            //PRINTING
            if (eventPreferences.Config.PrintSettings.IsLimitPrintsEnabled != null)
                this.PrintsHideAfterMax = (bool)eventPreferences.Config.PrintSettings.IsLimitPrintsEnabled;

            // Each print setting is nullable and copied only when the cloud sends a value, so a
            // missing field keeps this instance's current value. Most fields above are overwritten
            // unconditionally.
            if (eventPreferences.Config.PrintSettings.MaxEventPrints != null)
                this.MaxPrintsPerEvent = (int)eventPreferences.Config.PrintSettings.MaxEventPrints;

            if (eventPreferences.Config.PrintSettings.MaxGuestCopies != null)
                this.PrintsMax = (int)eventPreferences.Config.PrintSettings.MaxGuestCopies;

            if (eventPreferences.Config.PrintSettings.IsShowPrintButtonEnabled != null)
                this.PrintButtonVisible = (bool)eventPreferences.Config.PrintSettings.IsShowPrintButtonEnabled;

            if (eventPreferences.Config.PrintSettings.IsPrintAutomaticallyEnabled != null)
                this.PrintAutomatically = (bool)eventPreferences.Config.PrintSettings.IsPrintAutomaticallyEnabled;

            if (eventPreferences.Config.PrintSettings.IsPrintToBothPrintersEnabled != null)
                this.IsPrintToBothPrintersEnabled = (bool)eventPreferences.Config.PrintSettings.IsPrintToBothPrintersEnabled;

            // Print text fields apply only when non-empty, so an empty string keeps the existing
            // text.
            if (!string.IsNullOrEmpty(eventPreferences.Config.PrintSettings.PrintingMessage))
                this.TextPrinting = eventPreferences.Config.PrintSettings.PrintingMessage;

            if (!string.IsNullOrEmpty(eventPreferences.Config.PrintSettings.PrintCopiesTitle))
                this.TextHowManyCopies = eventPreferences.Config.PrintSettings.PrintCopiesTitle;

            if (!string.IsNullOrEmpty(eventPreferences.Config.PrintSettings.PrintButtonLabel))
                this.TextPrint = eventPreferences.Config.PrintSettings.PrintButtonLabel;

            // The print-settings copies text takes precedence, and the guest label is used only
            // when it is null. Because ?? tests only for null, an empty print-settings value does
            // not fall through to the label: with "" and "Copies", textCopies is "", and the
            // localized default is applied.
            var textCopies = eventPreferences.Config.PrintSettings.TextCopies ?? eventPreferences.Config.GuestUserInterface.Labels.TextCopies;
            if (!string.IsNullOrEmpty(textCopies))
                this.TextCopies = textCopies;
            else this.TextCopies = Helpers.Localization.SettingsText.Instance.DefaultTextCopies;


        }


    }
}
