/*
 * Holds the settings for one event as a single shared object, read through the lazily built
 * Instance property, and exposes them as properties that call NotifyPropertyChanged on every set.
 * Instance builds the object once, under a lock. It makes a default object when
 * AppSettings.Instance has no event id, and otherwise caches whatever Load returns for that
 * event's settings path. Some getters compute their value from other members: the LUT filter flags
 * from EffectSetting, the GIF size labels from LiveViewRotation, and ChoiceTemplate from the
 * number of favorite templates. ResolveEventSchemaVersionToWrite picks which event schema version
 * to write. The class serializes to XML under the root element AppSettings rather than Settings,
 * and members marked JsonIgnore are left out of JSON.
 */
namespace Helpers.Classes
{
    using Helpers.Converters;
    using Helpers.Enums;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Serialization;

    // Settings
    [Serializable, XmlRoot("AppSettings")]
    public partial class Settings : BaseFieldClass
    {
        public const string IdAndNameSeparator = "~";
        public const int SchemaVersionForV80 = 3;
        public const int SchemaVersionForV81 = 4;
        // Minimum supported event-data schema. The legacy write default is preserved unless the source provides a newer valid value.
        public const int SupportedEventSchemaVersion = 2;

        /// <summary>
        /// Codes for quarter-turn rotation, as held in LiveViewRotation. The GIF size labels treat
        /// 1 and 3 (90 and 270 degrees) as swapping width and height, and treat every other value,
        /// including 0, 2 and out-of-range numbers, as landscape.
        /// </summary>
        [JsonIgnore] public const int LiveViewRotationNone = 0;
        [JsonIgnore] public const int LiveViewRotation90 = 1;
        [JsonIgnore] public const int LiveViewRotation180 = 2;
        [JsonIgnore] public const int LiveViewRotation270 = 3;

        /// <summary>
        /// These are the two values ChoiceTemplate can return. It returns 1 when more than one
        /// favorite template id is present and 0 otherwise, so exactly one favorite still yields 0.
        /// </summary>
        [JsonIgnore] public const int TemplateUseLastOpenedTemplate = 0;
        [JsonIgnore] public const int TemplateAllowGuestsToChooseTemplatesFromFavorites = 1;

        /// <summary>
        /// Question types are exact strings with embedded spaces, for example "Short Answer" and
        /// "Multiple Choice", so any text matched against them must use the same spelling and
        /// casing.
        /// </summary>
        public const string SurveyQuestionTypeShortAnswer = "Short Answer";
        public const string SurveyQuestionTypeLongAnswer = "Long Answer";
        public const string SurveyQuestionTypeMultipleChoice = "Multiple Choice";
        public const string SurveyQuestionTypeEmail = "Email";
        public const string SurveyQuestionTypePhone = "Phone";

        /// <summary>
        /// Integer codes for where thumbnails go. The order is bottom, left, right, top, so the
        /// numbers do not follow a clockwise sequence around the screen.
        /// </summary>
        [JsonIgnore] public const int ThumbnailLocationBottom = 0;
        [JsonIgnore] public const int ThumbnailLocationLeft = 1;
        [JsonIgnore] public const int ThumbnailLocationRight = 2;
        [JsonIgnore] public const int ThumbnailLocationTop = 3;

        /// <summary>
        /// Values stored in SharingButtonLocation. The setter does not check the range, so any int
        /// outside 0 to 3 is kept and notified as is.
        /// </summary>
        [JsonIgnore] public const int SharingButtonLocationRight = 0;
        [JsonIgnore] public const int SharingButtonLocationBottom = 1;
        [JsonIgnore] public const int SharingButtonLocationTop = 2;
        [JsonIgnore] public const int SharingButtonLocationCustom = 3;

        /// <summary>
        /// Holds the cached shared object returned by Instance. Once it is non-null, Instance never
        /// looks at AppSettings.Instance.EventId again, so changing the event id does not on its
        /// own cause a reload.
        /// </summary>
        static Settings _instance;
        bool _isOffline;
        /// <summary>
        /// These four strings start as empty rather than null, so a fresh default object reports ""
        /// for Id, Name, MediaDirectoryName and LastUpdatedDevice. Every other string field here
        /// starts as null.
        /// </summary>
        string _id = "";
        string _name = "";
        string _mediaDirectoryName = "";
        string _lastUpdatedDevice = "";

