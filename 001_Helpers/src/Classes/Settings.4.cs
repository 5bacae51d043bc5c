using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Helpers.Enums;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebServiceClasses.Classes;

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        /// <summary>
        /// Serializes under Locker so a concurrent Load never reads a half-written file and two
        /// saves never interleave their read-merge-write steps.
        /// </summary>
        public void Save()
        {
            try
            {
                lock (Locker)
                {
                    // Runs before serialization so the event id and the last-updated device
                    // written below belong to this save.
                    SetEventIdToCurrentSettingsIdAndSaveAppSettings();
                    SetLastUpdatedDeviceToThisOne();

                    string file = SettingsFileFullPath;
                    string? directoryPath = Path.GetDirectoryName(file);

                    // Creates the folder on first save of a new event, so the existence check and
                    // the read below can run without failing.
                    if (!Directory.Exists(directoryPath))
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(Path.GetDirectoryName(file));
                    }

                    JObject? fileSettings = null;
                    if (File.Exists(file))
                    {
                        // The current file is read so keys it holds that this object does not
                        // serialize survive the save.
                        fileSettings = JObject.Parse(File.ReadAllText(file));
                    }

                    var settings = new JsonSerializerSettings();
                    // A member that fails to serialize is logged and skipped, so one bad value
                    // does not abort writing all the others.
                    settings.Error = (serializer, err) =>
                    {
                        Log.Error("Error saving json: ", err.ErrorContext.Error);
                        err.ErrorContext.Handled = true;
                    };

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Formatting.Indented, settings);

                    // With no existing file the fresh JSON is written as is; otherwise it is
                    // merged over the file's contents.
                    if (fileSettings != null)
                    {
                        var newJSON = JObject.Parse(json);

                        // Scalars from this object win and unknown keys stay. Arrays are replaced
                        // wholesale rather than merged by index, so a list that shrank from 3 to 2
                        // items is saved with 2, not 3.
                        fileSettings.Merge(newJSON, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });

                        json = fileSettings.ToString(Formatting.Indented);
                    }

                    DirectoryUtility.WriteFileAutomically(file, json);

                    // The timestamp is taken from the file after writing, so it matches what Load
                    // later reads from disk instead of the in-memory clock.
                    FileInfo info = new FileInfo(file);
                    LastUpatedAtLocalTime = info.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed existing file that JObject.Parse rejects, is
                // logged and the save is skipped; nothing is thrown to the caller.
                Log.Error("Error saving Settings", ex);
            }
        }

        /// <summary>
        /// Returns the device id while the subscription is active, otherwise the user id from the
        /// last subscription check.
        /// </summary>
        public string GetSystemIdOrUserId()
        {
            var subscriptionStatus = SubscriptionHelper.GetRegistrationStatus();

            if (subscriptionStatus == SubscriptionStatus.SubscriptionIsActive) { return DeviceId.Value(); }

            var validateSubscriptionResult = Classes.AppSettings.Instance.LastValidateSubscriptionResult;

            // Before any subscription check has stored a user id, this returns an empty string
            // rather than null or throwing, so callers must handle "".
            if (string.IsNullOrEmpty(validateSubscriptionResult?.UserId))
            {
                Log.Error("GetSystemIdOrUserId called with no user id yet");
                return string.Empty;
            }
            // Trimmed so stray whitespace from the stored result does not produce a different id.
            return validateSubscriptionResult.UserId.Trim();
        }

        /// <summary>
        /// Copies one event file over another, overwriting the target. Returns false and logs
        /// instead of throwing when the copy fails.
        /// </summary>
        public static bool CopySettings(string sourceEvent, string targetEvent)
        {
            try
            {
                File.Copy(sourceEvent, targetEvent, true);
                // The copy's write time is set 5 seconds ahead of now, so it reads as newer than a
                // file written in the same moment, for example one the source was saved over.
                File.SetLastWriteTime(targetEvent, DateTime.Now.AddSeconds(5));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Could not copy event file: ", ex);
                return false;
            }
        }

        /// <summary>
        /// With no file given or a missing file, this falls back to the legacy single settings
        /// file, and when nothing loads it returns fresh defaults. It never returns null.
        /// </summary>
        private static Settings Load(string? settingsFile = null)
        {
            lock (Locker)
            {
                Settings? settings = new Settings();
                try
                {
                    if (File.Exists(settingsFile))
                    {
                        // Replace makes lists and objects from the file overwrite those the
                        // constructor created instead of being appended to them, so defaults are
                        // not duplicated.
                        settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFile), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                        // A null result, as from a file holding only "null", tries the backup. A
                        // parse exception goes to the catch instead and skips the backup.
                        if (settings == null)
                        {
                            var settingsFileBackup = settingsFile + ".backup";
                            if (File.Exists(settingsFileBackup))
                            {
                                Log.Error("Loading settings from backup file.");
                                // Settings from the backup skip the compatibility pass, the
                                // timestamp and the id repair done on the main file.
                                settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFileBackup), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                            };
                        }
                        else
                        {
                            // Passes false because an existing file may point at assets that are
                            // gone, and those are cleaned up.
                            settings.MakeSettingsCompatibleWithCurrentVersion(false);
                            FileInfo info = new FileInfo(settingsFile);
                            settings.LastUpatedAtLocalTime = info.LastWriteTime;

                            //Self-healing mechanism if the Id is missing from the file
                            if (string.IsNullOrEmpty(settings.Id) && IsSettingsFileNameValid(info.Name))
                            {
                                settings.Id = GetEventIdFromSettingsFileName(info.Name);
                            }
                        }
                    }
                    else
                    {
                        // Legacy location, used only when the per-event file does not exist.
                        var oldSettingsFile = Path.Combine(AppDirectories.AppData, "settings.json");
                        if (File.Exists(oldSettingsFile))
                        {
                            settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(oldSettingsFile), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                            string newName = oldSettingsFile + ".old";
                            // File.Move throws when the target exists, so any earlier .old copy is
                            // deleted first.
                            if (File.Exists(newName))
                            {
                                File.Delete(newName);
                            }
                            // The legacy file is renamed after reading so the next load without an
                            // event file does not import it again.
                            File.Move(oldSettingsFile, oldSettingsFile + ".old");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error loading config file ", ex);
                }

                // Covers a null from either deserialization and a failure partway through loading.
                if (settings == null)
                {
                    Log.Error("event settings were null, creating new settings.");
                    settings = new Settings();
                }
                try
                {
                    // Runs on every path, including fresh defaults, so screens never show empty
                    // texts. A failure here is logged and the loaded settings are still returned.
                    settings.SetGuestFacingTextToDefaultValuesIfNecessary();
                }
                catch (Exception ex)
                {
                    Log.Error("Error setting guest-facing text defaults: ", ex);
                }
                return settings;
            }
        }

        /// <summary>
        /// The upgrade steps run oldest first, so each one sees data already brought up to the
        /// version before it.
        /// </summary>
        public void MakeSettingsCompatibleWithCurrentVersion(bool isNewInstance)
        {
            MakeSettingsCompatibleWithVersion40Dot3();
            MakeSettingsCompatibleWithVersion43();
            MakeSettingsCompatibleWithVersion47();
            MakeSettingsCompatibleWithVersions80And81();

            //When we create a new setting file (we're on the first run screen), the image doesn't exist so CleanupMissingCaptureSettingsAssets creates a null reference exception
            if (isNewInstance == false)
            {
                CleanupMissingCaptureSettingsAssets();
            }

        }

        public void ReloadAppAndEventSettings()
        {
            // App settings are reloaded first because the event id that picks the settings file
            // comes from them.
            AppSettings.Instance.ReloadLatestFromDisk();
            _instance = Load(GetSettingsFullPathForEventId(AppSettings.Instance.EventId));
        }

        /// <summary>
        /// Unlike Load, a missing file throws here instead of falling back to the legacy file or to
        /// defaults.
        /// </summary>
        public void LoadSettings(string configFile)
        {
            if (File.Exists(configFile))
            {
                _instance = Load(configFile);
                // Keeps the app's stored event id pointing at the settings just loaded.
                SetEventIdToCurrentSettingsIdAndSaveAppSettings();
            }
            else
            {
                throw new Exception("Cannot reload missing settings file for last event");
            }
        }

        /// <summary>
        /// Makes sure at least one session type is on; when none of the four is on, photo mode is
        /// turned on.
        /// </summary>
        private void IFNoneSessionTypeSelected()
        {
            //If none is selected, set to photo mode
            if (!IsOnlyGIF && !IsPhotoModeEnabled && !IsSlowMoOr360ModeEnabled && !IsVideo)
            {
                IsPhotoModeEnabled = true;
            }
        }

        /// <summary>
        /// Both null and empty count as unset, so a text cleared by the user comes back as the
        /// localized default on the next load.
        /// </summary>
        public void SetGuestFacingTextToDefaultValuesIfNecessary()
        {
            if (string.IsNullOrEmpty(TextEnterEmail)) { TextEnterEmail = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextEnterEmail; }
            if (string.IsNullOrEmpty(TextSendEmail)) { TextSendEmail = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSendEmail; }
            if (string.IsNullOrEmpty(TextPrinting)) { TextPrinting = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPrinting; }
            if (string.IsNullOrEmpty(TextHowManyCopies)) { TextHowManyCopies = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextHowManyCopies; }
            if (string.IsNullOrEmpty(TextEnterPhoneNumber)) { TextEnterPhoneNumber = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextEnterPhoneNumber; }
            if (string.IsNullOrEmpty(TextSendSMS)) { TextSendSMS = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSendSMS; }
            if (string.IsNullOrEmpty(TextScanWithYourMobilePhone)) { TextScanWithYourMobilePhone = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextScanWithYourMobilePhone; }
            if (string.IsNullOrEmpty(TextBackButtonOnSurvey)) { TextBackButtonOnSurvey = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextBackButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextNextButtonOnSurvey)) { TextNextButtonOnSurvey = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNextButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextFinishButtonOnSurvey)) { TextFinishButtonOnSurvey = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextFinishButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextDisclaimerHeader)) { TextDisclaimerHeader = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDisclaimerHeader; }
            if (string.IsNullOrEmpty(DisclaimerText)) { DisclaimerText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultDisclaimerText; }
            if (string.IsNullOrEmpty(TextIAgree)) { TextIAgree = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextIAgree; }
            if (string.IsNullOrEmpty(TextCancelSession)) { TextCancelSession = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextCancelSession; }
            if (string.IsNullOrEmpty(TextChooseBackground)) { TextChooseBackground = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextChooseBackground; }
            if (string.IsNullOrEmpty(TextSelectAnEffect)) { TextSelectAnEffect = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSelectAnEffect; }
            if (string.IsNullOrEmpty(textAutoFocus)) { textAutoFocus = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextAutoFocus; }
            if (string.IsNullOrEmpty(textEmailQueued)) { textEmailQueued = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextEmailQueued; }
            if (string.IsNullOrEmpty(textSmsQueued)) { textSmsQueued = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSmsQueued; }
            if (string.IsNullOrEmpty(TextWhatsAppQueued)) { TextWhatsAppQueued = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextWhatsAppQueued; }
            if (string.IsNullOrEmpty(TextStart)) { TextStart = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextStart; }
            if (string.IsNullOrEmpty(TextPrint)) { TextPrint = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPrint; }
            if (string.IsNullOrEmpty(TextEmail)) { TextEmail = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextEmail; }
            if (string.IsNullOrEmpty(TextCopies)) { TextCopies = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextCopies; }
            if (string.IsNullOrEmpty(TextConnectToWifi)) { TextConnectToWifi = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextConnectToWifi; }
            if (string.IsNullOrEmpty(TextDeleteButtonOnDigitalProps)) { TextDeleteButtonOnDigitalProps = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDeleteButtonOnDigitalProps; }
            if (string.IsNullOrEmpty(TextNextButtonOnDigitalProps)) { TextNextButtonOnDigitalProps = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNextButtonOnDigitalProps; }
            if (string.IsNullOrEmpty(TextNextButtonOnTemplateSelection)) { TextNextButtonOnTemplateSelection = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNextButtonOnTemplateSelection; }
            if (string.IsNullOrEmpty(TextNextButtonOnChooseAnEffect)) { TextNextButtonOnChooseAnEffect = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNextButtonOnChooseAnEffect; }
            if (string.IsNullOrEmpty(TextSendWhatsApp)) { TextSendWhatsApp = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSendWhatsApp; }
            if (string.IsNullOrEmpty(TextSms)) { TextSms = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSms; }
            if (string.IsNullOrEmpty(TextWhatsApp)) { TextWhatsApp = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextWhatsApp; }
            if (string.IsNullOrEmpty(TextTwitter)) { TextTwitter = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextTwitter; }
            if (string.IsNullOrEmpty(TextScanQR)) { TextScanQR = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextScanQR; }
            if (string.IsNullOrEmpty(TextDone)) { TextDone = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDone; }
            if (string.IsNullOrEmpty(TextProcessingVideo)) { TextProcessingVideo = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextProcessingVideo; }
            if (string.IsNullOrEmpty(TextPhoto)) { TextPhoto = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPhoto; }
            if (string.IsNullOrEmpty(TextPhotos)) { TextPhotos = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPhotos; }
            if (string.IsNullOrEmpty(TextSlowMoOr360)) { TextSlowMoOr360 = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSlowMoOr360; }
            if (string.IsNullOrEmpty(TextGIF)) { TextGIF = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextGIF; }
            // The print-only label reuses the default text of the Print button.
            if (string.IsNullOrEmpty(TextPrintOnly)) { TextPrintOnly = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPrint; }
            if (string.IsNullOrEmpty(TextPrintAndGIF)) { TextPrintAndGIF = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPrintAndGIF; }
            if (string.IsNullOrEmpty(TextVideo)) { TextVideo = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextVideo; }
            if (string.IsNullOrEmpty(TextNext)) { TextNext = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNext; }
            if (string.IsNullOrEmpty(TextThankYou)) { TextThankYou = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextThankYou; }
            if (string.IsNullOrEmpty(TextContinueOnBooth)) { TextContinueOnBooth = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextContinueOnBooth; }
            if (string.IsNullOrEmpty(TextPleaseScanTheQRCodeAgain)) { TextPleaseScanTheQRCodeAgain = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextPleaseScanTheQRCodeAgain; }
            if (string.IsNullOrEmpty(TextAnotherDeviceHasStartedASession)) { TextAnotherDeviceHasStartedASession = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextAnotherDeviceHasStartedASession; }
            if (string.IsNullOrEmpty(TextSkipButton)) { TextSkipButton = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextSkipButton; }
            if (string.IsNullOrEmpty(TextQuestionOnSurvey)) { TextQuestionOnSurvey = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextQuestionOnSurvey; }
            if (string.IsNullOrEmpty(TextDownloadingVideo)) { TextDownloadingVideo = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDownloadingVideo; }
            if (string.IsNullOrEmpty(ChooseTemplateText)) { ChooseTemplateText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultChooseTemplateText; }
            if (string.IsNullOrEmpty(ChooseEffectText)) { ChooseEffectText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultChooseEffectText; }
            if (string.IsNullOrEmpty(TextClearSignature)) { TextClearSignature = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextClearSignature; }
            if (string.IsNullOrEmpty(TextAcceptSignature)) { TextAcceptSignature = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextAcceptSignature; }
            if (string.IsNullOrEmpty(TextAreaToSign)) { TextAreaToSign = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextAreaToSign; }
            if (string.IsNullOrEmpty(TextFinish)) { TextFinish = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextFinish; }
            if (string.IsNullOrEmpty(TextLock)) { TextLock = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextLock; }
            if (string.IsNullOrEmpty(TextStartSessionOnBoothGuestControl)) { TextStartSessionOnBoothGuestControl = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextStartSessionOnBoothGuestControl; }
            if (string.IsNullOrEmpty(TextScanWithYourCameraAppToControlFromYourPhone)) { TextScanWithYourCameraAppToControlFromYourPhone = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextScanWithYourCameraAppToControlFromYourPhone; }
            if (string.IsNullOrEmpty(TextNextButtonOnGreenScreenBackgroundSelection)) { TextNextButtonOnGreenScreenBackgroundSelection = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextNextButtonOnGreenScreenBackgroundSelection; }
            if (string.IsNullOrEmpty(TextRetake)) { TextRetake = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextRetake; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmation)) { TextDeleteSessionConfirmation = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDeleteSessionConfirmation; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmationYesButton)) { TextDeleteSessionConfirmationYesButton = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDeleteSessionConfirmationYesButton; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmationNoButton)) { TextDeleteSessionConfirmationNoButton = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDeleteSessionConfirmationNoButton; }
            if (string.IsNullOrEmpty(TextRecording)) { TextRecording = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextRecording; }
            if (string.IsNullOrEmpty(TextDownloading)) { TextDownloading = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextDownloading; }
            if (string.IsNullOrEmpty(TextProcessing)) { TextProcessing = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextProcessing; }
            if (string.IsNullOrEmpty(TextConnectingToGoPro)) { TextConnectingToGoPro = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultTextConnectingToGoPro; }
            if (string.IsNullOrEmpty(SmsMessage)) { SmsMessage = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultSmsMessage; }
            if (SmsSettings == null) { SmsSettings = new SmsSettings(); }
            // Only null gets the default country code "1". An empty code that was saved on purpose
            // is kept.
            if (SmsSettings.CountryCode == null) { SmsSettings.CountryCode = "1"; }
            if (EmailSettings == null) { EmailSettings = new EmailSettings(); }
            // Email settings are created above if they were null, so these lookups always have an
            // object to read.
            if (string.IsNullOrEmpty(EmailSettings.DefaultBody)) { EmailSettings.DefaultBody = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultEmailSettingsDefaultBody; }
            if (string.IsNullOrEmpty(EmailSettings.DefaultSubject)) { EmailSettings.DefaultSubject = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultEmailSettingsDefaultSubject; }
            if (string.IsNullOrEmpty(FacebookPageApprovalText)) { FacebookPageApprovalText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultFacebookPageApprovalText; }
            if (string.IsNullOrEmpty(FacebookPageApprovalYesButtonText)) { FacebookPageApprovalYesButtonText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultFacebookPageApprovalYesButtonText; }
            if (string.IsNullOrEmpty(FacebookPageApprovalNoButtonText)) { FacebookPageApprovalNoButtonText = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultFacebookPageApprovalNoButtonText; }


            if (string.IsNullOrEmpty(WhatsAppMessage)) { WhatsAppMessage = dslrBooth.Localization.Classes.SettingsText.Instance.DefaultWhatsAppMessage; }
            // A missing lock-screen section is created with its default text.
            if (AppSettings.LockScreenSettings == null)
            {
                AppSettings.LockScreenSettings = new LockScreenSettings();
                AppSettings.ConfigureDefaultLockScreenText();
            }

            //If the settings applied, but the text is still blank, put the defaults in there.
            if (string.IsNullOrEmpty(AppSettings.LockScreenSettings.TextHeading) || string.IsNullOrEmpty(AppSettings.LockScreenSettings.TextBody))
            {
                AppSettings.ConfigureDefaultLockScreenText();
            }
        }
    }
}
