/*
 * Holds the application-wide settings as one lazily loaded object, guarded by a lock, and stored
 * as JSON in a folder under the user's application data directory. Load reads the current file and
 * copies an older file into place when the current one is missing. If the file is truncated or
 * cannot be parsed, Load tries a .backup file and then plain defaults, then patches missing values
 * and saves; Save writes the whole object back under the same lock. Most setters raise change
 * notifications for bound UI. Derived values such as ConnectToWifiQrCode and EventName, and the
 * subscription and token state kept only in memory, build on the stored properties, and the class
 * also checks folder and password choices made on settings screens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using Helpers.Localization;
using log4net;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Timer = System.Timers.Timer;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using NanoidDotNet;

namespace Helpers.Classes
{
    /// <summary>
    /// Setters report changes through NotifyPropertyChanged from BaseFieldClass. Newtonsoft writes
    /// every public readable property not marked JsonIgnore, so a new public property also becomes
    /// a key in the settings file. The constructor runs Init, so a deserialized object starts from
    /// those defaults and the file only overrides the keys it contains.
    /// </summary>
    public class AppSettings : BaseFieldClass
    {
        #region Fields

        /// <summary>
        /// Used both by the password generator in Load and by IsBoothApiPasswordValid. The
        /// validation message used for a wrong length is a fixed text resource, so that text does
        /// not follow this value if it changes.
        /// </summary>
        public const int BoothApiPasswordLength = 16;

        /// <summary>
        /// Filled on the first read of Instance and replaced by ReloadLatestFromDisk; null until
        /// then.
        /// </summary>
        private static AppSettings _instance;
        /// <summary>
        /// Static, so Load can log before any instance exists.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by Instance, Load and Save, so reading and writing the file never overlap within
        /// the process. Instance calls Load while holding it, and this works only because C# locks
        /// are reentrant on the same thread.
        /// </summary>
        private static readonly object Locker = new object();

        private bool _hasGoProCameraBeenPaired;
        private string _boothApiPassword;
        private bool _calculateAndShowFpsOnScreen;
        private string _pathSecondCopyFinalPrints;
        private bool _canonAutoExposure;
        private bool _canonDelay;
        private string _printerName;
        private string _printerName2;
        private bool _printAutoRotate;
        private bool _printToBothPrinters;
        /// <summary>
        /// Percentage, set to 100 by Init.
        /// </summary>
        private int _printScale;
        private int _printMarginTop;
        private int _printMarginLeft;
        private int _print2Scale;
        private int _print2MarginTop;
        private int _print2MarginLeft;
        /// <summary>
        /// One-shot migration markers. They are saved with the other settings so each migration
        /// runs only until its flag is set.
        /// </summary>
        private bool _haveTemplatesBeenMigratedToVersion38;
        private bool _haveFirst50EventsBeenMigratedToVersion80;
        private bool _hasEventIdBeenSetInFileItems;
        private bool _hasFirstSyncQueueBeenProcessed;
        private string _languageId;
        private bool _hasLanguageBeenSet;
        private LockScreenSettings _lockScreenSettings;
        private bool _isApplyDifferentSettingsForVideoAndCountdownEnabled;
        private DslrCameraSettings _dslrCameraSettingsForVideo;
        private DslrCameraSettings _dslrCameraSettingsForPhoto;
        private int _webserverPort;
        private string _smsCountryCode;
        private string _smsFromNumber;
        private string _smsTwilioSid;
        private string _smsTwilioToken;
        private bool _isLinkQRCodeToLocalComputerEnabled;
        
        /// <summary>
        /// These three values are the valid contents of QrCodeWifiNetworkEncryptionIndex.
        /// ConnectToWifiQrCode maps 0 to an empty type and 2 to WEP, and maps 1 or any other number
        /// to WPA.
        /// </summary>
        [JsonIgnore]
        public const int QrCodeWifiNetworkEncryptionNone = 0;
        [JsonIgnore]
        public const int QrCodeWifiNetworkEncryptionWPAWPA2WPA3 = 1;
        [JsonIgnore]
        public const int QrCodeWifiNetworkEncryptionWEP = 2;

        private string _qrCodeWifiNetworkName;
        private string _qrCodeWifiNetworkPassword;
        private int _qrCodeWifiNetworkEncryptionIndex;
        private double _motionDetectionSensitivity;
        /// <summary>
        /// Values stored in SmsService. Load picks one of them for a file whose service has never
        /// been configured.
        /// </summary>
        public const int SmsServiceTwilio = 0;
        public const int SmsServiceDslrBooth = 1; 
        private string _eventId;
        private string _albumName;
        private string _mqttId;
        private string _registrationEmail;
        private string _registrationSerial;
        private string _securityPin;
        private string _clientId;
        private bool _hardwareAcceleration;
        private string _imagesPath;
        private string _userTemplatesPath;
        private bool _WelcomeScreen;
        private bool _useBaseIdVersion2;
        private bool _areGoProCamerasEnabled;
        private bool _enableWebcam;
        private int _webcamResolution;
        private string _selectedGoProCameraId;
        private string _selectedWebcamVideoInputId;
        private string _selectedWebcamAudioInputId;
        private bool _isLamaBotNotConnectedDebugModeEnabled;
        
        public const int VideoTypeLandscape = 1;
        public const int VideoTypePortrait = 2;
        public const int VideoTypeSquare = 3;

        /// <summary>
        /// Marked JsonIgnore while the public property below is not, so the value behind
        /// LastLoginToDradeZaResult is still written to the file through that property.
        /// </summary>
        [JsonIgnore]
        private LoginToDradeZaResult _lastLoginToDradeZaResult;

        [JsonIgnore]
        private ValidateSubscriptionResult _lastValidateSubscriptionResult;

        /// <summary>
        /// Kept in memory only, so after each start both expiry times are null until a successful
        /// validation sets them. HaveTokensExpired and HasRefreshTokenExpired then compare against
        /// null, and that lifted comparison yields false.
        /// </summary>
        [JsonIgnore]
        private DateTime? _tokenExpirationDateTime;

        [JsonIgnore]
        private DateTime? _refreshTokenExpirationDateTime;
        /// <summary>
        /// Null means the version has not been read yet; GetApplicationVersion fills it once per
        /// object.
        /// </summary>
        [JsonIgnore]
        private string _applicationVersion = null;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// The first read loads from disk under Locker; later reads return the cached object. It is
        /// marked JsonIgnore so serializing any instance does not recurse into the singleton.
        /// </summary>
        [JsonIgnore]
        public static AppSettings Instance
        {
            get
            {
                lock (Locker)
                {
                    if (_instance != null) { return _instance; }

                    _instance = Load();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// A plain notifying property: it stores the value and raises a change event with its own
        /// name. The simple properties below follow the same pattern.
        /// </summary>
        public bool HasGoProCameraBeenPaired
        {
            get { return _hasGoProCameraBeenPaired; }
            set { _hasGoProCameraBeenPaired = value; NotifyPropertyChanged("HasGoProCameraBeenPaired"); }
        }

        public string BoothApiPassword
        {
            get { return _boothApiPassword; }
            set { _boothApiPassword = value; NotifyPropertyChanged("BoothApiPassword"); }
        }

        public bool CalculateAndShowFpsOnScreen
        {
            get { return _calculateAndShowFpsOnScreen; }
            set { _calculateAndShowFpsOnScreen = value; NotifyPropertyChanged("CalculateAndShowFpsOnScreen"); }
        }
        
        public string PathSecondCopyFinalPrints  // Store the file path as a string
        {
            get { return this._pathSecondCopyFinalPrints; }
            set { this._pathSecondCopyFinalPrints = value; this.NotifyPropertyChanged("PathSecondCopyFinalPrints"); }
        }
        
        public bool CanonAutoExposure
        {
            get { return _canonAutoExposure; }
            set { _canonAutoExposure = value; NotifyPropertyChanged("CanonAutoExposure"); }
        }
        
        public bool CanonDelay
        {
            get { return _canonDelay; }
            set { _canonDelay = value; NotifyPropertyChanged("CanonDelay"); }
        }
        public string PrinterName
        {
            get { return _printerName; }
            set { _printerName = value; NotifyPropertyChanged("PrinterName"); }
        }
        
        public string PrinterName2
        {
            get { return this._printerName2; }
            set { this._printerName2 = value; NotifyPropertyChanged("PrinterName2"); }
        }
        
        public bool PrintAutoRotate
        {
            get { return _printAutoRotate; }
            set { _printAutoRotate = value; NotifyPropertyChanged("PrintAutoRotate"); }
        }

        public bool PrintToBothPrinters
        {
            get { return _printToBothPrinters; }
            set { _printToBothPrinters = value; NotifyPropertyChanged("PrintToBothPrinters"); }
        }

        public int PrintScale  // Percentage
        {
            get { return this._printScale; }
            set { this._printScale = value;  NotifyPropertyChanged("PrintScale"); }
        }
        
        public int PrintMarginTop
        {
            get { return this._printMarginTop; }
            set { this._printMarginTop = value; NotifyPropertyChanged("PrintMarginTop"); }
        }
        
        public int PrintMarginLeft
        {
            get { return this._printMarginLeft; }
            set { this._printMarginLeft = value; NotifyPropertyChanged("PrintMarginLeft"); }
        }
        
        public int Print2Scale  // Percentage
        {
            get { return this._print2Scale; }
            set { this._print2Scale = value; NotifyPropertyChanged("Print2Scale"); }
        }

        public int Print2MarginTop
        {
            get { return this._print2MarginTop; }
            set { this._print2MarginTop = value; NotifyPropertyChanged("Print2MarginTop"); }
        }

        public int Print2MarginLeft
        {
            get { return this._print2MarginLeft; }
            set { this._print2MarginLeft = value; NotifyPropertyChanged("Print2MarginLeft"); }
        }

        /// <summary>
        /// An auto-property, so unlike most settings it raises no change notification. The same
        /// holds for the other auto-properties in this class.
        /// </summary>
        public bool HavePlatformPropertiesBeenCopiedFromSettings { get; set; }

        public bool HaveTemplatesBeenMigratedToVersion38
        {
            get { return _haveTemplatesBeenMigratedToVersion38; }
            set { _haveTemplatesBeenMigratedToVersion38 = value; NotifyPropertyChanged("HaveTemplatesBeenMigratedToVersion38"); }
        }

        public bool HaveFirst50EventsBeenMigratedToVersion80
        {
            get { return _haveFirst50EventsBeenMigratedToVersion80; }
            set { _haveFirst50EventsBeenMigratedToVersion80 = value; NotifyPropertyChanged("HaveFirst50EventsBeenMigratedToVersion80"); }
        }
        
        public bool HasEventIdBeenSetInFileItems
        {
            get { return _hasEventIdBeenSetInFileItems; }
            set { _hasEventIdBeenSetInFileItems = value; NotifyPropertyChanged("HasEventIdBeenSetInFileItems"); }
        }

        public bool IsUserAssetsMovementPending { get; set; }

        public bool HasFirstSyncQueueBeenProcessed
        {
            get { return _hasFirstSyncQueueBeenProcessed; }
            set { _hasFirstSyncQueueBeenProcessed = value; NotifyPropertyChanged("HasFirstSyncQueueBeenProcessed"); }
        }

        public string LastSyncUserId { get; set; }

        public string LastSyncFederatedUserId { get; set; }

        /// <summary>
        /// The setter also pushes the value into InternationalizationHelper. Because Init and
        /// deserialization both go through this setter, constructing or loading settings changes
        /// the active language as a side effect, and ChangeLanguage relies on this before it
        /// reloads text.
        /// </summary>
        public string LanguageId
        {
            get { return _languageId; }
            set { _languageId = value; InternationalizationHelper.LanguageId = value; NotifyPropertyChanged("LanguageId"); }
        }

        public bool HasLanguageBeenSet
        {
            get { return _hasLanguageBeenSet; }
            set { _hasLanguageBeenSet = value; NotifyPropertyChanged("HasLanguageBeenSet"); }
        }

        /// <summary>
        /// Init creates a default instance, but a file that holds an explicit null still sets null
        /// here. Load checks for that case and rebuilds the object.
        /// </summary>
        public LockScreenSettings LockScreenSettings
        {
            get { return _lockScreenSettings; }
            set { _lockScreenSettings = value; NotifyPropertyChanged("LockScreenSettings"); }
        }

        public bool IsApplyDifferentSettingsForVideoAndCountdownEnabled
        {
            get { return _isApplyDifferentSettingsForVideoAndCountdownEnabled; }
            set { _isApplyDifferentSettingsForVideoAndCountdownEnabled = value; NotifyPropertyChanged("IsApplyDifferentSettingsForVideoAndCountdownEnabled"); }
        }

        /// <summary>
        /// Init gives each camera-settings property a new object. With the Replace creation
        /// handling used by Load, the object from the file replaces it instead of being merged into
        /// it.
        /// </summary>
        public DslrCameraSettings DslrCameraSettingsForVideo
        {
            get { return this._dslrCameraSettingsForVideo; }
            set { this._dslrCameraSettingsForVideo = value; this.NotifyPropertyChanged("DslrCameraSettingsForVideo"); }
        }

        public DslrCameraSettings DslrCameraSettingsForPhoto
        {
            get { return this._dslrCameraSettingsForPhoto; }
            set { this._dslrCameraSettingsForPhoto = value; this.NotifyPropertyChanged("DslrCameraSettingsForPhoto"); }
        }

        /// <summary>
        /// Defaults to 1500 through Init.
        /// </summary>
        public int WebserverPort
        {
            get { return _webserverPort; }
            set { _webserverPort = value; NotifyPropertyChanged("WebserverPort"); }
        }

        public string SmsCountryCode
        {
            get { return _smsCountryCode; }
            set { _smsCountryCode = value; NotifyPropertyChanged("SmsCountryCode"); }
        }

        public string SmsFromNumber
        {
            get { return _smsFromNumber; }
            set { _smsFromNumber = value; NotifyPropertyChanged("SmsFromNumber"); }
        }

        public string SmsTwilioSid
        {
            get { return _smsTwilioSid; }
            set { _smsTwilioSid = value; NotifyPropertyChanged("SmsTwilioSid"); }
        }

        /// <summary>
        /// Load treats a nonempty SID together with a nonempty token as a sign that this service
        /// was in use before SmsService existed.
        /// </summary>
        public string SmsTwilioToken
        {
            get { return _smsTwilioToken; }
            set { _smsTwilioToken = value; NotifyPropertyChanged("SmsTwilioToken"); }
        }

        public bool IsLinkQRCodeToLocalComputerEnabled
        {
            get { return _isLinkQRCodeToLocalComputerEnabled; }
            set { _isLinkQRCodeToLocalComputerEnabled = value; NotifyPropertyChanged("IsLinkQRCodeToLocalComputerEnabled"); }
        }

        /// <summary>
        /// Builds the WIFI: payload from the three QR properties. For example, with name Booth,
        /// password abc and index 1 it gives "WIFI:T:WPA;S:Booth;P:abc;;", and with index 0 it
        /// gives "WIFI:T:;S:Booth;P:abc;;". It has only a getter and is not marked JsonIgnore, so
        /// Save writes it to the file, but nothing reads it back.
        /// </summary>
        public string ConnectToWifiQrCode
        {
            get
            {
                string encryptionType;

                switch (QrCodeWifiNetworkEncryptionIndex)
                {
                    case AppSettings.QrCodeWifiNetworkEncryptionNone:
                        encryptionType = string.Empty;
                        break;
                    case AppSettings.QrCodeWifiNetworkEncryptionWEP:
                        encryptionType = "WEP";
                        break;
                    case AppSettings.QrCodeWifiNetworkEncryptionWPAWPA2WPA3:
                    // An index outside the three constants falls through to WPA instead of
                    // failing.
                    default:
                        encryptionType = "WPA";
                        break;
                }

                return $"WIFI:T:{encryptionType};S:{QrCodeWifiNetworkName};P:{QrCodeWifiNetworkPassword};;";
            }
        }

        /// <summary>
        /// The setter also announces ConnectToWifiQrCode, because that computed property has no
        /// setter of its own that could raise the event.
        /// </summary>
        public string QrCodeWifiNetworkName
        {
            get { return _qrCodeWifiNetworkName; }
            set
            {
                _qrCodeWifiNetworkName = value; NotifyPropertyChanged("QrCodeWifiNetworkName");
                NotifyPropertyChanged("ConnectToWifiQrCode");
            }
        }

        /// <summary>
        /// The setter announces ConnectToWifiQrCode for the same reason as the network name.
        /// </summary>
        public string QrCodeWifiNetworkPassword
        {
            get { return _qrCodeWifiNetworkPassword; }
            set
            {
                _qrCodeWifiNetworkPassword = value; NotifyPropertyChanged("QrCodeWifiNetworkPassword");
                NotifyPropertyChanged("ConnectToWifiQrCode");
            }
        }

        /// <summary>
        /// True for every index other than None, including out-of-range values, which matches the
        /// WPA fallback in ConnectToWifiQrCode.
        /// </summary>
        [JsonIgnore]
        public bool IsQrCodeWifiNetworkPasswordRequired { get { return QrCodeWifiNetworkEncryptionIndex != QrCodeWifiNetworkEncryptionNone; } }

        /// <summary>
        /// Both computed properties depend on this index, so the setter raises three notifications.
        /// </summary>
        public int QrCodeWifiNetworkEncryptionIndex
        {
            get { return _qrCodeWifiNetworkEncryptionIndex; }
            set
            {
                _qrCodeWifiNetworkEncryptionIndex = value; NotifyPropertyChanged("QrCodeWifiNetworkEncryptionIndex");
                NotifyPropertyChanged("IsQrCodeWifiNetworkPasswordRequired");
                NotifyPropertyChanged("ConnectToWifiQrCode");
            }
        }

        public double MotionDetectionSensitivity
        {
            get { return _motionDetectionSensitivity; }
            set { _motionDetectionSensitivity = value; NotifyPropertyChanged("MotionDetectionSensitivity"); }
        }

        /// <summary>
        /// Marked JsonIgnore, so it is kept only for the current run.
        /// </summary>
        [JsonIgnore]
        public string DradezaCredentialEmail { get; set; }
        
        /// <summary>
        /// Load sets this once, the first time it handles a file, so the migration that picks
        /// SmsService does not repeat.
        /// </summary>
        public bool WasSmsServiceConfiguredAtLeastOnce { get; set; }

        public int SmsService { get; set; }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Sets the defaults for a new object. It runs from the constructor, so it also runs before
        /// Newtonsoft fills a deserialized instance, which makes these the values for any key
        /// missing from the file. Properties not assigned here keep their CLR defaults, such as
        /// false for PrintToBothPrinters and 0 for MotionDetectionSensitivity.
        /// </summary>
        public void Init()
        {
            ImagesPath = string.Empty;
            SecurityPin = string.Empty;
            RegistrationEmail = string.Empty;
            RegistrationSerial = string.Empty;
            MqttId = string.Empty;
            // MqttPassword is marked JsonIgnore, so after every load it is this empty string until
            // SetMqttIdAndPassword runs.
            MqttPassword = string.Empty;
            WebserverPort = 1500;
            LanguageId = InternationalizationHelper.EnglishLanguageId;
            HasLanguageBeenSet = false;
            SmsCountryCode = "1";
            HardwareAcceleration = true;
            WelcomeScreen = true;
            EnableWebcam = true;
            WebcamResolution = 8;
            // The setter would also turn null into NoSetting, so this property is never null after
            // an assignment.
            SelectedWebcamAudioInputId = AudioInputDevice.NoSetting;

            HaveTemplatesBeenMigratedToVersion38 = false;
            UserTemplatesPath = AppDirectories.UserTemplates;
            HasFirstSyncQueueBeenProcessed = false;

            // Gives new objects a lock-screen object. Load separately handles a file that stores
            // null for it.
            LockScreenSettings = new LockScreenSettings();

            this.DslrCameraSettingsForPhoto = new DslrCameraSettings();
            this.DslrCameraSettingsForVideo = new DslrCameraSettings();

            this.CanonAutoExposure = true;
            this.CanonDelay = false;
            this.PrinterName = string.Empty;
            this.PrinterName2 = string.Empty;
            this.PrintAutoRotate = true;
            this.PrintScale = 100;
            this.PrintMarginLeft = 0;
            this.PrintMarginTop = 0;
            this.Print2Scale = 100;
            this.Print2MarginLeft = 0;
            this.Print2MarginTop = 0;
            this.PathSecondCopyFinalPrints = String.Empty;

            QrCodeWifiNetworkName = string.Empty;
            QrCodeWifiNetworkPassword = string.Empty;
            QrCodeWifiNetworkEncryptionIndex = QrCodeWifiNetworkEncryptionWPAWPA2WPA3;

            // This property is set to true so when the user disables and enables watermark the daily number and daily serial number do not
            // start counting from 1.
            UseBaseIdVersion2 = true;
        }

        /// <summary>
        /// Newtonsoft uses this parameterless constructor when it deserializes, so Init runs for
        /// every loaded object too.
        /// </summary>
        public AppSettings()
        {
            Init();
        }

        /// <summary>
        /// The order matters. LanguageId is set first so InternationalizationHelper has the new id,
        /// then the choice is saved, then each of these four text holders reloads its strings and
        /// notifies bindings. Text holders not listed here keep their previous language.
        /// </summary>
        public void ChangeLanguage(string newLanguageId)
        {
            LanguageId = newLanguageId;
            Save();

            GlobalText.Instance.Reload();
            GlobalText.Instance.NotifyPropertyChanges();

            TemplateEditorText.Instance.Reload();
            TemplateEditorText.Instance.NotifyPropertyChanges();

            ScreenEditorText.Instance.Reload();
            ScreenEditorText.Instance.NotifyPropertyChanges();

            GreenScreenText.Instance.Reload();
            GreenScreenText.Instance.NotifyPropertyChanges();
        }

        /// <summary>
        /// Replaces the cached instance; the locking happens inside Load. Any object that still
        /// holds the previous instance, including the one this method is called on, does not see
        /// the reloaded values, so callers must read Instance again.
        /// </summary>
        public void ReloadLatestFromDisk()
        {
            _instance = Load();
        }

        public DateTime? WmPointerExceptionDate { get; set; }

        /// <summary>
        /// The setter also announces EventName and EventMediaDirectoryName, because both are
        /// derived from this id.
        /// </summary>
        public string EventId
        {
            get { return _eventId; }
            set { _eventId = value; NotifyPropertyChanged("EventId"); NotifyPropertyChanged("EventName"); NotifyPropertyChanged("EventMediaDirectoryName"); }
        }

        /// <summary>
        /// Resolves a display name for EventId. It returns null and logs an error when EventId is
        /// empty or no settings file exists for it. When the in-memory Settings.Instance is the
        /// same event and has a name, it returns that name without reading the disk.
        /// </summary>
        [JsonIgnore]
        public string EventName
        {
            get
            {
                if (string.IsNullOrEmpty(this.EventId))
                {
                    Log.Error("EventId is null. It is necessary to have an EventId value in AppSettings.");
                    return null;
                }

                // This shortcut applies only when Settings.Instance is the same event; otherwise
                // another event's name would be returned.
                if (Settings.Instance != null && !string.IsNullOrEmpty(Settings.Instance.Name) && Settings.Instance.Id == this.EventId)
                {
                    return Settings.Instance.Name;
                }

                var settingsFullPath = Settings.GetSettingsFullPathForEventId(this.EventId);

                if (string.IsNullOrEmpty(settingsFullPath))
                {
                    Log.Error("Cannot find settings full path for eventId: " + this.EventId);
                    return null;
                }

                var settingsFileName = Path.GetFileName(settingsFullPath);

                // A file name containing "~" has the event name parsed from the name itself; any
                // other name needs the file to be opened and read.
                if (!settingsFileName.Contains("~"))
                {
                    return Settings.GetEventNameFromFile(settingsFullPath);
                }

                return Settings.GetEventNameFromSettingsFileName(settingsFileName);
            }
        }
        
        /// <summary>
        /// Prefers the media directory name of the in-memory Settings when that is the current
        /// event. Otherwise it falls back to EventName, so it returns null in the same cases.
        /// </summary>
        [JsonIgnore]
        public string EventMediaDirectoryName
        {
            get
            {
                if (Settings.Instance != null && !string.IsNullOrEmpty(Settings.Instance.MediaDirectoryName) && Settings.Instance.Id == this.EventId)
                {
                    return Settings.Instance.MediaDirectoryName;
                }

                return this.EventName;
            }
        }

        /// <summary>
        /// Null and empty values become "", and every other value passes through
        /// DirectoryUtility.GetSafeFilename. Deserialization also uses this setter, so a value read
        /// from the file is cleaned again on load.
        /// </summary>
        public string AlbumName
        {
            get { return _albumName; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = DirectoryUtility.GetSafeFilename(value);
                }
                else
                {
                    value = string.Empty;
                }

                _albumName = value;
                NotifyPropertyChanged("AlbumName");
            }
        }

        public string MqttId
        {
            get { return _mqttId; }
            set { _mqttId = value; NotifyPropertyChanged("MqttId"); }
        }

        /// <summary>
        /// Marked JsonIgnore, so only the MQTT id is written to the file.
        /// </summary>
        [JsonIgnore]
        public string MqttPassword { get; set; }

        public string RegistrationEmail
        {
            get { return _registrationEmail; }
            set { _registrationEmail = value; NotifyPropertyChanged("RegistrationEmail"); }
        }

        /// <summary>
        /// Shows the first five characters and replaces the rest with bullets; for example,
        /// ABCDEFGH becomes ABCDE•••. Null, empty, or values of five characters or fewer are
        /// returned unchanged.
        /// </summary>
        [JsonIgnore]
        public string MaskedRegistrationSerial
        {
            get
            {
                if (!string.IsNullOrEmpty(this.RegistrationSerial) && this.RegistrationSerial.Length > 5)
                {
                    return this.RegistrationSerial.Substring(0,5)+ new string('•', this.RegistrationSerial.Length - 5);
                }

                return this.RegistrationSerial;
            }
        }
        
        public string RegistrationSerial
        {
            get { return _registrationSerial; }
            set { _registrationSerial = value; NotifyPropertyChanged("RegistrationSerial"); }
        }

        public string SecurityPin
        {
            get { return _securityPin; }
            set { _securityPin = value; NotifyPropertyChanged("SecurityPin"); }
        }

        /// <summary>
        /// Generates a new GUID on the first read when the stored value is empty. Save reads this
        /// getter while serializing, so a generated id is persisted by the next Save. The setter
        /// stores the value without any notification.
        /// </summary>
        public string ClientId
        {
            get
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    _clientId = System.Guid.NewGuid().ToString();
                }

                return _clientId;
            }

            set
            {
                _clientId = value;
            }
        }

        public bool HardwareAcceleration
        {
            get { return _hardwareAcceleration; }
            set { _hardwareAcceleration = value; NotifyPropertyChanged("HardwareAcceleration"); }
        }

        public int APUWarningCount { get; set; }

        public int FirewallWarningCount { get; set; }

        /// <summary>
        /// Init leaves this empty. IsImagesPathValid checks a candidate folder but does not assign
        /// it here.
        /// </summary>
        public string ImagesPath
        {
            get { return _imagesPath; }
            set { _imagesPath = value; NotifyPropertyChanged("ImagesPath"); }
        }

        public string UserTemplatesPath
        {
            get { return _userTemplatesPath; }
            set { _userTemplatesPath = value; NotifyPropertyChanged("UserTemplatesPath"); }
        }

        public bool WelcomeScreen
        {
            get { return _WelcomeScreen; }
            set { _WelcomeScreen = value; NotifyPropertyChanged("WelcomeScreen"); }
        }

        /// <summary>
        /// Uses Base Id version 2, which calculates the daily and daily serial numbers based on the image date and stores the
        /// information in the Settings.
        /// </summary>
        public bool UseBaseIdVersion2
        {
            get { return _useBaseIdVersion2; }
            set { _useBaseIdVersion2 = value; NotifyPropertyChanged("UseBaseIdVersion2"); }
        }

        public long MainLogTimeStamp { get; set; }

        public long CopilotLogTimeStamp { get; set; }

        public long SharingLogTimeStamp { get; set; }

        public long DatabaseLogTimeStamp { get; set; }

        public long SynchronizationLogTimeStamp { get; set; }

        public VideoInfo LastProcessedVideoInfo { get; set; }

        public bool AreGoProCamerasEnabled
        {
            get { return _areGoProCamerasEnabled; }
            set { _areGoProCamerasEnabled = value; NotifyPropertyChanged("AreGoProCamerasEnabled"); }
        }

        public bool DoNotDisableWindowsKey { get; set; }

        public bool EnableWebcam
        {
            get { return _enableWebcam; }
            set { _enableWebcam = value; NotifyPropertyChanged("EnableWebcam"); }
        }

        public int WebcamResolution
        {
            get { return _webcamResolution; }
            set { _webcamResolution = value; NotifyPropertyChanged("WebcamResolution"); }
        }

        public string SelectedGoProCameraId
        {
            get { return _selectedGoProCameraId; }
            set { _selectedGoProCameraId = value; NotifyPropertyChanged("SelectedGoProCameraId"); }
        }

        public string SelectedWebcamVideoInputId
        {
            get { return _selectedWebcamVideoInputId; }
            set { _selectedWebcamVideoInputId = value; NotifyPropertyChanged("SelectedWebcamVideoInputId"); }
        }

        /// <summary>
        /// Maps null to AudioInputDevice.NoSetting, which also covers a null value read from the
        /// file.
        /// </summary>
        public string SelectedWebcamAudioInputId
        {
            get { return _selectedWebcamAudioInputId; }
            set
            {
                if (value == null)
                {
                    _selectedWebcamAudioInputId = AudioInputDevice.NoSetting;
                }
                else
                {
                    _selectedWebcamAudioInputId = value;
                }

                NotifyPropertyChanged("SelectedWebcamAudioInputId");
            }
        }

        public int LastSingleWidth { get; set; }
        
        public int LastSingleHeight { get; set; }

        /// <summary>
        /// Stores the value without raising a change notification.
        /// </summary>
        public bool IsLamaBotNotConnectedDebugModeEnabled { get { return _isLamaBotNotConnectedDebugModeEnabled; } set { _isLamaBotNotConnectedDebugModeEnabled = value; } }

        public bool IsStabilizeVideoTestEnabled { get; set; }

        public bool SimulateSlowLastPhotoProcessingForTesting { get; set; }

        public string TestVideoFullPath { get; set; }

        public string TestVideoCacheTempFolder { get; set; }

        public int TestVideoCacheType { get; set; }

        public LoginToDradeZaResult LastLoginToDradeZaResult { get { return _lastLoginToDradeZaResult; } set { _lastLoginToDradeZaResult = value; } }
        
        /// <summary>
        /// Kept in memory only, like the other JsonIgnore results below.
        /// </summary>
        [JsonIgnore]
        public GetUploadCredentialsForBackblazeB2Result LastGetUploadCredentialsForBackblazeB2Result { get; set; }

        /// <summary>
        /// The setter is private; only the LastValidateSubscriptionResult setter updates it.
        /// </summary>
        [JsonIgnore]
        public DateTime? LastDateTimeWithActiveSubscriptionResult { get; private set; }

        /// <summary>
        /// Null is accepted but logged. A successful result that reports a direct subscription
        /// records the current time. A successful authentication with a nonempty AppSync token
        /// restarts both token clocks: the access token through UpdateTokenExpirationDateTime and
        /// the refresh limit at now plus 89 days. An unsuccessful or null result leaves the earlier
        /// times unchanged.
        /// </summary>
        [JsonIgnore]
        public ValidateSubscriptionResult LastValidateSubscriptionResult
        {
            get
            {
                return _lastValidateSubscriptionResult;
            }
            set
            {
                if (value == null)
                {
                    Log.Warn("Setting LastValidateSubscriptionResult to null");
                }

                _lastValidateSubscriptionResult = value;

                // This property pattern matches only a non-null result whose IsSuccess is true.
                if (_lastValidateSubscriptionResult is { IsSuccess: true })
                {
                    if (_lastValidateSubscriptionResult.IsSubscriptionDirectActive)
                    {
                        this.LastDateTimeWithActiveSubscriptionResult = DateTime.Now;
                    }

                    if (_lastValidateSubscriptionResult.CognitoIsAuthenticationSuccessful && !string.IsNullOrEmpty(_lastValidateSubscriptionResult.CognitoAppSyncToken))
                    {
                        this.UpdateTokenExpirationDateTime();

                        // Force re-login every 89 days
                        this._refreshTokenExpirationDateTime = DateTime.Now.AddDays(89);
                    }
                }
            }
        }

        public bool HasVersion7MigrationCompleted { get; set; }

        /// <summary>
        /// Updates the token expiration date and time to the current time plus the expiration time of the Cognito token minus one hour.
        /// The Cognito token expiration time minus one hour is used to ensure the tokens are updated before they are 
        /// used after expiring. 
        /// </summary>
        private void UpdateTokenExpirationDateTime()
        {
            // For example, a lifetime of 7200 seconds gives now plus 3600 seconds. This requires
            // _lastValidateSubscriptionResult to be non-null, because it reads the lifetime from
            // that object.
            this._tokenExpirationDateTime = DateTime.Now.AddSeconds(_lastValidateSubscriptionResult.CognitoTokenExpirationInSeconds - (60 * 60 * 1));
        }

        /// <summary>
        /// Writes both tokens into the existing result object, so LastValidateSubscriptionResult
        /// must be non-null first. It restarts only the access-token clock, so the 89-day re-login
        /// limit still counts from the last full validation.
        /// </summary>
        public void UpdateTokens(string newAppSyncToken, string newS3Token)
        {
            UpdateTokenExpirationDateTime();
            this._lastValidateSubscriptionResult.CognitoAppSyncToken = newAppSyncToken;
            this._lastValidateSubscriptionResult.CognitoS3Token = newS3Token;
        }

        public bool HaveTokensExpired()
        {
            //
            // NOTE ABOUT THE EXPIRATION OF Cognito TOKENS
            //
            // Our Amazon Cognito region is set to the same region as our AppSync endpoint. At that region the Cognito tokens expire in
            // one hours, after one hour the refresh token contained in that tokens' JSON object has to be used to request a new token.
            // The error the first time we try to use the tokens after expiring is the following:
            //
            // Amazon.CognitoIdentity.Model.NotAuthorizedException: Token has expired.
            //
            // The second time an exception is thrown indicating the AppSync endpoint is Forbidden.

            return DateTime.Now >= this._tokenExpirationDateTime;
        }

        public bool HasRefreshTokenExpired()
        {
            // Returns false while the refresh expiry is null, which is the case until a validation
            // with a valid token has been stored.
            return DateTime.Now >= this._refreshTokenExpirationDateTime;
        }

        /// <summary>
        /// Location of the settings file used before the current one; Load copies it into the
        /// current name when that file is missing.
        /// </summary>
        public static string GetAppSettingsFileBeforeVersion38()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dslrBooth", "app_settings.json");
        }

        /// <summary>
        /// The current settings file. Load and Save both use this path.
        /// </summary>
        public static string GetAppSettingsFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dslrBooth", "app_settings_2021.json");
        }

        /// <summary>
        /// The oldest settings file. Load reads it only when neither app settings file exists, and
        /// then saves its contents to the current file.
        /// </summary>
        public static string GetOldSettingsFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dslrBooth", "settings.json");
        }

        /// <summary>
        /// Checks only the two app settings files. A machine that has only the oldest settings file
        /// therefore still counts as a first run.
        /// </summary>
        public static bool IsFirstRun()
        {
            var appSettingsFile = GetAppSettingsFile();
            var appSettingsFileBeforeVersion38 = GetAppSettingsFileBeforeVersion38();

            return !File.Exists(appSettingsFile) && !File.Exists(appSettingsFileBeforeVersion38);
        }

        /// <summary>
        /// Replace makes objects created by Init, such as the camera settings, give way to the
        /// objects in the file instead of being filled in place. The error handler skips a bad
        /// member value, leaving its Init default; for example, a text value where PrintScale
        /// expects a number keeps 100.
        /// </summary>
        internal static JsonSerializerSettings CreateLoadSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Error = (serializer, err) =>
                {
                    // An error with an empty path concerns the document root. It is left
                    // unhandled, so it throws to the caller, which treats the file as unreadable.
                    if (string.IsNullOrEmpty(err.ErrorContext.Path))
                    {
                        return;
                    }

                    Log.Warn("Ignoring an unreadable value in the settings file; keeping its default.", err.ErrorContext.Error);
                    err.ErrorContext.Handled = true;
                }
            };
        }

        /// <summary>
        /// Parses the text into a JToken only to check that it is complete, well-formed JSON; for
        /// example, a file cut off after {"A":1 fails. The result is discarded.
        /// </summary>
        internal static bool IsStructurallyCompleteJson(string json)
        {
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the settings in order of preference: the current file, which is first copied from
        /// the older file if missing; then a .backup file when the current one is unusable; then
        /// the oldest settings file; and finally fresh defaults. Afterward it applies one-time
        /// fixes, saving after each fix, and returns the object without caching it, since Instance
        /// does the caching.
        /// </summary>
        public static AppSettings Load()
        {
            lock (Locker)
            {
                var settingsFile = GetAppSettingsFile();
                bool settingsFileIsBeingCreatedForFirstTime = false;

                if (!File.Exists(settingsFile))
                {
                    var settingsFileBeforeVersion38 = GetAppSettingsFileBeforeVersion38();

                    if (File.Exists(settingsFileBeforeVersion38))
                    {
                        try
                        {
                            // A successful copy marks the file as new, so the first-run defaults
                            // below are also applied to settings carried over from the older file.
                            DirectoryUtility.CopyFile(settingsFileBeforeVersion38, settingsFile);

                            settingsFileIsBeingCreatedForFirstTime = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Cannot copy old app_settings.json file to new file app_settings_2021.json", ex);
                        }
                    }
                }

                var oldSettingsFile = GetOldSettingsFile();
                AppSettings settings = null;

                if (File.Exists(settingsFile))
                {
                    var json = File.ReadAllText(settingsFile);

                    // Because the lenient error handler skips bad members, a truncated file could
                    // otherwise load partly, with defaults for its missing tail. Requiring
                    // complete JSON first avoids that silent mix.
                    if (IsStructurallyCompleteJson(json))
                    {
                        try
                        {
                            // A file that contains only null is well-formed but deserializes to
                            // null, so it also takes the recovery path below.
                            settings = JsonConvert.DeserializeObject<AppSettings>(json, CreateLoadSerializerSettings());
                        }
                        catch (JsonException ex)
                        {
                            Log.Error("Existing setting file was found but could not be parsed.", ex);
                        }
                    }
                    else
                    {
                        Log.Error("Existing setting file was found but is truncated or not well-formed JSON; not loading it partially.");
                    }

                    // An existing file exists but could not be read or is incompletely written.
                    if (settings == null)
                    {
                        Log.Error("Existing setting file was found but could not be loaded.");

                        try
                        {
                            // Keeps a copy of the unreadable file, overwriting any earlier .bad
                            // copy, before a later Save replaces the main file.
                            File.Copy(settingsFile, settingsFile + ".bad", true);

                            string backupFile = settingsFile + ".backup";
                            if (File.Exists(backupFile))
                            {
                                string backupJson = File.ReadAllText(backupFile);
                                if (IsStructurallyCompleteJson(backupJson))
                                {
                                    Log.Error("Loading settings from backup file.");
                                    // A usable backup is saved at once over the main file. If
                                    // deserialization throws here, the outer catch logs the error
                                    // and the defaults are used instead.
                                    settings = JsonConvert.DeserializeObject<AppSettings>(backupJson, CreateLoadSerializerSettings());

                                    if (settings != null)
                                    {
                                        settings.Save();
                                    }
                                }
                                else
                                {
                                    Log.Error("Backup settings file is also truncated or not well-formed JSON; falling back to defaults.");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
                else if (File.Exists(oldSettingsFile))
                {
                    try
                    {
                        settings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(oldSettingsFile), CreateLoadSerializerSettings());
                        settings?.Save();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("error loading old settings JSON file.", ex);
                    }
                }

                // Runs when every source failed or none existed. The new object has Init defaults
                // and is flagged as first-time so the next block applies.
                if (settings == null)
                {
                    Log.Error("app settings were null, creating new settings.");
                    settings = new AppSettings();
                    settingsFileIsBeingCreatedForFirstTime = true;
                    settings.Save();
                }

                if (settingsFileIsBeingCreatedForFirstTime)
                {
                    // Forced even though Init already sets it, because settings copied from the
                    // older file may hold false.
                    settings.UseBaseIdVersion2 = true;
                    settings.SmsService = SmsServiceDslrBooth;
                    settings.WasSmsServiceConfiguredAtLeastOnce = true;
                    settings.Save();
                }
                else if (!settings.WasSmsServiceConfiguredAtLeastOnce)
                {
                    // Runs once for existing files that predate SmsService: if both a SID and a
                    // token are stored, it keeps that service; otherwise it uses the other one.
                    // The flag set afterward stops this from repeating.
                    if (!string.IsNullOrEmpty(settings.SmsTwilioSid) && !string.IsNullOrEmpty(settings.SmsTwilioToken))
                    {
                        settings.SmsService = SmsServiceTwilio;
                    }
                    else
                    {
                        settings.SmsService = SmsServiceDslrBooth;
                    }

                    settings.WasSmsServiceConfiguredAtLeastOnce = true;
                    settings.Save();
                }

                var lockScreenSettings = settings.LockScreenSettings;

                if (lockScreenSettings == null)
                {
                    // The new object must be assigned before ConfigureDefaultLockScreenText, which
                    // writes into LockScreenSettings. The default text comes from GlobalText in
                    // the language just loaded.
                    settings.LockScreenSettings = lockScreenSettings = new LockScreenSettings();
                    settings.ConfigureDefaultLockScreenText();
                    settings.Save();
                }

                if (string.IsNullOrEmpty(settings.BoothApiPassword))
                {
                    // Creates 16 random characters from letters, digits, underscore and hyphen,
                    // the same set that IsBoothApiPasswordValid accepts. It runs only when no
                    // password is stored.
                    var newPassword = Nanoid.Generate("_-0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", BoothApiPasswordLength);
                    settings.BoothApiPassword = newPassword;
                    settings.Save();
                }

                return settings;
            }
        }

        /// <summary>
        /// Serializes the whole object, indented, under Locker and writes it with
        /// DirectoryUtility.WriteFileAutomically, creating the folder first if needed. A member
        /// that fails to serialize is logged and skipped so the rest is still written. Any other
        /// exception is logged and swallowed, so callers get no sign that the save failed.
        /// </summary>
        public void Save()
        {
            lock (Locker)
            {
                try
                {
                    var settingsFile = GetAppSettingsFile();

                    if (!Directory.Exists(Path.GetDirectoryName(settingsFile)))
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(Path.GetDirectoryName(settingsFile));
                    }

                    var settings = new JsonSerializerSettings();

                    settings.Error = (serializer, err) =>
                    {
                        Log.Error("Error saving json: ", err.ErrorContext.Error);
                        err.ErrorContext.Handled = true;
                    };
                    
                    DirectoryUtility.WriteFileAutomically(settingsFile, JsonConvert.SerializeObject(this, Formatting.Indented, settings));
                }
                catch (Exception ex)
                {
                    Log.Error("Error saving Settings", ex);
                }
            }
        }

        /// <summary>
        /// Requires a non-null LockScreenSettings. The text comes from GlobalText in its current
        /// language, so it should run after the language is set.
        /// </summary>
        public void ConfigureDefaultLockScreenText()
        {
            LockScreenSettings.TextHeading = GlobalText.Instance.LockScreenSettingsLock_ScreenLabel_Sorry_we_are_closed;
            LockScreenSettings.TextBody = GlobalText.Instance.LockScreenSettingsLock_ScreenLabel_We_will_be_back_soon;
        }

        /// <summary>
        /// Runs its checks in order and returns at the first failure. A drive root such as C:\ has
        /// no parent directory, so Path.GetDirectoryName returns null and the path is rejected as
        /// "not a folder".
        /// </summary>
        public ValidationResult IsImagesPathValid(string imagesPath)
        {
            if (Path.GetDirectoryName(imagesPath)==null)
            {
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Please_select_a_folder);
            }
            
            // The comparison is exact and case-sensitive, so only this exact spelling of the
            // profile folder is rejected.
            if (imagesPath == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
            {
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Main_user_folder_not_allowed);
            }

            // A path starting with \\ is a UNC network path.
            if (imagesPath.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Network_folder_not_allowed);
            }

            // A folder inside this synced area is always rejected. The fixed folder name under the
            // same drive root is offered instead; for example, D:\Sync\Photos suggests D:\ plus
            // that name. If a probe file can be written there, the failure carries that folder in
            // AdditionalData; if not, the message names it and AdditionalData stays unset.
            if (DirectoryUtility.IsFolderWithinOneDriveFolder(imagesPath))
            {
                string dataDirectory = Path.Combine(Path.GetPathRoot(imagesPath), "dslrBooth");

                try
                {
                    // First try to write the file in a folder outside of OneDrive.
                    DirectoryUtility.CreateFolder(dataDirectory);
                    // Only the file name of a new temporary path is reused, giving a unique probe
                    // name inside the target folder.
                    var probeFile = Path.Combine(dataDirectory, Path.GetFileName(DirectoryUtility.GetNewTempFileFullPath()));

                    using (StreamWriter writer = File.CreateText(probeFile))
                    {
                        writer.WriteLine("dslrBooth");
                    }

                    File.Delete(probeFile);
                }
                catch (Exception)
                {
                    return
                        ValidationResult.GetFailedValidationResult(
                            GlobalText.Instance.Error_Message_Data_directory_directory_is_not_allowed.Replace("{directory}", dataDirectory));
                }
                
                var validationResult_ = ValidationResult.GetFailedValidationResult(
                    GlobalText.Instance.Error_Message_Data_directory_directory_is_not_allowed.Replace("{directory}", imagesPath));

                validationResult_.AdditionalData = dataDirectory;
                
                return validationResult_;
            }
            else
            {
                // Writing and deleting a probe file finds folders that are missing, read-only or
                // otherwise unusable before they are accepted.
                var probeFile = Path.Combine(imagesPath, Path.GetFileName(DirectoryUtility.GetNewTempFileFullPath()));

                try
                {
                    using (StreamWriter writer = File.CreateText(probeFile))
                    {
                        writer.WriteLine("dslrBooth");
                    }

                    File.Delete(probeFile);
                }
                catch (Exception)
                {
                    return
                        ValidationResult.GetFailedValidationResult(
                            GlobalText.Instance.Error_Message_Data_directory_directory_is_not_allowed.Replace("{directory}", imagesPath));
                }
            }


            return ValidationResult.GetSuccessfulValidationResult();
        }

        /// <summary>
        /// Follows the same rules as IsImagesPathValid, with two differences: an empty or null path
        /// is accepted, and the outer try turns any exception from the path checks into a failure
        /// message.
        /// </summary>
        public ValidationResult IsRealTimeExportsPathValid(string exportsPath)
        {
            if (string.IsNullOrEmpty(exportsPath))
            {
                return ValidationResult.GetSuccessfulValidationResult();
            }

            try
            {
                if (Path.GetDirectoryName(exportsPath) == null)
                {
                    return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Please_select_a_folder);
                }

                if (exportsPath == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
                {
                    return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Main_user_folder_not_allowed);
                }

                if (exportsPath.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Network_folder_not_allowed);
                }

                if (DirectoryUtility.IsFolderWithinOneDriveFolder(exportsPath))
                {
                    string dataDirectory = Path.Combine(Path.GetPathRoot(exportsPath), "dslrBooth");

                    try
                    {
                        // First try to write the file in a folder outside of OneDrive.
                        DirectoryUtility.CreateFolder(dataDirectory);
                        var probeFile = Path.Combine(dataDirectory, Path.GetFileName(DirectoryUtility.GetNewTempFileFullPath()));

                        using (StreamWriter writer = File.CreateText(probeFile))
                        {
                            writer.WriteLine("dslrBooth");
                        }

                        File.Delete(probeFile);
                    }
                    catch (Exception)
                    {
                        return
                            ValidationResult.GetFailedValidationResult(
                                GlobalText.Instance.Error_Message_Realtime_export_directory_directory_is_not_allowed.Replace("{directory}", dataDirectory));
                    }

                    var validationResult_ = ValidationResult.GetFailedValidationResult(
                        GlobalText.Instance.Error_Message_Realtime_export_directory_directory_is_not_allowed.Replace("{directory}", exportsPath));

                    validationResult_.AdditionalData = dataDirectory;

                    return validationResult_;
                }
                else
                {
                    var probeFile = Path.Combine(exportsPath, Path.GetFileName(DirectoryUtility.GetNewTempFileFullPath()));

                    try
                    {
                        using (StreamWriter writer = File.CreateText(probeFile))
                        {
                            writer.WriteLine("dslrBooth");
                        }

                        File.Delete(probeFile);
                    }
                    catch (Exception)
                    {
                        return
                            ValidationResult.GetFailedValidationResult(
                                GlobalText.Instance.Error_Message_Realtime_export_directory_directory_is_not_allowed.Replace("{directory}", exportsPath));
                    }
                }
            }
            catch (Exception)
            {
                return
                    ValidationResult.GetFailedValidationResult(
                        GlobalText.Instance.Error_Message_Realtime_export_directory_directory_is_not_allowed.Replace("{directory}", exportsPath));
            }

            return ValidationResult.GetSuccessfulValidationResult();
        }

        /// <summary>
        /// Used for backwards compatibility with previous versions of the software that stored
        /// the settings of platform properties in the Settings file.
        /// </summary>
        public void CopyPlatformSettingsFromCurrentEventLegacySettings()
        {
            // Requires Settings.Instance to be non-null; returns without changes when the current
            // event has no settings file path.
            var fullPath = Settings.Instance.SettingsFileFullPath;

            if (string.IsNullOrEmpty(fullPath))
            {
                return;
            }
            
            LegacySettings legacySettings = LegacySettings.Load(fullPath);

            this.CopyPlatformSettingsFromLegacySettings(legacySettings);
        }
        
        /// <summary>
        /// Used for backwards compatibility with previous versions of the software that stored
        /// the settings of platform properties in the Settings file.
        /// </summary>
        public void CopyPlatformSettingsFromLegacySettings(LegacySettings legacySettings)
        {
            // Copies the twelve print and Canon settings listed below. It neither saves nor sets
            // HavePlatformPropertiesBeenCopiedFromSettings, so the caller handles both.
            // PrintToBothPrinters is not copied.
            this.CanonAutoExposure = legacySettings.CanonAutoExposure;
            this.CanonDelay = legacySettings.CanonDelay;
            this.PrinterName = legacySettings.PrinterName;
            this.PrinterName2 = legacySettings.PrinterName2;
            this.PrintAutoRotate = legacySettings.PrintAutoRotate;
            this.PrintScale = legacySettings.PrintScale;
            this.PrintMarginLeft = legacySettings.PrintMarginLeft;
            this.PrintMarginTop = legacySettings.PrintMarginTop;
            this.Print2Scale = legacySettings.Print2Scale;
            this.Print2MarginLeft = legacySettings.Print2MarginLeft;
            this.Print2MarginTop = legacySettings.Print2MarginTop;
            this.PathSecondCopyFinalPrints = legacySettings.PathSecondCopyFinalPrints;
        }

        public ValidationResult IsBoothApiPasswordValid(string password)
        {
            // Requires a non-null password. The length is checked first; for example, "abc" fails
            // here, while a 16-character value ending in "!" fails the character check below.
            if (password.Length != BoothApiPasswordLength)
            {
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_The_password_must_have_16_characters);
            }

            // The tripled braces in the interpolated string produce the quantifier {16}. Because
            // the length is already known to be exactly 16, this start-anchored pattern covers the
            // whole string.
            Regex regCharacters = new Regex($"^[a-zA-Z0-9_-]{{{AppSettings.BoothApiPasswordLength}}}");

            if (!regCharacters.IsMatch(password))
            {
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_The_password_has_invalid_characters);
            }
            
            return ValidationResult.GetSuccessfulValidationResult();
        }

        /// <summary>
        /// The getter is public, so Save writes this value to the file.
        /// </summary>
        public string LastSubscriptionData { get; private set; }
        
        /// <summary>
        /// Builds "&lt;Unix milliseconds&gt;-&lt;Base64 of 1024 random bytes&gt;-&lt;fixed
        /// suffix&gt;" and saves it. The Base64 part is 1368 characters long and never contains a
        /// hyphen, so splitting on "-" gives exactly three parts. Failures are only logged.
        /// </summary>
        public void SaveLastSubscriptionData()
        {
            try
            {
                long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                byte[] randomBytes = new byte[1024];

                string randomMessage;

                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                    randomMessage = Convert.ToBase64String(randomBytes);
                }

                LastSubscriptionData = $"{timestamp}-{randomMessage}-dslrBooth";

                this.Save();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save last subscription data", ex);
            }
        }

        /// <summary>
        /// The id is a persisted, notifying property, but the password is memory-only. The method
        /// does not call Save, so the id reaches disk only with the next Save.
        /// </summary>
        public void SetMqttIdAndPassword(ValidateSubscriptionResult validateSubscriptionResult)
        {
            this.MqttId = validateSubscriptionResult.MqttId;
            this.MqttPassword = validateSubscriptionResult.MqttPassword;
        }
        
        /// <summary>
        /// Reads the file version of the entry assembly once and caches it on this object for later
        /// calls.
        /// </summary>
        public string GetApplicationVersion()
        {
            if (this._applicationVersion == null)
            {
                var entryAssemby = Assembly.GetEntryAssembly();
                this._applicationVersion = FileVersionInfo.GetVersionInfo(entryAssemby.Location).FileVersion;
            }

            return this._applicationVersion;
        }

        #endregion //Methods
    }
}