        /// <summary>
        /// Both stay null on a newly constructed object until something assigns them through
        /// EmailSettings or SmsSettings.
        /// </summary>
        EmailSettings _emailSettings;
        SmsSettings _smsSettings;

        int _videoOutputQuality;
        int _secondsBetweenGroups;
        int _secondsBetweenShots;
        bool _HideCancelButton;
        bool _areWelcomeScreenBoothIconsEnabled;
        int _SharingButtonLocation;
        bool _printButtonVisible;
        bool _printAutomatically;
        int _printsMax;
        int _printWindowMax;
        int _maxPrintsPerEvent;
        bool _printsHideAfterMax;
        bool _isPrintToBothPrintersEnabled;
        bool _startScreenTouchToStart;
        bool _startScreenSpaceToStart;
        string _lastOpenedTemplateId;
        string _lastOpenedTemplateFullPath;
        string _textStart;
        string _startSessionButtonsFontFamily;
        double _startSessionButtonsFontSize;
        string _startSessionButtonsFontStyle;
        string _sharingButtonsFontFamily;
        double _sharingButtonsFontSize;
        string _sharingButtonsFontStyle;
        string _textPrint;
        string _textEmail;
        string _textEnterEmail;
        string _textSendEmail;
        string _textHowManyCopies;
        string _textCopies;
        string _textScanWithYourMobilePhone;
        string _textConnectToWifi;
        string _textDeleteButtonOnDigitalProps;
        string _textNextButtonOnDigitalProps;
        string _textNextButtonOnTemplateSelection;
        string _textNextButtonOnChooseAnEffect;
        string _textRecording;
        string _textDownloading;
        string _textConnectingToGoPro;
        string _textProcessing;
        string _textEnterPhoneNumber;
        string _textSendSMS;
        string _textSendWhatsApp;
        string _textSms;
        string _textWhatsApp;
        string _textTwitter;
        string _textScanQR;
        string _textDisclaimerHeader;
        string _textDone;
        string _textFinish;
        string _textLock;
        string _textChooseBackground;
        string _TextSelectAnEffect;
        string _textAutoFocus;
        string _textSmsQueued;
        string _textWhatsAppQueued;
        string _textEmailQueued;
        string _textProcessingVideo;
        string _textPhoto;
        string _textPhotos;
        string _textBoomerang;
        string _textSlowMoOr360;
        string _textGIF;
        string _TextPrintOnly;
        string _textPrintAndGIF;
        string _textVideo;
        string _textThankYou;
        string _textPleaseScanTheQRCodeAgain;
        string _textAnotherDeviceHasStartedASession;
        string _textSkipButton;
        string _textContinueOnBooth;
        string _textNextButtonOnSurvey;
        string _textFinishButtonOnSurvey;
        string _textBackButtonOnSurvey;
        string _textQuestionOnSurvey;
        string _textDownloadingVideo;
        string _textPrinting;
        string _textIAgree;
        string _textCancelSession;
        string _textDisclaimerWarning;
        string _textStartSessionOnBoothGuestControl;
        string _textScanWithYourCameraAppToControlFromYourPhone;
        string _textNextButtonOnGreenScreenBackgroundSelection;
        string _chooseEffectText;
        string _textRetake;
        string _textDeleteSessionConfirmation;
        string _textDeleteSessionConfirmationYesButton;
        string _textDeleteSessionConfirmationNoButton;
        bool _isDigitalPropsChecked;
        bool _isBeautifyFilterOff;
        bool _isBeautifyFilterOn;
        bool _isBeautifyFilterEnabled;
        bool _isAIBackgroundRemovalInLiveViewEnabled;
        bool _isBeautifyFilterOnLiveViewEnabled;
        int _beautifyFilterLevel;
        bool _isAIPortraitsEnabled;
        bool _showSkipAiPortraitButton;
        List<EventPreferences.LBAIPortraitPreset> _aiPortraitPresets;
        List<string> _aiPortraitPresetImageAssetIds;
        EventPreferences.LBAIPortraitsCustomTexts _aiPortraitsCustomTexts;
        bool _isWatermarkChecked;
        bool _IsPrintChecked;
        bool _IsOriginalsChecked;
        bool _IsGIFsChecked;
        bool _IsVideosChecked;
        bool _triggerCameraAutomatically;
        bool _enableLiveview;
        bool _greenscreenEnable;
        bool _isAIBackgroundRemovalEnabled;
        bool _liveViewGreenscreenEnable;
        int _secondsDisplayPhotos;
        bool _isForceWindowsVirtualKeyboardToShowEnabled;
        EffectSettingEnum _effectSetting;
        bool _clipLiveviewToTemplate;
        bool _liveviewMirror;
        bool _isShowTemplateDuringLiveViewEnabled;
        int _startScreenStretch;
        string _startScreenColor;
        string _themeColor;
        string _secondaryColor;
        int _secondsFirstShots;
        int _countdownBeforeVideo1InSeconds;
        int _countdownBeforeNextVideosInSeconds;
        int _numberOfVideoClips;
        bool _useEmail;
        bool _MaskEmail;
        bool _openVirtualKeyboard;
        bool _startInFullscreen;
        bool _useQrCode;
        bool _sharingHideDoneButton;
        bool _sharingShowOriginals;
        bool _sharingShowLabels;
        bool _autoGsBackground;
        bool _onlinePrevNextButton;
        bool _IsVideo;
        bool _isPhotoModeEnabled;
        bool _isAutomaticAnimatedGIFGenerationEnabled;
        bool _isBoothGuestControlEnabled;
        bool _facebookPageEnabled;
        FacebookPage _facebookPageName;
        string _facebookPageAlbumName;
        string _facebookAccessToken;
        string _facebookPageApprovalYesButtonText;
        string _facebookPageApprovalNoButtonText;
        string _smsCountryCode;
        bool _useSms;
        string _smsMessage;
        string _smsFromNumber;
        string _smsTwilioSid;
        string _smsTwilioToken;
        bool _twitterEnable;
        string _twitterMessage;
        bool _isWhatsAppSharingEnabled;
        string _whatsAppMessage;
        string _whatsAppCountryCode;
        int _videoMaxLength;
        string _videoOverlay;
        VirtualKeyboardOptionEnum _selectedVirtualKeyboardOption;
        [JsonIgnore] string _selectedSharpenProfile;
        bool _showThumbs;
        string _selectedEffect;
        string _textNext;
        bool _IsOnlyGIF;
        bool _IsBoomerang;
        bool _IsPrintAndGIF;
        bool _gifReverse;
        bool _PostProcessEnable;
        string _PostProcessExe;
        bool _GIFOptionTextVisibility;
        int _thumbnailLocationIndex;
        AsyncObservableCollection<EffectData> _availableEffects;
        int _greenScreenSize;
        bool _liveViewStartScreen;
        int _liveViewRotation;
        bool _showVirtualKeyboard;
        bool _showBrowseButton;
        int _choiceTemplate;
        string _chooseTemplateText;
        bool _ftpEnabled;
        string _ftpServer;
        string _ftpUser;
        string _ftpPass;
        bool _facebookPageRequireApproval;
        string _facebookPageApprovalText;
        AsyncObservableCollection<string> _gifOverlays;
        int _gifNumberPhotos;
        int _GifWidth;
        int _GifHeight;
        bool _enableWebcam;
        string _textClearSignature;
        string _textAcceptSignature;
        string _textAreaToSign;

