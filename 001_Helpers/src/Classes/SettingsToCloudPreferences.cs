/*
 * Converts this Settings instance into an LBEventPreferences object, the nested cloud form of an
 * event, and returns it. BuildCloudEventPreferences fills the target tree one section at a time:
 * capture, sharing, guest interface, effects, stickers, green screen, survey, disclaimer, virtual
 * attendant, labels, export, payments, triggers, live view, AI portraits and printing. It copies
 * flags directly, writes numbers as culture-invariant strings and maps enums to fixed size
 * strings. Each asset id becomes a URI through LBEventPreferences.BuildUriForEventAssetId, using
 * one shared helper, the caller's userId and this event's Id. The optional current cloud
 * preferences only supply the schema version and, when present, the AI portrait presets, which are
 * kept instead of rebuilt. Several null sub-settings objects are replaced with new instances on
 * this object along the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Helpers.Classes.EventPreferences;
using Helpers.Enums;
using Helpers.Survey;

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        #region Public Methods

        /// <summary>
        /// Builds the cloud event preferences that represent the current settings.
        /// </summary>
        public LBEventPreferences BuildCloudEventPreferences(
            string userId,
            LBThemeTemplate themeTemplate,
            LBEventPreferences currentCloudEventPreferences = null)
        {
            // Path.GetFileName strips the directory, so the fallback event name below is derived
            // from the bare file name, and only when Name is null or empty.
            string actualSettingsFileName = Path.GetFileName(this.SettingsFileFullPath);
            string eventName = !string.IsNullOrEmpty(this.Name) ? this.Name : GetEventNameFromSettingsFileName(actualSettingsFileName);
            string deviceId = DeviceId.Value();
            // eventId and userId are passed unchanged to every BuildUriForEventAssetId call below,
            // so every asset URI in the result is built for this same event and user pair.
            string eventId = this.Id;
            // FileInfo does not throw when the settings file is missing; its creation and write
            // times then read as a fixed default value instead of real times, and those values
            // become CreatedAt and UpdatedAt.
            FileInfo settingsFileInfo = new FileInfo(this.SettingsFileFullPath);

            // One helper instance is shared by every URI build in this method instead of a new one
            // per asset.
            LBEventPreferencesHelper lbEventPreferencesHelper = new LBEventPreferencesHelper();

            // Get timestamps first
            string createdAt =
                settingsFileInfo.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.InvariantCulture);
            // Both timestamps are read from the file system in UTC and formatted with a literal
            // trailing Z and whole seconds only, so fractional seconds are dropped. The invariant
            // culture keeps digits and separators the same on any machine locale.
            string updatedAt =
                settingsFileInfo.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.InvariantCulture);
            // When no current cloud preferences are passed, a null version string goes to
            // ResolveEventSchemaVersionToWrite. The resolved integer is stored in Version as an
            // invariant-culture string in the initializer below.
            int eventSchemaVersion = ResolveEventSchemaVersionToWrite(currentCloudEventPreferences?.Version);

            // Begin with the top level values on the LBEventPreferences dictionary
            LBEventPreferences lbEventPreferences = new LBEventPreferences()
            {
                App = "dslrBooth",
                LastUpdatedApp = "dslrBooth v8",
                Name = eventName,
                DeviceID = deviceId,
                CreatedAt = createdAt,
                UpdatedAt = updatedAt,
                Version = eventSchemaVersion.ToString(CultureInfo.InvariantCulture),
                TargetDevice = this.TargetDevice,
                ExperienceType = this.ExperienceType
            };

            // Move down to the Capture subtree
            lbEventPreferences.Config.CaptureSettings.BoothMode.IsBoomerang = this.IsSlowMoOr360ModeEnabled;
            // Each booth-mode flag comes from its own local property: Gif from IsOnlyGIF and
            // IsPrintGIF from IsPhotoModeEnabled. Nothing here forces only one of them to be true.
            lbEventPreferences.Config.CaptureSettings.BoothMode.Gif = this.IsOnlyGIF;
            lbEventPreferences.Config.CaptureSettings.BoothMode.IsPrintGIF = this.IsPhotoModeEnabled;
            lbEventPreferences.Config.CaptureSettings.BoothMode.IsVideo = this.IsVideo;
            // The PrintGif section reuses the photo timing values (first shot, between shots,
            // display time). The GIF section further down takes its timings from GifAndBoomerang
            // instead.
            lbEventPreferences.Config.CaptureSettings.PrintGif.IsGenerateGifEnabled =
                this.IsAutomaticAnimatedGIFGenerationEnabled;
            lbEventPreferences.Config.CaptureSettings.PrintGif.TimeBeforeFirstPhoto =
                this.SecondsFirstShots.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.PrintGif.TimeBeforeOtherPhoto =
                this.SecondsBetweenShots.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.PrintGif.TimeDisplayEachPhoto =
                this.SecondsDisplayPhotos.ToString(CultureInfo.InvariantCulture);
            // Layouts is replaced by a new list before filling, so it holds exactly one URI per
            // FavoriteTemplateIds entry, in the same order. Two favourite templates give a
            // two-element list.
            lbEventPreferences.Config.CaptureSettings.PrintGif.Layouts = new List<string>();
            foreach (string assetId in this.FavoriteTemplateIds)
            {
                lbEventPreferences.Config.CaptureSettings.PrintGif.Layouts.Add(
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId, eventId));
            }

            // GifAndBoomerang is dereferenced many times below, so a missing instance is replaced
            // with a new default one and stored on this Settings object. Calling this method
            // therefore changes the settings when that property was null.
            if (this.GifAndBoomerang == null)
            {
                this.GifAndBoomerang = new SettingsGifAndBoomerang();
            }

            // Sizes are written as width x height strings. Any GifModeEnum value other than the
            // four listed falls to the default "1920x1080"; for example, Rectangle720p becomes
            // "1280x720".
            GifModeEnum currentGifSize = this.GifSize;
            switch (currentGifSize)
            {
                case GifModeEnum.Square720p:
                    lbEventPreferences.Config.CaptureSettings.Gif.GifSize = "720x720";
                    break;
                case GifModeEnum.Square1080p:
                    lbEventPreferences.Config.CaptureSettings.Gif.GifSize = "1080x1080";
                    break;
                case GifModeEnum.Rectangle720p:
                    lbEventPreferences.Config.CaptureSettings.Gif.GifSize = "1280x720";
                    break;
                case GifModeEnum.Rectangle1080x720:
                    lbEventPreferences.Config.CaptureSettings.Gif.GifSize = "1080x720";
                    break;
                default:
                    lbEventPreferences.Config.CaptureSettings.Gif.GifSize = "1920x1080";
                    break;
            }

            // These three GIF timings come from GifAndBoomerang, which is non-null after the check
            // above. FrameDelay, IsReverse and PhotosNumber below come from properties on this
            // object directly.
            lbEventPreferences.Config.CaptureSettings.Gif.TimeBeforeFirstPhoto =
                this.GifAndBoomerang.GifSecondsFirstShots.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Gif.TimeBeforeOtherPhoto = this.GifAndBoomerang
                .GifSecondsBetweenShots.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Gif.TimeDisplayEachPhoto =
                this.GifAndBoomerang.GifSecondsDisplayPhotos.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Gif.FrameDelay =
                this.GifDelayBetweenFrames.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Gif.IsReverse = this.GifReverse;
            lbEventPreferences.Config.CaptureSettings.Gif.PhotosNumber =
                this.GifNumberPhotos.ToString(CultureInfo.InvariantCulture);
            // Unlike Layouts, OverlayImages is not reassigned here, so URIs are appended to
            // whatever list the new LBEventPreferences instance already carries for it.
            foreach (string assetId in this.GifOverlayAssetIds)
            {
                lbEventPreferences.Config.CaptureSettings.Gif.OverlayImages.Add(
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId, eventId));
            }

            // This switch lists only three cases, so Rectangle1080x720 and every other value take
            // the default and are written as "1920x1080". The GIF switch above maps
            // Rectangle1080x720 to "1080x720".
            GifModeEnum currentBoomerangSize = this.GifAndBoomerang.BoomerangSize;
            switch (currentBoomerangSize)
            {
                case GifModeEnum.Square720p:
                    lbEventPreferences.Config.CaptureSettings.Boomerang.BoomerangSize = "720x720";
                    break;
                case GifModeEnum.Square1080p:
                    lbEventPreferences.Config.CaptureSettings.Boomerang.BoomerangSize = "1080x1080";
                    break;
                case GifModeEnum.Rectangle720p:
                    lbEventPreferences.Config.CaptureSettings.Boomerang.BoomerangSize = "1280x720";
                    break;
                default:
                    lbEventPreferences.Config.CaptureSettings.Boomerang.BoomerangSize = "1920x1080";
                    break;
            }

            // The boomerang countdown comes from GifAndBoomerang, while its frame delay and
            // reverse flag come from properties on this object.
            lbEventPreferences.Config.CaptureSettings.Boomerang.CountDown = this.GifAndBoomerang
                .CountdownBeforeBoomerangInSeconds.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Boomerang.FrameDelay =
                this.BoomerangDelayBetweenFrames.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.CaptureSettings.Boomerang.IsReverse = this.IsReverseVideoEnabled;
            // BoomerangLength is multiplied by 1000 as a double before formatting, so a value of 3
            // is written as "3000" and 2.5 as "2500". The invariant culture keeps a dot for any
            // fraction that remains.
            lbEventPreferences.Config.CaptureSettings.Boomerang.Duration =
                (this.BoomerangLength * 1000d).ToString(CultureInfo.InvariantCulture);
            // The pre-roll and post-roll asset ids are passed to the URI builder without an
            // emptiness check, so an unset id yields whatever BuildUriForEventAssetId returns for
            // it.
            lbEventPreferences.Config.CaptureSettings.Boomerang.BeforeRecordingVideo =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.GifAndBoomerang.SlowMoPreRollVideoAssetId, userId, eventId);
            lbEventPreferences.Config.CaptureSettings.Boomerang.AfterRecordingVideo =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.GifAndBoomerang.SlowMoPostRollVideoAssetId, userId, eventId);
            // Overlay images and soundtracks are appended in source order, one URI per asset id,
            // onto lists the new object already holds.
            foreach (string assetId in this.GifAndBoomerang.BoomerangOverlayAssetIds)
            {
                lbEventPreferences.Config.CaptureSettings.Boomerang.OverlayImages.Add(
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId, eventId));
            }

            foreach (string assetId in this.GifAndBoomerang.SlowMoMp3SoundTrackAssetIds)
            {
                lbEventPreferences.Config.CaptureSettings.Boomerang.SoundTracks.Add(
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId, eventId));
            }

            // The list is reset first, so it gets exactly one LBWindowsVideoOverlay per
            // configuration. Path is the asset URI, and the display options (custom color and its
            // flag, loop, opacity, video type) are copied as they are.
            lbEventPreferences.Config.CaptureSettings.Boomerang.WindowsVideoOverlays = new List<LBWindowsVideoOverlay>();
            foreach (VideoAnimatedOverlayAssetConfiguration windowsVideoOverlayAssetConfiguration in
                     this.VideoAnimatedOverlayAssetConfigurations)
            {
                string overlayUri = LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    windowsVideoOverlayAssetConfiguration.AssetId, userId, eventId);
                LBWindowsVideoOverlay lbWindowsVideoOverlay = new LBWindowsVideoOverlay()
                {
                    CustomColor = windowsVideoOverlayAssetConfiguration.CustomColor,
                    IsCustomColorEnabled = windowsVideoOverlayAssetConfiguration.IsCustomColorEnabled,
                    IsLoopEnabled = windowsVideoOverlayAssetConfiguration.IsLoopEnabled,
                    Opacity = windowsVideoOverlayAssetConfiguration.Opacity,
                    VideoType = windowsVideoOverlayAssetConfiguration.VideoType,
                    Path = overlayUri
                };
                lbEventPreferences.Config.CaptureSettings.Boomerang.WindowsVideoOverlays.Add(lbWindowsVideoOverlay);
            }

            // Timelines is always assigned a list, which stays empty when VideoTimelines is null,
            // so the field is non-null after this method either way. Each timeline is converted by
            // its own ConvertToLBTimeline.
            lbEventPreferences.Config.CaptureSettings.Boomerang.Timelines = new List<LBTimeline>();
            if (this.VideoTimelines != null)
            {
                foreach (VideoTimeline videoTimeline in this.VideoTimelines)
                {
                    LBTimeline lbTimeline = videoTimeline.ConvertToLBTimeline();
                    lbEventPreferences.Config.CaptureSettings.Boomerang.Timelines.Add(lbTimeline);
                }
            }

            // Video size follows the GIF and boomerang pattern: three explicit resolutions, and
            // every other VideoResolutionEnum value is written as "1920x1080".
            VideoResolutionEnum currentResolution = this.VideoResolution;
            switch (currentResolution)
            {
                case VideoResolutionEnum.Square_720x720:
                    lbEventPreferences.Config.CaptureSettings.Video.VideoSize = "720x720";
                    break;
                case VideoResolutionEnum.Square_1080x1080:
                    lbEventPreferences.Config.CaptureSettings.Video.VideoSize = "1080x1080";
                    break;
                case VideoResolutionEnum.HD_1280x720:
                    lbEventPreferences.Config.CaptureSettings.Video.VideoSize = "1280x720";
                    break;
                default:
                    lbEventPreferences.Config.CaptureSettings.Video.VideoSize = "1920x1080";
                    break;
            }

            lbEventPreferences.Config.CaptureSettings.Video.Quality =
                this.VideoOutputQuality.ToString(CultureInfo.InvariantCulture);
            // TriggerWithMotion belongs to the Boomerang section even though it is set here among
            // the video values.
            lbEventPreferences.Config.CaptureSettings.Boomerang.TriggerWithMotion =
                this.IsStartCaptureWhenMotionIsDetectedEnabled;
            lbEventPreferences.Config.CaptureSettings.Video.CountDown =
                this.CountdownBeforeVideo1InSeconds.ToString(CultureInfo.InvariantCulture);
            // VideoMaxLength is written unscaled, unlike the boomerang length above, which is
            // multiplied by 1000.
            lbEventPreferences.Config.CaptureSettings.Video.Duration =
                this.VideoMaxLength.ToString(CultureInfo.InvariantCulture);
            string videoImageOverlayAssetId = this.VideoImageOverlayAssetIds.FirstOrDefault();
            lbEventPreferences.Config.CaptureSettings.Video.OverlayImage =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, videoImageOverlayAssetId, userId,
                    eventId);
            // With a pre-roll asset id, only the video URI is set and the thumbnail keeps its
            // initial value. Without one, both the video and its thumbnail are cleared to empty
            // strings. The post-roll block below follows the same rule.
            if (!string.IsNullOrEmpty(this.PreRollVideoAssetId))
            {
                lbEventPreferences.Config.CaptureSettings.Video.PreRollVideo =
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                        this.PreRollVideoAssetId, userId, eventId);
            }
            else
            {
                lbEventPreferences.Config.CaptureSettings.Video.PreRollVideo = string.Empty;
                lbEventPreferences.Config.CaptureSettings.Video.PreRollVideoThumb = string.Empty;
            }

            if (!string.IsNullOrEmpty(this.PostRollVideoAssetId))
            {
                lbEventPreferences.Config.CaptureSettings.Video.PostRollVideo =
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                        this.PostRollVideoAssetId, userId, eventId);
            }
            else
            {
                lbEventPreferences.Config.CaptureSettings.Video.PostRollVideo = string.Empty;
                lbEventPreferences.Config.CaptureSettings.Video.PostRollVideoThumb = string.Empty;
            }

            // When VideoOverlayAssetId is unset, the overlay image is written as an empty string
            // rather than null.
            if (!string.IsNullOrEmpty(this.VideoOverlayAssetId))
            {
                lbEventPreferences.Config.CaptureSettings.Video.OverlayImage =
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                        this.VideoOverlayAssetId, userId, eventId);
            }
            else
            {
                lbEventPreferences.Config.CaptureSettings.Video.OverlayImage = string.Empty;
            }

            lbEventPreferences.Config.CaptureSettings.Video.PreRollVideo =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.PreRollVideoAssetId, userId, eventId);
            lbEventPreferences.Config.CaptureSettings.Video.PostRollVideo =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.PostRollVideoAssetId, userId, eventId);
            lbEventPreferences.Config.CaptureSettings.IsCropLiveViewEnabled = this.ClipLiveviewToTemplate;
            lbEventPreferences.Config.CaptureSettings.IsTriggerCameraAutomaticallyEnabled =
                this.TriggerCameraAutomatically;
            lbEventPreferences.Config.CaptureSettings.IsFlashScreenEnabled = this.IsFlashScreenEnabled;
            // The local setting stores the opposite sense, so it is negated: HideCancelButton true
            // gives IsShowCancelButtonEnabled false.
            lbEventPreferences.Config.CaptureSettings.IsShowCancelButtonEnabled = !this.HideCancelButton;
            lbEventPreferences.Config.CaptureSettings.IsShowPhotoThumbnailsEnabled = this.ShowThumbs;
            // The thumbnail location is copied as the local index value, without translation.
            lbEventPreferences.Config.CaptureSettings.PhotoThumbnailsLocation = this.ThumbnailLocationIndex;
            lbEventPreferences.Config.CaptureSettings.FlipHorizontal = this.FlipHorizontal;
            lbEventPreferences.Config.CaptureSettings.IsStartInFullscreenEnabled = this.StartInFullscreen;
            lbEventPreferences.Config.CaptureSettings.IsForceWindowsVirtualKeyboardToShowEnabled = this.IsForceWindowsVirtualKeyboardToShowEnabled;

            // Move down to the Sharing subtree
            lbEventPreferences.Config.Sharing.Email.IsEnabled = this.UseEmail;
            lbEventPreferences.Config.Sharing.SharingOptions.RetakeButtonText = this.TextRetake;
            // EmailSettings, and SmsSettings below, get the same null replacement as
            // GifAndBoomerang, stored back on this object. When they were missing, their defaults
            // are what gets written.
            if (this.EmailSettings == null)
            {
                this.EmailSettings = new EmailSettings();
            }

            // The sender address in the email settings is written as ReplyTo in the cloud model.
            lbEventPreferences.Config.Sharing.Email.ReplyTo = this.EmailSettings.FromEmail;
            lbEventPreferences.Config.Sharing.Email.Body = this.EmailSettings.DefaultBody;
            lbEventPreferences.Config.Sharing.Email.Subject = this.EmailSettings.DefaultSubject;
            lbEventPreferences.Config.Sharing.Email.HeaderLabel = this.TextEnterEmail;
            lbEventPreferences.Config.Sharing.Email.SendEmailButton = this.TextSendEmail;
            if (this.SmsSettings == null)
            {
                this.SmsSettings = new SmsSettings();
            }

            lbEventPreferences.Config.Sharing.Sms.IsEnabled = this.UseSms;
            // A null country code is written as an empty string. SMS enablement and message text
            // come from properties on this object, not from SmsSettings.
            lbEventPreferences.Config.Sharing.Sms.CountryCode = this.SmsSettings.CountryCode ?? "";
            lbEventPreferences.Config.Sharing.Sms.Message = this.SmsMessage;
            lbEventPreferences.Config.Sharing.Sms.HeaderLabel = this.TextEnterPhoneNumber;
            lbEventPreferences.Config.Sharing.Sms.SendSMSButton = this.TextSendSMS;

            // WhatsApp reuses the TextEnterPhoneNumber label that SMS uses for its phone prompt.
            lbEventPreferences.Config.Sharing.Whatsapp.IsEnabled = this.IsWhatsAppSharingEnabled;
            lbEventPreferences.Config.Sharing.Whatsapp.CountryCode = this.WhatsAppCountryCode;
            lbEventPreferences.Config.Sharing.Whatsapp.Message = this.WhatsAppMessage;
            lbEventPreferences.Config.Sharing.Whatsapp.EnterPhoneNumberText = this.TextEnterPhoneNumber;
            lbEventPreferences.Config.Sharing.Whatsapp.QrCodeHeaderText = this.TextScanWithYourMobilePhone;
            lbEventPreferences.Config.Sharing.SharingOptions.IsQrCodeEnabled = this.UseQrCode;
            lbEventPreferences.Config.Sharing.SharingOptions.ShowOriginalPhotos = this.SharingShowOriginals;
            lbEventPreferences.Config.Sharing.SharingOptions.IsCloudSharingEnabled = this.EnableUpload;
            lbEventPreferences.Config.Sharing.SharingOptions.UploadOriginalPhotos =
                this.IsUploadOriginalPhotosEnabled;
            lbEventPreferences.Config.Sharing.SharingOptions.ShowRetakeOption = this.IsRetakeButtonEnabled;
            // SharingScreenTimeOut is filled from SecondsBetweenGroups as an invariant-culture
            // string.
            lbEventPreferences.Config.Sharing.SharingOptions.SharingScreenTimeOut =
                this.SecondsBetweenGroups.ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.Sharing.SharingOptions.IsSkipSharingScreenEnabled =
                this.IsSkipSharingScreenEnabled;
            lbEventPreferences.Config.Sharing.SharingOptions.IsDoneButtonHidden = this.SharingHideDoneButton;
            lbEventPreferences.Config.Sharing.SharingOptions.ButtonLocation = this.SharingButtonLocation;
            lbEventPreferences.Config.Sharing.SharingOptions.AreButtonsLabelsVisible = this.SharingShowLabels;

            // Move down to the GuestUserInterface subtree
            lbEventPreferences.Config.GuestUserInterface.PrimaryColor =
                LBEventPreferences.ConvertARGBColorToRGB(this.ThemeColor);
            // The start screen color goes through the same ConvertARGBColorToRGB conversion as the
            // theme color above.
            lbEventPreferences.Config.GuestUserInterface.BackgroundColor =
                LBEventPreferences.ConvertARGBColorToRGB(this.StartScreenColor);
            lbEventPreferences.Config.GuestUserInterface.StartScreen.IsDisplayBrowseButtonEnabled =
                this.ShowBrowseButton;
            // The caller's theme template is stored in the result and is also read just below, so
            // themeTemplate must not be null.
            lbEventPreferences.Config.GuestUserInterface.StartScreen.ThemeTemplate = themeTemplate;
            lbEventPreferences.Config.GuestUserInterface.StartScreen.ShowLiveViewOnStartScreen =
                this.IsLiveViewOnStartScreenEnabled;
            lbEventPreferences.Config.GuestUserInterface.StartScreen.IsLiveViewDuringCountdownEnabled =
                this.EnableLiveview;
            lbEventPreferences.Config.GuestUserInterface.StartScreen.AreWelcomeScreenBoothIconsEnabled = this.AreWelcomeScreenBoothIconsEnabled;
            // FillStartScreen is the inverse of the background layer's KeepAspect. A layer that
            // keeps its aspect gives false, one that does not gives true, and a template with no
            // background layer also gives true.
            LBLayer backgroundLayer = themeTemplate.GetBackgroundImageLayer();
            if (backgroundLayer != null)
            {
                lbEventPreferences.Config.GuestUserInterface.StartScreen.FillStartScreen = !backgroundLayer.KeepAspect;
            }
            else
            {
                lbEventPreferences.Config.GuestUserInterface.StartScreen.FillStartScreen = true;
            }

            // Move down to the Effects subtree
            lbEventPreferences.Config.Effects.IsBeautyModeEnabled = this.IsBeautifyFilterEnabled;
            // The beautify level is divided by ten before formatting, so a level of 50 is written
            // as "5".
            lbEventPreferences.Config.Effects.Smoothness =
                (this.BeautifyFilterLevel / 10).ToString(CultureInfo.InvariantCulture);
            EffectSettingEnum currentEffectSetting = this.EffectSetting;
            // Automatically enables filters with auto-cycling, Ask enables them without it, and No
            // turns both off. There is no default case, so any other value leaves both fields at
            // whatever the new object holds.
            switch (currentEffectSetting)
            {
                case EffectSettingEnum.Automatically:
                    lbEventPreferences.Config.Effects.IsFilterEnabled = true;
                    lbEventPreferences.Config.Effects.IsAutoCycle = true;
                    break;
                case EffectSettingEnum.Ask:
                    lbEventPreferences.Config.Effects.IsFilterEnabled = true;
                    lbEventPreferences.Config.Effects.IsAutoCycle = false;
                    break;
                case EffectSettingEnum.No:
                    lbEventPreferences.Config.Effects.IsFilterEnabled = false;
                    lbEventPreferences.Config.Effects.IsAutoCycle = false;
                    break;
            }

            lbEventPreferences.Config.Effects.CustomFilters = new List<string>();
            // Custom filters come from the event's asset store, not from a settings list: all LUT
            // assets matching *.cube for this event Id are read. Assets with an empty id, or whose
            // built URI is empty, are skipped.
            List<Asset> customColorCubeFileAssets =
                EventAssetsManager.GetAssetsByType(this.Id, BoothAssetTypeEnum.LUTFile, "*.cube");
            foreach (Asset customColorCubeFileAsset in customColorCubeFileAssets)
            {
                if (!string.IsNullOrEmpty(customColorCubeFileAsset.Id))
                {
                    string customColorCubeFileAssetUri = LBEventPreferences.BuildUriForEventAssetId(
                        lbEventPreferencesHelper, customColorCubeFileAsset.Id, userId, eventId);
                    if (!string.IsNullOrEmpty(customColorCubeFileAssetUri))
                    {
                        lbEventPreferences.Config.Effects.CustomFilters.Add(customColorCubeFileAssetUri);
                    }
                }
            }

            lbEventPreferences.Config.Effects.SelectedFilters = new List<string>();
            // Built-in effects are written as .cube file names derived from their names. An empty
            // name becomes Original.cube, "Black and White Glam" becomes BW Glam.cube, and any
            // other name just gets the extension, so "Sepia" becomes Sepia.cube.
            foreach (string defaultEffect in this.AvailableDefaultEffects)
            {
                string effectFileName;
                if (string.IsNullOrEmpty(defaultEffect))
                {
                    effectFileName = "Original.cube";
                }
                else if (defaultEffect == "Black and White Glam")
                {
                    effectFileName = "BW Glam.cube";
                }
                else
                {
                    effectFileName = defaultEffect + ".cube";
                }

                lbEventPreferences.Config.Effects.SelectedFilters.Add(effectFileName);
            }

            // Custom effects are appended after the built-in file names, as URIs, so
            // SelectedFilters mixes plain file names and asset URIs with the built-in entries
            // first. Empty ids and empty URIs are dropped.
            foreach (string assetId in this.AvailableCustomEffectsAssetsIds)
            {
                if (!string.IsNullOrEmpty(assetId))
                {
                    string effectUri =
                        LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId,
                            eventId);
                    if (!string.IsNullOrEmpty(effectUri))
                    {
                        lbEventPreferences.Config.Effects.SelectedFilters.Add(effectUri);
                    }
                }
            }

            // CustomStickers is reset and then filled with one URI per digital props asset id,
            // without skipping empty ids.
            lbEventPreferences.Config.Stickers.IsEnabled = this.IsDigitalPropsChecked;
            lbEventPreferences.Config.Stickers.SelectedStyle = this.DigitalPropsStyle;
            lbEventPreferences.Config.Stickers.CustomStickers = new List<string>();
            foreach (string assetId in this.DigitalPropsAssetIds)
            {
                lbEventPreferences.Config.Stickers.CustomStickers.Add(
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, assetId, userId, eventId));
            }

            // Order matters here. If AI removal and the classic green screen are both on, the
            // second block wins and IsAIBackgroundProcess ends up false. If neither is on, both
            // fields keep the new object's values.
            if (this.IsAIBackgroundRemovalEnabled)
            {
                lbEventPreferences.Config.GreenScreen.IsEnabled = true;
                lbEventPreferences.Config.GreenScreen.IsAIBackgroundProcess = true;
            }

            if (this.GreenscreenEnable)
            {
                lbEventPreferences.Config.GreenScreen.IsEnabled = true;
                lbEventPreferences.Config.GreenScreen.IsAIBackgroundProcess = false;
            }

            lbEventPreferences.Config.GreenScreen.IsAutoCycle = this.AutoGSBackground;
            // GreenScreenFlashSettings and GreenScreenNonFlashSettings are dereferenced without a
            // null check, so both must be set before this method is called.
            lbEventPreferences.Config.GreenScreen.IsAutoModeEnabled = this.GreenScreenFlashSettings.Auto;
            // Key colors are formatted with the invariant culture first and then converted with
            // the same ARGB-to-RGB helper used for the interface colors.
            lbEventPreferences.Config.GreenScreen.ColorToReplace =
                LBEventPreferences.ConvertARGBColorToRGB(
                    this.GreenScreenFlashSettings.KeyColor.ToString(CultureInfo.InvariantCulture));
            // Sensitivity and smoothing are multiplied by 100 before formatting, so a local 0.5
            // becomes 50. The no-flash values below use the same scaling.
            lbEventPreferences.Config.GreenScreen.Sensitivity =
                (this.GreenScreenFlashSettings.Sensitivity * 100).ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.GreenScreen.Smoothness =
                (this.GreenScreenFlashSettings.Smoothing * 100).ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.GreenScreen.IsNoFlashAutoModeEnabled =
                this.GreenScreenNonFlashSettings.Auto;
            lbEventPreferences.Config.GreenScreen.NoFlashColorToReplace =
                LBEventPreferences.ConvertARGBColorToRGB(
                    this.GreenScreenNonFlashSettings.KeyColor.ToString(CultureInfo.InvariantCulture));
            lbEventPreferences.Config.GreenScreen.NoFlashSensitivity =
                (this.GreenScreenNonFlashSettings.Sensitivity * 100).ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.GreenScreen.NoFlashSmoothness =
                (this.GreenScreenNonFlashSettings.Smoothing * 100).ToString(CultureInfo.InvariantCulture);
            lbEventPreferences.Config.GreenScreen.PhotoConfigs = new List<LBGreenScreenPhotoConfig>();
            // Background and overlay URIs are added only for backgrounds that have an asset id,
            // and an overlay only when its background has one too. A PhotoConfig is added for
            // every background, so PhotoConfigs can be longer than BackgroundImages and positions
            // in the two lists need not match.
            foreach (GreenScreenBackground greenScreenBackground in this.GreenScreenBackgrounds)
            {
                if (!string.IsNullOrEmpty(greenScreenBackground.BackgroundAssetId))
                {
                    string backgroundUri = LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                        greenScreenBackground.BackgroundAssetId, userId, eventId);
                    lbEventPreferences.Config.GreenScreen.BackgroundImages.Add(backgroundUri);
                    if (!string.IsNullOrEmpty(greenScreenBackground.OverlayAssetId))
                    {
                        string overlayUri = LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                            greenScreenBackground.OverlayAssetId, userId, eventId);
                        lbEventPreferences.Config.GreenScreen.OverlayImages.Add(overlayUri);
                    }
                }

                // Each photo config keeps the raw background asset id, not its URI, along with the
                // placement rectangle copied as it is.
                LBGreenScreenPhotoConfig photoConfig = new LBGreenScreenPhotoConfig()
                {
                    BackgroundAssetId = greenScreenBackground.BackgroundAssetId,
                    Top = greenScreenBackground.Top,
                    Left = greenScreenBackground.Left,
                    Width = greenScreenBackground.Width,
                    Height = greenScreenBackground.Height,
                };
                lbEventPreferences.Config.GreenScreen.PhotoConfigs.Add(photoConfig);
            }

            lbEventPreferences.Config.Survey.IsEnabled = this.SurveyEnabled;
            lbEventPreferences.Config.Survey.NextButton = this.TextNextButtonOnSurvey;
            lbEventPreferences.Config.Survey.PreviousButton = this.TextBackButtonOnSurvey;
            lbEventPreferences.Config.Survey.FinishButton = this.TextFinishButtonOnSurvey;

            // A null SurveyQuestions is replaced with an empty collection stored on this object,
            // which leaves the question list below empty.
            if (this.SurveyQuestions == null)
            {
                this.SurveyQuestions = new AsyncObservableCollection<SurveyQuestion>();
            }

            lbEventPreferences.Config.Survey.Questions = new List<LBQuestion>();
            foreach (SurveyQuestion surveyQuestion in this.SurveyQuestions)
            {
                LBQuestion lbQuestion = new LBQuestion();
                lbQuestion.AnswerChoices = new List<string>();
                // Only the answer titles are carried over, in their original order.
                foreach (AnswerItem answer in surveyQuestion.Answers)
                {
                    lbQuestion.AnswerChoices.Add(answer.Title);
                }

                // There is no default case, so a question type outside the five listed leaves Type
                // at the value a new LBQuestion holds. The target strings are this class's
                // SurveyQuestionType constants.
                switch (surveyQuestion.QuestionType)
                {
                    case QuestionType.ShortAnswer:
                        lbQuestion.Type = SurveyQuestionTypeShortAnswer;
                        break;
                    case QuestionType.LongAnswer:
                        lbQuestion.Type = SurveyQuestionTypeLongAnswer;
                        break;
                    case QuestionType.MultipleChoice:
                        lbQuestion.Type = SurveyQuestionTypeMultipleChoice;
                        break;
                    case QuestionType.Email:
                        lbQuestion.Type = SurveyQuestionTypeEmail;
                        break;
                    case QuestionType.Phone:
                        lbQuestion.Type = SurveyQuestionTypePhone;
                        break;
                }

                lbQuestion.Question = surveyQuestion.Question;
                lbQuestion.IsRequired = surveyQuestion.Required;
                lbEventPreferences.Config.Survey.Questions.Add(lbQuestion);
            }

            lbEventPreferences.Config.Disclaimer.IsEnabled = this.DisclaimerDisplay;
            lbEventPreferences.Config.Disclaimer.DisclaimerText = this.DisclaimerText;
            lbEventPreferences.Config.Disclaimer.HeaderLabel = this.TextDisclaimerHeader;
            lbEventPreferences.Config.Disclaimer.AgreeLabel = this.TextIAgree;
            // The cancel-session text also serves as the disagree label.
            lbEventPreferences.Config.Disclaimer.DisagreeLabel = this.TextCancelSession;
            lbEventPreferences.Config.Disclaimer.Warning = this.TextDisclaimerWarning;

            // Move down to the VirtualAttendent subtree
            lbEventPreferences.Config.VirtualAttendent.IsEnabled = this.VirtualAttendant.Enable;
            // The local folder is looked up in the helper's folder-name dictionary. Any exception,
            // such as a missing or null key, is swallowed and leaves the name empty, so an unknown
            // folder gives an empty SelectedStyle instead of stopping the build.
            string virtualAttendantFolderName = string.Empty;
            try
            {
                virtualAttendantFolderName = lbEventPreferencesHelper.DslrBoothAndLumaBoothVirtualAttendantFolderNames[this.VirtualAttendant.Folder];
            }
            catch (Exception)
            {
            }
            
            lbEventPreferences.Config.VirtualAttendent.SelectedStyle = virtualAttendantFolderName;
            // The helper now holds both the looked-up name and the raw local folder name. Every
            // virtual attendant URI build below runs after these assignments; all URI builds
            // earlier in the method ran before they were set.
            lbEventPreferencesHelper.AppleVirtualAttendantFolderName = virtualAttendantFolderName;
            lbEventPreferencesHelper.WindowsVirtualAttendantFolderName = this.VirtualAttendant.Folder;
            // AfterCapture is reset before filling, but BeforeCapture below is appended to without
            // a reset, so it builds on whatever list the new object holds.
            lbEventPreferences.Config.VirtualAttendent.Custom.AfterCapture = new List<string>();
            foreach (string afterCaptureAssetId in this.VirtualAttendant.AfterCaptureAssetIds)
            {
                string afterCaptureAssetIdUri = LBEventPreferences.BuildUriForEventAssetId(
                    lbEventPreferencesHelper, afterCaptureAssetId, userId, eventId);
                lbEventPreferences.Config.VirtualAttendent.Custom.AfterCapture.Add(afterCaptureAssetIdUri);
            }

            // The after-processing clip is written as an empty string when unset; the
            // end-of-session clip below follows the same rule.
            if (!string.IsNullOrEmpty(this.VirtualAttendant.AfterProcessingAssetId))
            {
                string afterProcessingAssetIdUri = LBEventPreferences.BuildUriForEventAssetId(
                    lbEventPreferencesHelper, this.VirtualAttendant.AfterProcessingAssetId, userId, eventId);
                lbEventPreferences.Config.VirtualAttendent.Custom.AfterProcessing = afterProcessingAssetIdUri;
            }
            else
            {
                lbEventPreferences.Config.VirtualAttendent.Custom.AfterProcessing = string.Empty;
            }

            foreach (string beforeCountdownAssetId in this.VirtualAttendant.BeforeCountdownAssetIds)
            {
                string beforeCountdownAssetIdUri = LBEventPreferences.BuildUriForEventAssetId(
                    lbEventPreferencesHelper, beforeCountdownAssetId, userId, eventId);
                lbEventPreferences.Config.VirtualAttendent.Custom.BeforeCapture.Add(beforeCountdownAssetIdUri);
            }

            if (!string.IsNullOrEmpty(this.VirtualAttendant.EndOfSessionAssetId))
            {
                string endofSessionAssetIdUri = LBEventPreferences.BuildUriForEventAssetId(
                    lbEventPreferencesHelper, this.VirtualAttendant.EndOfSessionAssetId, userId, eventId);
                lbEventPreferences.Config.VirtualAttendent.Custom.EndOfSession = endofSessionAssetIdUri;
            }
            else
            {
                lbEventPreferences.Config.VirtualAttendent.Custom.EndOfSession = string.Empty;
            }

            lbEventPreferences.Config.VirtualAttendent.Custom.IsAfterCaptureRandomEnabled =
                this.VirtualAttendant.AfterCaptureRandom;
            lbEventPreferences.Config.VirtualAttendent.Custom.IsBeforeCountRandomDownEnabled =
                this.VirtualAttendant.BeforeCountdownRandom;
            // These five clip URIs are built without first checking the asset id. An unset id
            // yields whatever the builder returns, not the empty string used for the checked
            // fields above.
            lbEventPreferences.Config.VirtualAttendent.Custom.StartScreen =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.VirtualAttendant.StartScreenAssetId, userId, eventId);
            lbEventPreferences.Config.VirtualAttendent.Custom.SelectAnEffect =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.VirtualAttendant.SelectAnEffectAssetId, userId, eventId);
            // SignYourPhotosAssetId feeds BeforeSignature and DuringProcessingAssetId feeds
            // BeforeProcessing; the local and cloud names differ.
            lbEventPreferences.Config.VirtualAttendent.Custom.BeforeSignature =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.VirtualAttendant.SignYourPhotosAssetId, userId, eventId);
            lbEventPreferences.Config.VirtualAttendent.Custom.BeforeProcessing =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.VirtualAttendant.DuringProcessingAssetId, userId, eventId);
            lbEventPreferences.Config.VirtualAttendent.Custom.CountdownVideo =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.VirtualAttendant.CountdownVideoAssetId, userId, eventId);

            // Move down to the Labels subtree
            lbEventPreferences.Config.GuestUserInterface.Labels.TextChooseBackground = this.TextChooseBackground;
            // Labels are copied one to one with no fallback, so a null local text stays null in
            // the result. TextWhatsApp below is the only label in this section that gets a
            // default.
            lbEventPreferences.Config.GuestUserInterface.Labels.TextSelectAnEffect = this.TextSelectAnEffect;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextAutoFocus = this.textAutoFocus;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextEmailQueued = this.textEmailQueued;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextSmsQueued = this.textSmsQueued;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextWhatsAppQueued = this.TextWhatsAppQueued;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextStart = this.TextStart;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextPrint = this.TextPrint;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextEmail = this.TextEmail;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextConnectToWifi = this.TextConnectToWifi;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDeleteButtonOnDigitalProps =
                this.TextDeleteButtonOnDigitalProps;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnDigitalProps =
                this.TextNextButtonOnDigitalProps;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnTemplateSelection =
                this.TextNextButtonOnTemplateSelection;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnChooseAnEffect =
                this.TextNextButtonOnChooseAnEffect;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextSendWhatsApp = this.TextSendWhatsApp;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextSms = this.TextSms;
            // A null TextWhatsApp is replaced by the localized default from SettingsText.
            lbEventPreferences.Config.GuestUserInterface.Labels.TextWhatsApp =
                this.TextWhatsApp ?? Helpers.Localization.SettingsText.Instance.DefaultTextWhatsApp;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextTwitter = this.TextTwitter;

            lbEventPreferences.Config.GuestUserInterface.Labels.TextScanQR = this.TextScanQR;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDone = this.TextDone;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextProcessingVideo = this.TextProcessingVideo;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextPhoto = this.TextPhoto;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextPhotos = this.TextPhotos;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextNext = this.TextNext;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextThankYou = this.TextThankYou;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextContinueOnBooth = this.TextContinueOnBooth;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextPleaseScanTheQRCodeAgain =
                this.TextPleaseScanTheQRCodeAgain;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextAnotherDeviceHasStartedASession =
                this.TextAnotherDeviceHasStartedASession;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextSkipButton = this.TextSkipButton;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextQuestionOnSurvey = this.TextQuestionOnSurvey;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDownloadingVideo = this.TextDownloadingVideo;

            // v8 renames
            lbEventPreferences.Config.GuestUserInterface.Labels.TextChooseTemplate = this.ChooseTemplateText;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextChooseEffect = this.ChooseEffectText;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextClearSignature = this.TextClearSignature;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextAcceptSignature = this.TextAcceptSignature;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextAreaToSign = this.TextAreaToSign;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextFinish = this.TextFinish;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextLock = this.TextLock;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextStartSessionOnBoothGuestControl =
                this.TextStartSessionOnBoothGuestControl;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextScanWithYourCameraAppToControlFromYourPhone =
                this.TextScanWithYourCameraAppToControlFromYourPhone;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextNextButtonOnGreenScreenBackgroundSelection =
                this.TextNextButtonOnGreenScreenBackgroundSelection;
            // TextRetake feeds both this label and the sharing screen's RetakeButtonText set
            // earlier.
            lbEventPreferences.Config.GuestUserInterface.Labels.TextRetake = this.TextRetake;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmation =
                this.TextDeleteSessionConfirmation;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmationYesButton =
                this.TextDeleteSessionConfirmationYesButton;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDeleteSessionConfirmationNoButton =
                this.TextDeleteSessionConfirmationNoButton;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextRecording = this.TextRecording;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextDownloading = this.TextDownloading;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextProcessing = this.TextProcessing;
            lbEventPreferences.Config.GuestUserInterface.Labels.TextConnectingToGoPro = this.TextConnectingToGoPro;

            // Move down to the RealTimeExport subtree
            lbEventPreferences.Config.RealTimeExport.IsExportPrintsEnabled = this.IsPrintChecked;
            lbEventPreferences.Config.RealTimeExport.IsExportOriginalsEnabled = this.IsOriginalsChecked;
            lbEventPreferences.Config.RealTimeExport.IsExportGifsEnabled = this.IsGIFsChecked;
            lbEventPreferences.Config.RealTimeExport.IsExportVideosEnabled = this.IsVideosChecked;

            // Move down to the Payment subtree
            lbEventPreferences.Config.Payments.ArePaymentsEnabled = this.Payments.ArePaymentsEnabled;
            lbEventPreferences.Config.Payments.IsTestModeEnabled = this.Payments.IsTestModeEnabled;
            lbEventPreferences.Config.Payments.CurrencyCode = this.Payments.CurrencyCode;
            lbEventPreferences.Config.Payments.IsDownloadEnabled = this.Payments.IsDownloadEnabled;
            lbEventPreferences.Config.Payments.DownloadProductName = this.Payments.DownloadProductName;
            lbEventPreferences.Config.Payments.DownloadProductPrice = this.Payments.DownloadProductPrice;
            lbEventPreferences.Config.Payments.IsPrintEnabled = this.Payments.IsPrintEnabled;
            lbEventPreferences.Config.Payments.PrintProductName = this.Payments.PrintProductName;
            lbEventPreferences.Config.Payments.PrintProductPrice = this.Payments.PrintProductPrice;
            lbEventPreferences.Config.Payments.RequestPaymentOn = this.Payments.RequestPaymentOn;
            lbEventPreferences.Config.Payments.HasQRCodeBeenPlacedOnSelectedScreen = this.Payments.HasQRCodeBeenPlacedOnSelectedScreen;
            lbEventPreferences.Config.Payments.ScanToPayQRCodeElementOuterXml = this.Payments.ScanToPayQRCodeElementOuterXml;

            // Move down to the Triggers subtree
            lbEventPreferences.Config.Triggers.TriggerApplication = this.TriggerApplication;
            lbEventPreferences.Config.Triggers.TriggerUrl = this.TriggerUrl;

            // Move down to the Effects subtree
            lbEventPreferences.Config.Effects.DslrBoothPostProcessExe = this.PostProcessExe;
            // The watermark belongs to the Effects section but is written here. With no watermark
            // asset id, it becomes an empty string.
            if (!string.IsNullOrEmpty(this.WatermarkAssetId))
            {
                lbEventPreferences.Config.Effects.Watermark =
                    LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                        this.WatermarkAssetId, userId, eventId);
            }
            else
            {
                lbEventPreferences.Config.Effects.Watermark = string.Empty;
            }
            // Move down to the LiveView subtree
            lbEventPreferences.Config.LiveView.Mirror = this.LiveviewMirror;
            lbEventPreferences.Config.LiveView.Rotation = this.LiveViewRotation;

            // AI
            lbEventPreferences.Config.GuestUserInterface.SharingScreenTemplateId = LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, this.SharingScreenTemplateId, userId, eventId);
            // The sharing screen template id just above goes through the URI builder like an asset
            // id. The AI portrait flags and custom texts here are copied directly.
            lbEventPreferences.Config.AIPortraits.IsEnabled = this.IsAIPortraitsEnabled;
            lbEventPreferences.Config.AIPortraits.ShowSkipAiPortraitButton = this.ShowSkipAiPortraitButton;
            lbEventPreferences.Config.AIPortraits.CustomTexts = this.AIPortraitsCustomTexts;
            
            // When the passed cloud preferences already contain presets, those are kept as they
            // are and local presets are ignored. Local presets are used only when the current
            // preferences, their config, the AI section or the preset list is missing.
            if (currentCloudEventPreferences?.Config?.AIPortraits?.Presets != null)
            {
                // Use the existing presets from the cloud dictionary
                lbEventPreferences.Config.AIPortraits.Presets = currentCloudEventPreferences.Config.AIPortraits.Presets;
            }
            else
            {
                // Create new presets from local settings
                List<LBAIPortraitPreset> presets = new List<LBAIPortraitPreset>();
                // AIPortraitPresetImageAssetIds is read by index alongside AIPortraitPresets. A
                // preset gets an asset URI only when a non-empty id exists at its index; otherwise
                // it keeps its own ImageUrl. With three presets and two ids, the third keeps its
                // ImageUrl.
                for (int i = 0; i < this.AIPortraitPresets.Count; i++)
                {
                    var preset = this.AIPortraitPresets[i];
                    LBAIPortraitPreset lbAIPortraitPreset = new LBAIPortraitPreset()
                    {
                        Prompt = preset.Prompt,
                        ModelTime = preset.ModelTime,
                        // If asset ID exists, build URL, otherwise keep the preset's image URL
                        ImageUrl = (i < this.AIPortraitPresetImageAssetIds.Count && !string.IsNullOrEmpty(this.AIPortraitPresetImageAssetIds[i]))
                            ? LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper, this.AIPortraitPresetImageAssetIds[i], userId, eventId) 
                            : preset.ImageUrl
                    };
                    presets.Add(lbAIPortraitPreset);
                }
                lbEventPreferences.Config.AIPortraits.Presets = presets;
            }

            // SayCheeseImage is built without an emptiness check on the asset id.
            lbEventPreferences.Config.GuestUserInterface.SayCheeseImage =
                LBEventPreferences.BuildUriForEventAssetId(lbEventPreferencesHelper,
                    this.SayCheeseImageAssetId, userId, eventId);
            // Move down to the PrintSettings subtree
            lbEventPreferences.Config.PrintSettings.IsLimitPrintsEnabled = this.PrintsHideAfterMax;
            // PrintsHideAfterMax feeds IsLimitPrintsEnabled, MaxPrintsPerEvent goes to
            // MaxEventPrints, and PrintsMax goes to MaxGuestCopies.
            lbEventPreferences.Config.PrintSettings.MaxEventPrints = this.MaxPrintsPerEvent;
            lbEventPreferences.Config.PrintSettings.MaxGuestCopies = this.PrintsMax;
            lbEventPreferences.Config.PrintSettings.IsShowPrintButtonEnabled = this.PrintButtonVisible;
            lbEventPreferences.Config.PrintSettings.IsPrintAutomaticallyEnabled = this.PrintAutomatically;
            lbEventPreferences.Config.PrintSettings.IsPrintToBothPrintersEnabled = this.IsPrintToBothPrintersEnabled;
            lbEventPreferences.Config.PrintSettings.PrintingMessage = this.TextPrinting;
            lbEventPreferences.Config.PrintSettings.PrintCopiesTitle = this.TextHowManyCopies;
            // TextPrint is reused as the print button label; it is the same text written to the
            // TextPrint label above.
            lbEventPreferences.Config.PrintSettings.PrintButtonLabel = this.TextPrint;
            lbEventPreferences.Config.PrintSettings.TextCopies = this.TextCopies;

            // Each call builds a new object. The AI preset list may be the same instance taken
            // from currentCloudEventPreferences, so changes to one are visible through the other.
            return lbEventPreferences;
        }
        #endregion
    }
}
