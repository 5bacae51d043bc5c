/*
 * Converts event settings to the current format and provides capture-mode helpers. A new Settings
 * can be built from a LegacySettings object, and each MakeSettingsCompatibleWith method then fills
 * in defaults or clamps values introduced by a later schema. The later steps read objects the
 * earlier ones create, so they must run in schema order: for example, the 80/81 step reads
 * GifAndBoomerang, which the schema 43 step creates. Other helpers detect old asset ids, drop ids
 * whose files are missing, number survey questions, switch capture modes on and off, and validate
 * payment options against photo mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Helpers.Localization;
using Helpers.Enums;

using XmlAttributeOverrides = System.Xml.Serialization.XmlAttributeOverrides;
using XmlAttributes = System.Xml.Serialization.XmlAttributes;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace Helpers.Classes;

public partial class Settings : BaseFieldClass
{
    /// <summary>
    /// Copies each setting field by field into a new Settings and stamps it with the V81 schema.
    /// Some fields are renamed on the way: PrintToBothPrinters becomes
    /// IsPrintToBothPrintersEnabled, and IsBoomerang becomes IsSlowMoOr360ModeEnabled. Because the
    /// result is already at V81, the V80-to-V81 print-to-both-printers step in
    /// MakeSettingsCompatibleWithVersions80And81 is skipped for it, and the legacy value is kept.
    /// </summary>
    public static Settings BuildFromLegacySettings(LegacySettings legacySettings)
    {
        // Every setting not named here keeps whatever value the Settings constructor and
        // initializers give it.
        return new Settings
        {
            SchemaVersion = SchemaVersionForV81,
            EmailSettings = legacySettings.EmailSettings,
            SecondsBetweenGroups = legacySettings.SecondsBetweenGroups,
            SecondsBetweenShots = legacySettings.SecondsBetweenShots,
            HideCancelButton = legacySettings.HideCancelButton,
            ShowThumbs = legacySettings.ShowThumbs,
            SharingButtonLocation = legacySettings.SharingButtonLocation,
            PrintButtonVisible = legacySettings.PrintButtonVisible,
            PrintAutomatically = legacySettings.PrintAutomatically,
            PrintsMax = legacySettings.PrintsMax,
            PrintWindowMax = legacySettings.PrintWindowMax,
            MaxPrintsPerEvent = legacySettings.MaxPrintsPerEvent,
            PrintsHideAfterMax = legacySettings.PrintsHideAfterMax,
            IsPrintToBothPrintersEnabled = legacySettings.PrintToBothPrinters,
            ShowBrowseButton = legacySettings.ShowBrowseButton,
            StartScreenTouchToStart = legacySettings.StartScreenTouchToStart,
            StartScreenSpaceToStart = legacySettings.StartScreenSpaceToStart,
            TextStart = legacySettings.TextStart,
            TextPrint = legacySettings.TextPrint,
            TextEmail = legacySettings.TextEmail,
            TextEnterEmail = legacySettings.TextEnterEmail,
            TextSendEmail = legacySettings.TextSendEmail,
            TextHowManyCopies = legacySettings.TextHowManyCopies,
            TextCopies = legacySettings.TextCopies,
            TextScanWithYourMobilePhone = legacySettings.TextScanWithYourMobilePhone,
            TextDeleteButtonOnDigitalProps = legacySettings.TextDeleteButtonOnDigitalProps,
            TextNextButtonOnDigitalProps = legacySettings.TextNextButtonOnDigitalProps,
            TextEnterPhoneNumber = legacySettings.TextEnterPhoneNumber,
            TextSendSMS = legacySettings.TextSendSMS,
            TextSms = legacySettings.TextSms,
            TextTwitter = legacySettings.TextTwitter,
            TextScanQR = legacySettings.TextScanQR,
            TextDisclaimerHeader = legacySettings.TextDisclaimerHeader,
            TextDone = legacySettings.TextDone,
            TextFinish = legacySettings.TextFinish,
            TextChooseBackground = legacySettings.TextChooseBackground,
            TextSelectAnEffect = legacySettings.TextSelectAnEffect,
            textAutoFocus = legacySettings.textAutoFocus,
            textSmsQueued = legacySettings.textSmsQueued,
            textEmailQueued = legacySettings.textEmailQueued,
            TextProcessingVideo = legacySettings.TextProcessingVideo,
            TextPhoto = legacySettings.TextPhoto,
            TextPhotos = legacySettings.TextPhotos,
            TextBoomerang = legacySettings.TextBoomerang,
            TextGIF = legacySettings.TextGIF,
            TextPrintOnly = legacySettings.TextPrintOnly,
            TextPrintAndGIF = legacySettings.TextPrintAndGIF,
            TextVideo = legacySettings.TextVideo,
            TextNext = legacySettings.TextNext,
            TextThankYou = legacySettings.TextThankYou,
            TextPleaseScanTheQRCodeAgain = legacySettings.TextPleaseScanTheQRCodeAgain,
            TextAnotherDeviceHasStartedASession = legacySettings.TextAnotherDeviceHasStartedASession,
            TextSkipButton = legacySettings.TextSkipButton,
            TextContinueOnBooth = legacySettings.TextContinueOnBooth,
            TextNextButtonOnSurvey = legacySettings.TextNextButtonOnSurvey,
            TextBackButtonOnSurvey = legacySettings.TextBackButtonOnSurvey,
            TextQuestionOnSurvey = legacySettings.TextQuestionOnSurvey,
            TextDownloadingVideo = legacySettings.TextDownloadingVideo,
            TextPrinting = legacySettings.TextPrinting,
            TextIAgree = legacySettings.TextIAgree,
            TextCancelSession = legacySettings.TextCancelSession,
            TextClearSignature = legacySettings.TextClearSignature,
            TextAcceptSignature = legacySettings.TextAcceptSignature,
            TextAreaToSign = legacySettings.TextAreaToSign,
            TextStartSessionOnBoothGuestControl = legacySettings.TextStartSessionOnBoothGuestControl,
            TextScanWithYourCameraAppToControlFromYourPhone = legacySettings.TextScanWithYourCameraAppToControlFromYourPhone,
            ChooseTemplateText = legacySettings.ChooseTemplateText,
            ChooseEffectText = legacySettings.ChooseEffectText,
            IsDigitalPropsChecked = legacySettings.IsDigitalPropsChecked,
            DigitalPropsStyle = legacySettings.DigitalPropsStyle,
            IsBeautifyFilterEnabled = legacySettings.IsBeautifyFilterEnabled,
            IsBeautifyFilterOnLiveViewEnabled = legacySettings.IsBeautifyFilterOnLiveViewEnabled,
            BeautifyFilterLevel = legacySettings.BeautifyFilterLevel,
            IsWatermarkChecked = legacySettings.IsWatermarkChecked,
            IsPrintChecked = legacySettings.IsPrintChecked,
            IsOriginalsChecked = legacySettings.IsOriginalsChecked,
            IsGIFsChecked = legacySettings.IsGIFsChecked,
            IsVideosChecked = legacySettings.IsVideosChecked,
            TriggerCameraAutomatically = legacySettings.TriggerCameraAutomatically,
            EnableLiveview = legacySettings.EnableLiveview,
            GreenscreenEnable = legacySettings.GreenscreenEnable,
            LiveViewGreenscreenEnable = legacySettings.LiveViewGreenscreenEnable,
            SecondsDisplayPhotos = legacySettings.SecondsDisplayPhotos,
            EffectSetting = legacySettings.EffectSetting,
            LiveViewRotation = legacySettings.LiveViewRotation,
            ClipLiveviewToTemplate = legacySettings.ClipLiveviewToTemplate,
            LiveviewMirror = legacySettings.LiveviewMirror,
            LiveViewStartScreen = legacySettings.LiveViewStartScreen,
            StartScreenStretch = legacySettings.StartScreenStretch,
            StartScreenColor = legacySettings.StartScreenColor,
            ThemeColor = legacySettings.ThemeColor,
            SecondaryColor = legacySettings.SecondaryColor,
            SecondsFirstShots = legacySettings.SecondsFirstShots,
            CountdownBeforeVideo1InSeconds = legacySettings.CountdownBeforeVideo1InSeconds,
            CountdownBeforeNextVideosInSeconds = legacySettings.CountdownBeforeNextVideosInSeconds,
            NumberOfVideoClips = legacySettings.NumberOfVideoClips,
            UseEmail = legacySettings.UseEmail,
            MaskEmail = legacySettings.MaskEmail,
            StartInFullscreen = legacySettings.StartInFullscreen,
            UseQrCode = legacySettings.UseQrCode,
            GreenScreenFlashSettings = legacySettings.GreenScreenFlashSettings,
            GreenScreenNonFlashSettings = legacySettings.GreenScreenNonFlashSettings,
            SharingHideDoneButton = legacySettings.SharingHideDoneButton,
            SharingShowOriginals = legacySettings.SharingShowOriginals,
            SharingShowLabels = legacySettings.SharingShowLabels,
            AutoGSBackground = legacySettings.AutoGSBackground,
            GreenScreenSize = legacySettings.GreenScreenSize,
            OnlinePrevNextButton = legacySettings.OnlinePrevNextButton,
            IsSlowMoOr360ModeEnabled = legacySettings.IsBoomerang,
            IsVideo = legacySettings.IsVideo,
            IsOnlyGIF = legacySettings.IsOnlyGIF,
            IsPhotoModeEnabled = legacySettings.IsPhotoModeEnabled,
            IsAutomaticAnimatedGIFGenerationEnabled = legacySettings.IsAutomaticAnimatedGIFGenerationEnabled,
            IsBoothGuestControlEnabled = legacySettings.IsBoothGuestControlEnabled,
            GIFOptionTextVisibility = legacySettings.GIFOptionTextVisibility,
            GifReverse = legacySettings.GifReverse,
            PostProcessEnable = legacySettings.PostProcessEnable,
            PostProcessExe = legacySettings.PostProcessExe,
            FacebookPageEnabled = legacySettings.FacebookPageEnabled,
            FacebookPageName = legacySettings.FacebookPageName,
            FacebookPageAlbumName = legacySettings.FacebookPageAlbumName,
            FacebookAccessToken = legacySettings.FacebookAccessToken,
            FacebookPageRequireApproval = legacySettings.FacebookPageRequireApproval,
            FacebookPageApprovalText = legacySettings.FacebookPageApprovalText,
            FacebookPageApprovalYesButtonText = legacySettings.FacebookPageApprovalYesButtonText,
            FacebookPageApprovalNoButtonText = legacySettings.FacebookPageApprovalNoButtonText,
            UseSms = legacySettings.UseSms,
            SmsMessage = legacySettings.SmsMessage,
            SmsFromNumber = legacySettings.SmsFromNumber,
            TwitterEnable = legacySettings.TwitterEnable,
            TwitterMessage = legacySettings.TwitterMessage,
            VideoMaxLength = legacySettings.VideoMaxLength,
            VideoOverlay = legacySettings.VideoOverlay,
            FtpEnabled = legacySettings.FtpEnabled,
            FtpServer = legacySettings.FtpServer,
            FtpUser = legacySettings.FtpUser,
            FtpPass = legacySettings.FtpPass,
            SelectedEffect = legacySettings.SelectedEffect,
            SelectedVirtualKeyboardOption = legacySettings.SelectedVirtualKeyboardOption,
            SelectedSharpenProfile = legacySettings.SelectedSharpenProfile,
            ThumbnailLocationIndex = legacySettings.ThumbnailLocationIndex,
            GifNumberPhotos = legacySettings.GifNumberPhotos,
            GifDelayBetweenFrames = legacySettings.GifDelayBetweenFrames,
            BoomerangDelayBetweenFrames = legacySettings.BoomerangDelayBetweenFrames,
            BoomerangLength = legacySettings.BoomerangLength,
            VideoResolution = legacySettings.VideoResolution,
            GifSize = legacySettings.GifSize,
            GifHeight = legacySettings.GifHeight,
            GifWidth = legacySettings.GifWidth,
            VideoResolutionHeight = legacySettings.VideoResolutionHeight,
            VideoResolutionWidth = legacySettings.VideoResolutionWidth,
            AvailableDefaultEffects = legacySettings.AvailableDefaultEffects,
            
            SurveyQuestions = new AsyncObservableCollection<Survey.SurveyQuestion>(legacySettings.SurveyQuestions),
            SurveyEnabled = legacySettings.SurveyEnabled,
            DisclaimerDisplay = legacySettings.DisclaimerDisplay,
            DisclaimerText = legacySettings.DisclaimerText,

            TriggerApplication = legacySettings.TriggerApplication,
            TriggerUrl = legacySettings.TriggerUrl,
            
            EnableUpload = legacySettings.EnableUpload
        };
    }

    #region migration logic

    // Changed introduced on schema 40.3
    // - overlay and soundtrack configs were single values only, now they're lists of ids
    public void MakeSettingsCompatibleWithVersion40Dot3()
    {
        // Moves the single id into the list and then clears it, so running this again does nothing
        // more. It does not check whether the list already holds the id.
        if (!string.IsNullOrEmpty(VideoOverlayAssetId))
        {
            VideoImageOverlayAssetIds.Add(VideoOverlayAssetId);
            VideoOverlayAssetId = string.Empty;
        }

        // The sound track follows the same single-to-list move as the overlay above.
        if (!string.IsNullOrEmpty(VideoMp3SoundTrackAssetId))
        {
            VideoMp3SoundTrackAssetIds.Add(VideoMp3SoundTrackAssetId);
            VideoMp3SoundTrackAssetId = string.Empty;
        }
    }

    // Changed introduced on schema 43
    // - GIF and boomerang capture types got their own settings, initialized from the old ones
    public void MakeSettingsCompatibleWithVersion43()
    {
        // Only creates the object when it is missing, so GIF and boomerang values the user has
        // already saved are never overwritten. The new values are seeded from the photo timings,
        // and the boomerang countdown reuses SecondsFirstShots.
        if (GifAndBoomerang == null)
        {
            // BoomerangOverlayAssetIds gets its own new List built from GifOverlayAssetIds, so
            // later edits to one list do not show up in the other. The List constructor throws if
            // GifOverlayAssetIds is null.
            GifAndBoomerang = new SettingsGifAndBoomerang
            {
                GifSecondsFirstShots = SecondsFirstShots,
                GifSecondsBetweenShots = SecondsBetweenShots,
                GifSecondsDisplayPhotos = SecondsDisplayPhotos,
                CountdownBeforeBoomerangInSeconds = SecondsFirstShots,
                BoomerangOverlayAssetIds = new List<string>(GifOverlayAssetIds)
            };
        }
    }
    
    // Changed introduced on schema 47
    // - we add the payments settings to event settings
    public void MakeSettingsCompatibleWithVersion47()
    {
        // Creates payments only when they are absent, which keeps configured payments unchanged.
        if (Payments == null)
        {
            // Both product names start from the localized default texts in GlobalText.
            Payments = new SettingsPayments{DownloadProductName = GlobalText.Instance.DefaultTextDownloadProductName, PrintProductName = GlobalText.Instance.DefaultTextPrintProductName};
        }
    }

    // Changes introduced on schema 80 and 81
    // - Virtual Attendant old asset refs are migrated to the current id format
    // - We need to make sure the photo, video and gifs countdowns between shots are not greater than the max allowed
    // - We need to make sure video length, quality, boomerang length and review time are clamped
    // - We need to make sure green screen sensitivity and smoothing values are within min and max
    // - We need to enable printing to both printers based on app setting
    // - Sms settings and video timelines may not be null
    public void MakeSettingsCompatibleWithVersions80And81()
    {
        // A missing Virtual Attendant is created and given a default folder before its old asset
        // refs are migrated, so MigrateV7AssetIdsToCurrentFormat always runs on a non-null object.
        if (VirtualAttendant == null) VirtualAttendant = new SettingVirtualAttendant();
        if (string.IsNullOrEmpty(VirtualAttendant.Folder)) VirtualAttendant.Folder = "Audio - American Female";
        VirtualAttendant.MigrateV7AssetIdsToCurrentFormat();

        // Countdowns are clamped only from above, so values under the maximum, including zero,
        // stay as they are. For example, if the maximum were 10, a saved first-shot countdown of
        // 15 becomes 10 and one of 3 stays 3. All seven countdowns, including the video ones,
        // share the photo maximum.
        if (SecondsFirstShots > MaxBeforePhotosCountdownInSeconds)
            SecondsFirstShots = MaxBeforePhotosCountdownInSeconds;
        if (SecondsBetweenShots > MaxBeforePhotosCountdownInSeconds)
            SecondsBetweenShots = MaxBeforePhotosCountdownInSeconds;
        // GifAndBoomerang is read here without a null check, so the schema 43 step must already
        // have run.
        if (GifAndBoomerang.GifSecondsFirstShots > MaxBeforePhotosCountdownInSeconds)
            GifAndBoomerang.GifSecondsFirstShots = MaxBeforePhotosCountdownInSeconds;
        if (GifAndBoomerang.GifSecondsBetweenShots > MaxBeforePhotosCountdownInSeconds)
            GifAndBoomerang.GifSecondsBetweenShots = MaxBeforePhotosCountdownInSeconds;
        if (GifAndBoomerang.CountdownBeforeBoomerangInSeconds > MaxBeforePhotosCountdownInSeconds)
            GifAndBoomerang.CountdownBeforeBoomerangInSeconds = MaxBeforePhotosCountdownInSeconds;
        if (CountdownBeforeVideo1InSeconds > MaxBeforePhotosCountdownInSeconds)
            CountdownBeforeVideo1InSeconds = MaxBeforePhotosCountdownInSeconds;
        if (CountdownBeforeNextVideosInSeconds > MaxBeforePhotosCountdownInSeconds)
            CountdownBeforeNextVideosInSeconds = MaxBeforePhotosCountdownInSeconds;
        // Video length has only a lower bound here, while output quality just below is clamped at
        // both ends.
        if (VideoMaxLength < MinVideoMaxLengthInSeconds)
            VideoMaxLength = MinVideoMaxLengthInSeconds;
        if (VideoOutputQuality < MinVideoOutputQuality)
            VideoOutputQuality = MinVideoOutputQuality;
        if (VideoOutputQuality > MaxVideoOutputQuality)
            VideoOutputQuality = MaxVideoOutputQuality;
        // The boomerang length has only a lower bound.
        if (BoomerangLength < MinSlowMoOr360LengthInSeconds)
            BoomerangLength = MinSlowMoOr360LengthInSeconds;
        // The photo review time has only an upper bound.
        if (SecondsDisplayPhotos > MaxPhotoReviewTimeInSeconds)
            SecondsDisplayPhotos = MaxPhotoReviewTimeInSeconds;
        // Flash and non-flash green screen settings are both read without null checks. All lower
        // bounds are applied before all upper bounds, so if a minimum ever exceeded its maximum,
        // the maximum would win.
        if (GreenScreenFlashSettings.Sensitivity < GreenScreenSettings.MinSensitivity)
            GreenScreenFlashSettings.Sensitivity = GreenScreenSettings.MinSensitivity;
        if (GreenScreenFlashSettings.Smoothing < GreenScreenSettings.MinSmoothing)
            GreenScreenFlashSettings.Smoothing = GreenScreenSettings.MinSmoothing;
        if (GreenScreenNonFlashSettings.Sensitivity < GreenScreenSettings.MinSensitivity)
            GreenScreenNonFlashSettings.Sensitivity = GreenScreenSettings.MinSensitivity;
        if (GreenScreenNonFlashSettings.Smoothing < GreenScreenSettings.MinSmoothing)
            GreenScreenNonFlashSettings.Smoothing = GreenScreenSettings.MinSmoothing;
        if (GreenScreenFlashSettings.Sensitivity > GreenScreenSettings.MaxSensitivity)
            GreenScreenFlashSettings.Sensitivity = GreenScreenSettings.MaxSensitivity;
        if (GreenScreenFlashSettings.Smoothing > GreenScreenSettings.MaxSmoothing)
            GreenScreenFlashSettings.Smoothing = GreenScreenSettings.MaxSmoothing;
        if (GreenScreenNonFlashSettings.Sensitivity > GreenScreenSettings.MaxSensitivity)
            GreenScreenNonFlashSettings.Sensitivity = GreenScreenSettings.MaxSensitivity;
        if (GreenScreenNonFlashSettings.Smoothing > GreenScreenSettings.MaxSmoothing)
            GreenScreenNonFlashSettings.Smoothing = GreenScreenSettings.MaxSmoothing;

        // This block runs only for settings saved at schema 80 but not yet at 81. Raising
        // SchemaVersion to V81 inside it makes it a one-time step: the app-level
        // print-to-both-printers value overwrites the event value once, and later calls leave it
        // alone.
        if (SchemaVersion >= SchemaVersionForV80 && SchemaVersion < SchemaVersionForV81)
        {
            // set correct print to both printer value based on value in AppSettings
            IsPrintToBothPrintersEnabled = AppSettings.Instance.PrintToBothPrinters;
            SchemaVersion = SchemaVersionForV81;
        }

        // New SMS settings take the app's country code, or "1" if the app has none set.
        if (SmsSettings == null)
            SmsSettings = new SmsSettings { CountryCode = AppSettings.Instance.SmsCountryCode ?? "1" };
        // Existing SMS settings with a null country code also get "1". An empty string is left as
        // it is.
        if (SmsSettings.CountryCode == null)
            SmsSettings.CountryCode = "1";
        // This ensures a list exists, so later code can enumerate VideoTimelines without checking
        // for null.
        if (VideoTimelines == null)
            VideoTimelines = new List<VideoTimeline>();
    }

    #endregion

    #region v6-7 asset migration helpers

    /// <summary>
    /// Reports whether any asset reference, whether a single id or an id inside a list, still uses
    /// the V7 nano id format. It returns true as soon as one is found, because the || chain stops
    /// evaluating at the first true test.
    /// </summary>
    public bool HasAnyReferencesToLegacyV7AssetIds()
    {
        // must check any asset referenced by id
        // - App and other settings
        // - Capture settings
        // - the custom effects
        // - digital props
        // - virtual attendant

        if (Asset.IsV7NanoId(StartScreenTemplateId) || Asset.IsV7NanoId(SharingScreenTemplateId) || Asset.IsV7NanoId(LastOpenedTemplateId) ||
            FavoriteTemplateIds.Any(id => Asset.IsV7NanoId(id)) ||
            Asset.IsV7NanoId(StartScreenImageAssetId) || Asset.IsV7NanoId(SayCheeseImageAssetId) ||
            Asset.IsV7NanoId(VideoMp3SoundTrackAssetId) || Asset.IsV7NanoId(PreRollVideoAssetId) || Asset.IsV7NanoId(PostRollVideoAssetId) || Asset.IsV7NanoId(VideoOverlayAssetId) ||
            Asset.IsV7NanoId(WatermarkAssetId) ||
            VideoAnimatedOverlayAssetConfigurations.Any(c => Asset.IsV7NanoId(c.AssetId)) ||
            VideoImageOverlayAssetIds.Any(id => Asset.IsV7NanoId(id)) ||
            VideoMp3SoundTrackAssetIds.Any(id => Asset.IsV7NanoId(id)) ||
            GifOverlayAssetIds.Any(id => Asset.IsV7NanoId(id)) ||
            GifAndBoomerang.BoomerangOverlayAssetIds.Any(id => Asset.IsV7NanoId(id)) ||
            GreenScreenBackgrounds.Any(bg => Asset.IsV7NanoId(bg.BackgroundAssetId) || Asset.IsV7NanoId(bg.OverlayAssetId)) ||
            (VirtualAttendant != null && (Asset.IsV7NanoId(VirtualAttendant.StartScreenAssetId) || Asset.IsV7NanoId(VirtualAttendant.CountdownVideoAssetId) || Asset.IsV7NanoId(VirtualAttendant.SignYourPhotosAssetId) ||
                                          Asset.IsV7NanoId(VirtualAttendant.SelectAnEffectAssetId) || Asset.IsV7NanoId(VirtualAttendant.EndOfSessionAssetId) || Asset.IsV7NanoId(VirtualAttendant.DuringProcessingAssetId) ||
                                          Asset.IsV7NanoId(VirtualAttendant.AfterProcessingAssetId) ||
                                          VirtualAttendant.BeforeCountdownAssetIds.Any(id => Asset.IsV7NanoId(id)) || VirtualAttendant.AfterCaptureAssetIds.Any(id => Asset.IsV7NanoId(id)))) ||
            AvailableCustomEffectsAssetsIds.Any(id => Asset.IsV7NanoId(id)) || DigitalPropsAssetIds.Any(id => Asset.IsV7NanoId(id)))
        {
            // A single match is enough for the caller to know a migration is needed. The check
            // does not say which reference matched.
            return true;
        }

        return false;
    }

    #endregion

    #region Other Setting Helpers

    /// <summary>
    /// Numbers the questions 1, 2, 3 and so on in collection order. For example, three questions
    /// get positions 1, 2 and 3 no matter what positions they had before. The loop works on the
    /// static Instance, not on the object this method is called on.
    /// </summary>
    public void SetPositionsForSurveyQuestions()
    {
        var position = 1;
        // An empty collection leaves nothing to number. A null collection throws when the loop
        // starts.
        foreach (var question in Instance.SurveyQuestions)
        {
            question.Position = position;
            position++;
        }
    }
    
    /// <summary>
    /// Photo mode and automatic animated GIF generation are switched together, so enabling one
    /// always enables the other.
    /// </summary>
    public void EnablePhotoMode()
    {
        IsPhotoModeEnabled = true;
        IsAutomaticAnimatedGIFGenerationEnabled = true;
    }

    /// <summary>
    /// Disabling photo mode also turns off automatic GIF generation, mirroring EnablePhotoMode.
    /// </summary>
    public void DisablePhotoMode()
    {
        IsPhotoModeEnabled = false;
        IsAutomaticAnimatedGIFGenerationEnabled = false;
    }

    /// <summary>
    /// Each of the mode toggles below sets only its own flag and leaves the other modes as they
    /// are, so several capture modes can be on at once.
    /// </summary>
    public void EnableGifMode()
    {
        IsOnlyGIF = true;
    }

    public void DisableGifMode()
    {
        IsOnlyGIF = false;
    }

    /// <summary>
    /// This flag is the one BuildFromLegacySettings fills from the legacy IsBoomerang value.
    /// </summary>
    public void EnableSlowMoOr360Mode()
    {
        IsSlowMoOr360ModeEnabled = true;
    }

    public void DisableSlowMoOr360Mode()
    {
        IsSlowMoOr360ModeEnabled = false;
    }

    /// <summary>
    /// Only IsVideo changes here. Video timing and length settings are left untouched.
    /// </summary>
    public void EnableVideoMode()
    {
        IsVideo = true;
    }

    public void DisableVideoMode()
    {
        IsVideo = false;
    }

    // Removes ids whose asset file can no longer be found
    private void CleanupMissingAssetsInList(ref List<string> assetIds, BoothAssetTypeEnum assetType)
    {
        // Settings older than schema V80 are left unchanged, with no ids removed.
        if (SchemaVersion < SchemaVersionForV80) return;
            
        // Ids to remove are gathered first and removed after the loop, because removing from a
        // List while a foreach walks it would throw InvalidOperationException.
        var itemsToRemove = new List<string>();

        foreach (var assetId in assetIds)
        {
            // An id counts as missing when the assets manager returns a null or empty path for it
            // within this event's Id.
            var assetFullPath = EventAssetsManager.GetAssetFullPathForAssetId(Id, assetId);
            if (string.IsNullOrEmpty(assetFullPath))
                itemsToRemove.Add(assetId);
        }

        // Remove deletes only the first occurrence of a value, but a duplicated missing id was
        // added to itemsToRemove once for each copy, so every copy is removed.
        foreach (var itemToRemove in itemsToRemove)
            assetIds.Remove(itemToRemove);
    }

    // Removes references to missing assets from the capture settings lists
    public void CleanupMissingCaptureSettingsAssets()
    {
        // Properties cannot be passed by ref, so each list is copied to a local, cleaned, and then
        // assigned back to its property.
        var gifOverlaysList = GifOverlayAssetIds;
        CleanupMissingAssetsInList(ref gifOverlaysList, BoothAssetTypeEnum.GIFOverlay);
        GifOverlayAssetIds = gifOverlaysList;
        
        // Boomerang overlays are cleaned with the same GIF overlay asset type as the GIF list.
        var boomerangOverlaysList = GifAndBoomerang.BoomerangOverlayAssetIds;
        CleanupMissingAssetsInList(ref boomerangOverlaysList, BoothAssetTypeEnum.GIFOverlay);
        GifAndBoomerang.BoomerangOverlayAssetIds = boomerangOverlaysList;
        
        var digitalPropsList = DigitalPropsAssetIds;
        CleanupMissingAssetsInList(ref digitalPropsList, BoothAssetTypeEnum.DigitalProp);
        DigitalPropsAssetIds = digitalPropsList;
        
        var mp3TracksList = VideoMp3SoundTrackAssetIds;
        CleanupMissingAssetsInList(ref mp3TracksList, BoothAssetTypeEnum.MP3FileForVideoSoundTrack);
        VideoMp3SoundTrackAssetIds = mp3TracksList;

        var imageOverlaysList = VideoImageOverlayAssetIds;
        CleanupMissingAssetsInList(ref imageOverlaysList, BoothAssetTypeEnum.VideoImageOverlay);
        VideoImageOverlayAssetIds = imageOverlaysList;
    }

    /// <summary>
    /// Payment options are checked only when payments are enabled; otherwise the result is always a
    /// success. The checks run in order, and the first failure is returned.
    /// </summary>
    public ValidationResult ArePaymentsSettingsValid(SettingsPayments settingsPayments)
    {
        if (settingsPayments.ArePaymentsEnabled)
        {
            // Printing as a payment product needs photo mode. For example, with photo mode off and
            // print on, this message is returned even if download is also on.
            if (!IsPhotoModeEnabled && settingsPayments.IsPrintEnabled)
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_You_must_enable_Photo_mode_in_Capture_Settings_to_enable_Print_in_payments);

            // At least one product must be offered. With both print and download off, this failure
            // is returned whatever the photo mode is.
            if (!settingsPayments.IsPrintEnabled && !settingsPayments.IsDownloadEnabled)
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_You_must_enable_at_least_one_product_when_payments_are_enabled);
        }

        return ValidationResult.GetSuccessfulValidationResult();
    }

    #endregion
}