        /// <summary>
        /// This is a plain auto-property. Unlike the field-backed properties below, assigning it
        /// raises no change notification.
        /// </summary>
        public int SchemaVersion { get; set; } // Version to identify potential breaking changes in settings

        /// <summary>
        /// Returns the incoming version only when it parses as a whole number above
        /// SupportedEventSchemaVersion, and returns 2 in every other case. For example, "5" gives 5
        /// and " 3 " gives 3, because leading and trailing spaces are allowed. "2", "1", "-4",
        /// "3.0", "abc", null and a number too large for int all give 2.
        /// </summary>
        public static int ResolveEventSchemaVersionToWrite(string incomingCloudEventSchemaVersion)
        {
            // Parsing uses NumberStyles.Integer with the invariant culture, so the result does not
            // depend on the machine's locale. Only leading and trailing white space and a leading
            // sign are accepted, which means decimals or thousands separators make the parse fail
            // and fall back to 2.
            if (int.TryParse(incomingCloudEventSchemaVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedVersion) && parsedVersion > SupportedEventSchemaVersion)
            {
                return parsedVersion;
            }

            return SupportedEventSchemaVersion;
        }

        [JsonIgnore] public DateTime? LastUpatedAtLocalTime { get; set; } // When was the settings.json last written to disk, set when the file is successfully loaded from disk

        // Event Preferences
        public Classes.EventPreferences.LBTargetDevice TargetDevice { get; set; }
        public string ExperienceType { get; set; }
        /// <summary>
        /// The version is held as a string, the same type ResolveEventSchemaVersionToWrite takes,
        /// and that method treats text that is not numeric as version 2.
        /// </summary>
        public string EventSchemaVersion { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public static Settings Instance
        {
            // The lock covers both the null check and the creation, so threads that read Instance
            // for the first time at the same moment all get the same object. Any other reader
            // blocks while Load runs.
            get
            {
                lock (Locker)
                {
                    // Only a non-null cached value is returned early. If Load ever returns null,
                    // the next read of Instance runs the load again instead of returning null from
                    // the cache.
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    // IsNullOrEmpty treats only null and "" as having no event. An id of only
                    // white space, such as " ", is still passed on to Load.
                    if (string.IsNullOrEmpty(AppSettings.Instance.EventId))
                    {
                        // A default object has all fields at their initial values: four empty
                        // strings, null for the remaining strings and objects, and zero or false
                        // for numbers and flags.
                        _instance = new();
                    }
                    else
                    {
                        // Whatever Load returns for this event's path is cached as the shared
                        // object and returned to every later caller.
                        _instance = Load(GetSettingsFullPathForEventId(AppSettings.Instance.EventId));
                    }

                    return _instance;
                }
            }
        }

        public bool IsOffline
        {
            get => _isOffline;
            set
            {
                // Every assignment raises the notification, even when the new value equals the old
                // one.
                _isOffline = value;
                // The property name is passed as a string literal. A rename must update both the
                // property and this string, or listeners will receive a name that matches no
                // property.
                this.NotifyPropertyChanged("IsOffline");
            }
        }

        /// <summary>
        /// This property has no field of its own and is JsonIgnore, so only EffectSetting is saved.
        /// Any EffectSetting other than No reads as enabled.
        /// </summary>
        [JsonIgnore] public bool IsLUTFilterEnabled
        {
            get
            {
                return this.EffectSetting != EffectSettingEnum.No;
            }
            set
            {
                // Setting true always forces Automatically. If EffectSetting held some other
                // enabled mode, assigning true replaces that mode, even though the getter already
                // returned true.
                if (value == true)
                {
                    this.EffectSetting = EffectSettingEnum.Automatically;
                }
                else
                {
                    this.EffectSetting = EffectSettingEnum.No;
                }
                // The notification is raised for this derived name after EffectSetting has been
                // assigned, so listeners bound to this flag see the updated value.
                this.NotifyPropertyChanged(nameof(this.IsLUTFilterEnabled));
            }
        }
        [JsonIgnore] public bool IsLUTFilterOnLiveViewEnabled
        {
            // The getter reads the shared Instance rather than this object, so on a separately
            // created Settings it reports the shared object's state, and reading it can trigger
            // the first load. For example, with EffectSetting at Automatically but zero custom
            // effect asset ids and zero default effects, it returns false.
            get => Instance.EffectSetting != EffectSettingEnum.No && (Instance.AvailableCustomEffectsAssetsIds.Count > 0 || Instance.AvailableDefaultEffects.Count > 0);
        }

        public string Id { get => _id; set { _id = value; this.NotifyPropertyChanged("Id"); } }
        public string Name { get => _name; set { _name = value; this.NotifyPropertyChanged("Name"); } }
        public string MediaDirectoryName { get => _mediaDirectoryName; set { _mediaDirectoryName = value; this.NotifyPropertyChanged("MediaDirectoryName"); } }
        public string LastUpdatedDevice { get => _lastUpdatedDevice; set { _lastUpdatedDevice = value; this.NotifyPropertyChanged("LastUpdatedDevice"); } }
        public EmailSettings EmailSettings { get => _emailSettings; set { _emailSettings = value; this.NotifyPropertyChanged("EmailSettings"); } }
        public SmsSettings SmsSettings { get => _smsSettings; set { _smsSettings = value; this.NotifyPropertyChanged("SmsSettings"); } }

        /// <summary>
        /// This returns the shared AppSettings.Instance and is kept out of JSON. Its name matches
        /// the type AppSettings, and also the XML root name of this class.
        /// </summary>
        [JsonIgnore] public AppSettings AppSettings => AppSettings.Instance;

        // Labels for GIF/Boomerang selection.  Rotation may need to account for swapping because the GIF/Boomerang will be based on
        // the liveview area and will not be rotated until the user approve the GIF (Screen switches back to SessionPage)
        [JsonIgnore]
        public string GifSizeLabel_720x480_or_480x720
        {
            get
            {
                // Rotation 1 or 3 gives the portrait label "480x720". Any other value, including
                // 0, 2 and unknown codes, gives "720x480".
                switch (this.LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        {
                            return "480x720";
                        }
                    default:
                        {
                            return "720x480";
                        }
                }
            }
        }
        [JsonIgnore]
        public string GifSizeLabel_1080x720_or_720x1080
        {
            get
            {
                // This follows the same rule as the smaller label: rotation 1 or 3 gives
                // "720x1080", and everything else gives "1080x720".
                switch (this.LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        {
                            return "720x1080";
                        }
                    default:
                        {
                            return "1080x720";
                        }
                }
            }
        }
        [JsonIgnore]
        public string GifSizeLabel_720x720
        {
            get
            {
                // A square size reads the same after any rotation, so this label ignores
                // LiveViewRotation.
                return "720x720";
            }
        }

        public int VideoOutputQuality
        {
            get => _videoOutputQuality;
            // No range check is made here. Any int, including zero or a negative value, is stored
            // and notified.
            set
            {
                _videoOutputQuality = value;
                this.NotifyPropertyChanged("VideoOutputQuality");
            }
        }

        /// <summary>
        /// The timing values are stored as given, with no clamping, so negative or zero seconds
        /// pass through unchanged.
        /// </summary>
        public int SecondsBetweenGroups { get => _secondsBetweenGroups; set { _secondsBetweenGroups = value; this.NotifyPropertyChanged("SecondsBetweenGroups"); } }
        public int SecondsBetweenShots { get => _secondsBetweenShots; set { _secondsBetweenShots = value; this.NotifyPropertyChanged("SecondsBetweenShots"); } }
        public bool HideCancelButton { get => _HideCancelButton; set { _HideCancelButton = value; this.NotifyPropertyChanged("HideCancelButton"); } }
        public bool AreWelcomeScreenBoothIconsEnabled { get => _areWelcomeScreenBoothIconsEnabled; set { _areWelcomeScreenBoothIconsEnabled = value; this.NotifyPropertyChanged("AreWelcomeScreenBoothIconsEnabled"); } }

        public bool ShowThumbs { get => _showThumbs; set { _showThumbs = value; this.NotifyPropertyChanged("ShowThumbs"); } }

        public int SharingButtonLocation { get => _SharingButtonLocation; set { _SharingButtonLocation = value; this.NotifyPropertyChanged("SharingButtonLocation"); } }
        public bool PrintButtonVisible { get => _printButtonVisible; set { _printButtonVisible = value; this.NotifyPropertyChanged("PrintButtonVisible"); } }
        public bool PrintAutomatically { get => _printAutomatically; set { _printAutomatically = value; this.NotifyPropertyChanged("PrintAutomatically"); } }
        /// <summary>
        /// PrintsMax, PrintWindowMax and MaxPrintsPerEvent are independent fields. The setters
        /// enforce no ordering between them and no lower bound.
        /// </summary>
        public int PrintsMax { get => _printsMax; set { _printsMax = value; this.NotifyPropertyChanged("PrintsMax"); } }
        public int PrintWindowMax { get => _printWindowMax; set { _printWindowMax = value; this.NotifyPropertyChanged("PrintWindowMax"); } }
        public int MaxPrintsPerEvent { get => _maxPrintsPerEvent; set { _maxPrintsPerEvent = value; this.NotifyPropertyChanged("MaxPrintsPerEvent"); } }
        public bool PrintsHideAfterMax { get => _printsHideAfterMax; set { _printsHideAfterMax = value; this.NotifyPropertyChanged("PrintsHideAfterMax"); } }
        public bool IsPrintToBothPrintersEnabled { get => _isPrintToBothPrintersEnabled; set { _isPrintToBothPrintersEnabled = value; this.NotifyPropertyChanged("IsPrintToBothPrintersEnabled"); } }

        public bool ShowBrowseButton { get => _showBrowseButton; set { _showBrowseButton = value; this.NotifyPropertyChanged("ShowBrowseButton"); } }
        public bool StartScreenTouchToStart { get => _startScreenTouchToStart; set { _startScreenTouchToStart = value; this.NotifyPropertyChanged("StartScreenTouchToStart"); } }
        public bool StartScreenSpaceToStart { get => _startScreenSpaceToStart; set { _startScreenSpaceToStart = value; this.NotifyPropertyChanged("StartScreenSpaceToStart"); } }

        /// <summary>
        /// Only the id goes into JSON, because LastOpenedTemplateFullPath is JsonIgnore. After a
        /// JSON round trip the id is kept and the full path is null until it is set again.
        /// </summary>
        public string LastOpenedTemplateId { get => _lastOpenedTemplateId; set { _lastOpenedTemplateId = value; this.NotifyPropertyChanged("LastOpenedTemplateId"); } }
        [JsonIgnore] public string LastOpenedTemplateFullPath { get => _lastOpenedTemplateFullPath; set { _lastOpenedTemplateFullPath = value; this.NotifyPropertyChanged("LastOpenedTemplateFullPath"); } }

        /// <summary>
        /// This is computed on each read and never stored in JSON. It has no setter, and the
        /// _choiceTemplate field plays no part in it. For example, two favorite ids give 1, while
        /// one or zero give 0.
        /// </summary>
        [JsonIgnore] public int ChoiceTemplate => this.FavoriteTemplateIds.Count > 1 ? TemplateAllowGuestsToChooseTemplatesFromFavorites : TemplateUseLastOpenedTemplate;

        public string TextStart { get => _textStart; set { _textStart = value; this.NotifyPropertyChanged("TextStart"); } }

        // Start Session Buttons
        public string StartSessionButtonsFontFamily { get => _startSessionButtonsFontFamily; set { _startSessionButtonsFontFamily = value; this.NotifyPropertyChanged("StartSessionButtonsFontFamily"); } }
        /// <summary>
        /// The font size is a double with no validation, so zero or negative sizes are stored as
        /// given.
        /// </summary>
        public double StartSessionButtonsFontSize { get => _startSessionButtonsFontSize; set { _startSessionButtonsFontSize = value; this.NotifyPropertyChanged("StartSessionButtonsFontSize"); } }
        public string StartSessionButtonsFontStyle { get => _startSessionButtonsFontStyle; set { _startSessionButtonsFontStyle = value; this.NotifyPropertyChanged("StartSessionButtonsFontStyle"); } }

        // Sharing Buttons
        public string SharingButtonsFontFamily { get => _sharingButtonsFontFamily; set { _sharingButtonsFontFamily = value; this.NotifyPropertyChanged("SharingButtonsFontFamily"); } }
        /// <summary>
        /// This has the same storage rules as the start-session font size: whatever is assigned is
        /// kept and notified.
        /// </summary>
        public double SharingButtonsFontSize { get => _sharingButtonsFontSize; set { _sharingButtonsFontSize = value; this.NotifyPropertyChanged("SharingButtonsFontSize"); } }
        public string SharingButtonsFontStyle { get => _sharingButtonsFontStyle; set { _sharingButtonsFontStyle = value; this.NotifyPropertyChanged("SharingButtonsFontStyle"); } }
        // Other Text elements.  Text must follow convention of Text = attribute name
        public string TextPrint { get => _textPrint; set { _textPrint = value; this.NotifyPropertyChanged("TextPrint"); } }
        public string TextEmail { get => _textEmail; set { _textEmail = value; this.NotifyPropertyChanged("TextEmail"); } }
        public string TextEnterEmail { get => _textEnterEmail; set { _textEnterEmail = value; this.NotifyPropertyChanged("TextEnterEmail"); } }
        public string TextSendEmail { get => _textSendEmail; set { _textSendEmail = value; this.NotifyPropertyChanged("TextSendEmail"); } }
        public string TextHowManyCopies { get => _textHowManyCopies; set { _textHowManyCopies = value; this.NotifyPropertyChanged("TextHowManyCopies"); } }
        public string TextCopies { get => _textCopies; set { _textCopies = value; this.NotifyPropertyChanged("TextCopies"); } }
        public string TextScanWithYourMobilePhone { get => _textScanWithYourMobilePhone; set { _textScanWithYourMobilePhone = value; this.NotifyPropertyChanged("TextScanWithYourMobilePhone"); } }
        public string TextConnectToWifi { get => _textConnectToWifi; set { _textConnectToWifi = value; this.NotifyPropertyChanged("TextConnectToWifi"); } }
        public string TextDeleteButtonOnDigitalProps { get => _textDeleteButtonOnDigitalProps; set { _textDeleteButtonOnDigitalProps = value; this.NotifyPropertyChanged("TextDeleteButtonOnDigitalProps"); } }
        public string TextNextButtonOnDigitalProps { get => _textNextButtonOnDigitalProps; set { _textNextButtonOnDigitalProps = value; this.NotifyPropertyChanged("TextNextButtonOnDigitalProps"); } }
        public string TextNextButtonOnTemplateSelection { get => _textNextButtonOnTemplateSelection; set { _textNextButtonOnTemplateSelection = value; this.NotifyPropertyChanged("TextNextButtonOnTemplateSelection"); } }
        public string TextNextButtonOnChooseAnEffect { get => _textNextButtonOnChooseAnEffect; set { _textNextButtonOnChooseAnEffect = value; this.NotifyPropertyChanged("TextNextButtonOnChooseAnEffect"); } }
        public string TextRecording { get => _textRecording; set { _textRecording = value; this.NotifyPropertyChanged("TextRecording"); } }
        public string TextDownloading { get => _textDownloading; set { _textDownloading = value; this.NotifyPropertyChanged("TextDownloading"); } }
        public string TextConnectingToGoPro { get => _textConnectingToGoPro; set { _textConnectingToGoPro = value; this.NotifyPropertyChanged("TextConnectingToGoPro"); } }
        public string TextProcessing { get => _textProcessing; set { _textProcessing = value; this.NotifyPropertyChanged("TextProcessing"); } }
        public string TextEnterPhoneNumber { get => _textEnterPhoneNumber; set { _textEnterPhoneNumber = value; this.NotifyPropertyChanged("TextEnterPhoneNumber"); } }
        public string TextSendSMS { get => _textSendSMS; set { _textSendSMS = value; this.NotifyPropertyChanged("TextSendSMS"); } }
        public string TextSendWhatsApp { get => _textSendWhatsApp; set { _textSendWhatsApp = value; this.NotifyPropertyChanged("TextSendWhatsApp"); } }
        public string TextSms { get => _textSms; set { _textSms = value; this.NotifyPropertyChanged("TextSms"); } }
        public string TextWhatsApp { get => _textWhatsApp; set { _textWhatsApp = value; this.NotifyPropertyChanged("TextWhatsApp"); } }
        /// <summary>
        /// Only this text setter replaces null, turning it into "Twitter". An empty string is kept
        /// as empty. Because the fallback runs only in the setter, a fresh object still returns
        /// null here until something assigns a value.
        /// </summary>
        public string TextTwitter { get => _textTwitter; set { _textTwitter = value ?? "Twitter"; this.NotifyPropertyChanged("TextTwitter"); } }
        public string TextScanQR { get => _textScanQR; set { _textScanQR = value; this.NotifyPropertyChanged("TextScanQR"); } }
        public string TextDisclaimerHeader { get => _textDisclaimerHeader; set { _textDisclaimerHeader = value; this.NotifyPropertyChanged("TextDisclaimerHeader"); } }
        public string TextDone { get => _textDone; set { _textDone = value; this.NotifyPropertyChanged("TextDone"); } }
        public string TextFinish { get => _textFinish; set { _textFinish = value; this.NotifyPropertyChanged("TextFinish"); } }
        public string TextLock { get => _textLock; set { _textLock = value; this.NotifyPropertyChanged("TextLock"); } }
        public string TextChooseBackground { get => _textChooseBackground; set { _textChooseBackground = value; this.NotifyPropertyChanged("TextChooseBackground"); } }
        public string TextSelectAnEffect { get => _TextSelectAnEffect; set { _TextSelectAnEffect = value; this.NotifyPropertyChanged("TextSelectAnEffect"); } }
        /// <summary>
        /// This name starts with a lowercase letter, and the notification string matches that
        /// spelling exactly. Serialized element names follow the property name, so changing its
        /// case changes the stored key.
        /// </summary>
        public string textAutoFocus { get => _textAutoFocus; set { _textAutoFocus = value; this.NotifyPropertyChanged("textAutoFocus"); } }
        /// <summary>
        /// As with textAutoFocus, the lowercase spelling is what listeners and serialized output
        /// see, while the WhatsApp counterpart is capitalized.
        /// </summary>
        public string textSmsQueued { get => _textSmsQueued; set { _textSmsQueued = value; this.NotifyPropertyChanged("textSmsQueued"); } }
        public string TextWhatsAppQueued { get => _textWhatsAppQueued; set { _textWhatsAppQueued = value; this.NotifyPropertyChanged("TextWhatsAppQueued"); } }
        /// <summary>
        /// This is the third lowercase name. Keep the notification string and the property name
        /// identical if either is edited.
        /// </summary>
        public string textEmailQueued { get => _textEmailQueued; set { _textEmailQueued = value; this.NotifyPropertyChanged("textEmailQueued"); } }
        public string TextProcessingVideo { get => _textProcessingVideo; set { _textProcessingVideo = value; this.NotifyPropertyChanged("TextProcessingVideo"); } }
        public string TextPhoto { get => _textPhoto; set { _textPhoto = value; this.NotifyPropertyChanged("TextPhoto"); } }
        public string TextPhotos { get => _textPhotos; set { _textPhotos = value; this.NotifyPropertyChanged("TextPhotos"); } }
        public string TextBoomerang { get => _textBoomerang; set { _textBoomerang = value; this.NotifyPropertyChanged("TextBoomerang"); } }
        public string TextSlowMoOr360 { get => _textSlowMoOr360; set { _textSlowMoOr360 = value; this.NotifyPropertyChanged("TextSlowMoOr360"); } }
        /// <summary>
        /// Each media-type label is stored exactly as assigned. Null is not replaced with a
        /// default, unlike TextTwitter.
        /// </summary>
        public string TextGIF { get => _textGIF; set { _textGIF = value; this.NotifyPropertyChanged("TextGIF"); } }
        public string TextPrintOnly { get => _TextPrintOnly; set { _TextPrintOnly = value; this.NotifyPropertyChanged("TextPrintOnly"); } }
        public string TextPrintAndGIF { get => _textPrintAndGIF; set { _textPrintAndGIF = value; this.NotifyPropertyChanged("TextPrintAndGIF"); } }
        public string TextVideo { get => _textVideo; set { _textVideo = value; this.NotifyPropertyChanged("TextVideo"); } }
        /// <summary>
        /// Its backing field is declared later than its neighbours' fields, but it behaves like
        /// every other text property: store the value, then notify.
        /// </summary>
        public string TextNext { get => _textNext; set { _textNext = value; this.NotifyPropertyChanged("TextNext"); } }
        public string TextThankYou { get => _textThankYou; set { _textThankYou = value; this.NotifyPropertyChanged("TextThankYou"); } }
        public string TextPleaseScanTheQRCodeAgain { get => _textPleaseScanTheQRCodeAgain; set { _textPleaseScanTheQRCodeAgain = value; this.NotifyPropertyChanged("TextPleaseScanTheQRCodeAgain"); } }
        public string TextAnotherDeviceHasStartedASession { get => _textAnotherDeviceHasStartedASession; set { _textAnotherDeviceHasStartedASession = value; this.NotifyPropertyChanged("TextAnotherDeviceHasStartedASession"); } }
        public string TextSkipButton { get => _textSkipButton; set { _textSkipButton = value; this.NotifyPropertyChanged("TextSkipButton"); } }
        public string TextContinueOnBooth { get => _textContinueOnBooth; set { _textContinueOnBooth = value; this.NotifyPropertyChanged("TextContinueOnBooth"); } }
        /// <summary>
        /// The survey button texts start as null on a new object and keep null if it is assigned,
        /// so any default wording must be supplied by whoever sets them.
        /// </summary>
        public string TextNextButtonOnSurvey { get => _textNextButtonOnSurvey; set { _textNextButtonOnSurvey = value; this.NotifyPropertyChanged("TextNextButtonOnSurvey"); } }
        public string TextFinishButtonOnSurvey { get => _textFinishButtonOnSurvey; set { _textFinishButtonOnSurvey = value; this.NotifyPropertyChanged("TextFinishButtonOnSurvey"); } }
    }
}
