/*
 * Saves and restores one event's Settings as indented JSON files, with every save and load run
 * under the shared static Locker. Save serializes the current object and merges it over the JSON
 * already in the file, so keys in the file that the object does not write are kept. It then writes
 * the result and records the file's write time. Load reads a given file and falls back to a
 * ".backup" copy when that yields null. When the given file is missing, it moves a legacy
 * settings.json out of the way instead, and every branch returns non-null settings with empty
 * guest-facing text filled in. ReloadAppAndEventSettings and LoadSettings replace the static
 * _instance with the result of Load.
 */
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

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        /// <summary>
        /// Writes this object to SettingsFileFullPath. Every exception is logged and swallowed, so
        /// a caller cannot tell whether the save succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                // Load takes the same lock, so within this process a save and a load of the
                // settings file never interleave.
                lock (Locker)
                {
                    // Both calls run before serializing, so whatever they change on this object is
                    // captured in the JSON written below.
                    SetEventIdToCurrentSettingsIdAndSaveAppSettings();
                    SetLastUpdatedDeviceToThisOne();

                    string file = SettingsFileFullPath;
                    string? directoryPath = Path.GetDirectoryName(file);

                    // The folder is created only when missing, so a first save to a new event path
                    // can still write its file.
                    if (!Directory.Exists(directoryPath))
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(Path.GetDirectoryName(file));
                    }

                    // Starts as null so a first save writes the fresh JSON as is. If the existing
                    // file holds invalid JSON, Parse throws, the catch below logs it, and the old
                    // file is left unchanged.
                    JObject? fileSettings = null;
                    if (File.Exists(file))
                    {
                        fileSettings = JObject.Parse(File.ReadAllText(file));
                    }

                    var settings = new JsonSerializerSettings();
                    // A failing member is logged and marked handled, so Json.NET skips that member
                    // and finishes serializing the rest instead of aborting the save.
                    settings.Error = (serializer, err) =>
                    {
                        Log.Error("Error saving json: ", err.ErrorContext.Error);
                        err.ErrorContext.Handled = true;
                    };

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Formatting.Indented, settings);

                    if (fileSettings != null)
                    {
                        var newJSON = JObject.Parse(json);

                        // Existing file keys absent from the new JSON survive. Arrays are replaced
                        // whole instead of being concatenated, and a null in the new JSON
                        // overwrites the stored value. Example: file {"A":1,"L":[1,2],"X":"x"}
                        // merged with {"A":null,"L":[3]} gives {"A":null,"L":[3],"X":"x"}.
                        fileSettings.Merge(newJSON, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });

                        json = fileSettings.ToString(Formatting.Indented);
                    }

                    DirectoryUtility.WriteFileAutomically(file, json);

                    // Reads the timestamp back from the file itself, the same source Load uses, so
                    // both paths agree on LastUpatedAtLocalTime.
                    FileInfo info = new FileInfo(file);
                    LastUpatedAtLocalTime = info.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error saving Settings", ex);
            }
        }

        /// <summary>
        /// Returns the device id while the subscription is active. Otherwise it returns the trimmed
        /// user id from the last subscription validation, or an empty string (after logging) when
        /// there is no result or no user id yet.
        /// </summary>
        public string GetSystemIdOrUserId()
        {
            var subscriptionStatus = SubscriptionHelper.GetRegistrationStatus();

            if (subscriptionStatus == SubscriptionStatus.SubscriptionIsActive) { return DeviceId.Value(); }

            var validateSubscriptionResult = Classes.AppSettings.Instance.LastValidateSubscriptionResult;

            // The null-conditional covers both a missing validation result and a result whose
            // UserId is null or empty.
            if (string.IsNullOrEmpty(validateSubscriptionResult?.UserId))
            {
                Log.Error("GetSystemIdOrUserId called with no user id yet");
                return string.Empty;
            }
            return validateSubscriptionResult.UserId.Trim();
        }

        /// <summary>
        /// Copies one settings file over another, overwriting the target. It then sets the copy's
        /// last write time to five seconds past the current time. Any failure, such as a missing
        /// source or a locked target, is logged and reported as false.
        /// </summary>
        public static bool CopySettings(string sourceEvent, string targetEvent)
        {
            try
            {
                File.Copy(sourceEvent, targetEvent, true);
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
        /// Builds a Settings from settingsFile. A null or missing path skips to the legacy
        /// settings.json branch, because File.Exists returns false for null. The result is never
        /// null: parsing, deserializing, migration and file errors are caught and logged, and the
        /// default instance is used instead.
        /// </summary>
        private static Settings Load(string? settingsFile = null)
        {
            lock (Locker)
            {
                // The default object is what gets returned when neither the given file nor the
                // legacy file exists. It is also what remains when deserialization throws before
                // the assignment.
                Settings? settings = new Settings();
                try
                {
                    if (File.Exists(settingsFile))
                    {
                        // Replace makes collections and objects set up by the constructor get
                        // swapped for the file's values instead of being appended to, so lists
                        // with constructor defaults don't gain duplicate entries.
                        settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFile), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                        // Json.NET returns null for content such as an empty file or a literal
                        // null. In that case the ".backup" copy is tried. A backup result skips
                        // the version and timestamp steps in the else branch.
                        if (settings == null)
                        {
                            var settingsFileBackup = settingsFile + ".backup";
                            if (File.Exists(settingsFileBackup))
                            {
                                Log.Error("Loading settings from backup file.");
                                settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFileBackup), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                            };
                        }
                        else
                        {
                            // isNewInstance is false here because the settings came from an
                            // existing file, so missing capture assets are also cleaned up.
                            settings.MakeSettingsCompatibleWithCurrentVersion(false);
                            FileInfo info = new FileInfo(settingsFile);
                            settings.LastUpatedAtLocalTime = info.LastWriteTime;

                            //Self-healing mechanism if the Id is missing from the file
                            if (string.IsNullOrEmpty(settings.Id) && IsSettingsFileNameValid(info.Name))
                            {
                                // The Id is taken from the file name only when the name passes
                                // IsSettingsFileNameValid, so an unrecognised name leaves the Id
                                // empty.
                                settings.Id = GetEventIdFromSettingsFileName(info.Name);
                            }
                        }
                    }
                    else
                    {
                        // Runs only when the requested file is missing. A legacy file in the app
                        // data folder is deserialized and then renamed to settings.json.old, so
                        // this migration happens once.
                        var oldSettingsFile = Path.Combine(AppDirectories.AppData, "settings.json");
                        if (File.Exists(oldSettingsFile))
                        {
                            settings = Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(File.ReadAllText(oldSettingsFile), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                            string newName = oldSettingsFile + ".old";
                            // File.Move throws when the destination exists, so any earlier .old
                            // file is deleted first.
                            if (File.Exists(newName))
                            {
                                File.Delete(newName);
                            }
                            File.Move(oldSettingsFile, oldSettingsFile + ".old");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error loading config file ", ex);
                }

                // This is reached when the backup is missing or when the backup or legacy file
                // deserializes to null.
                if (settings == null)
                {
                    Log.Error("event settings were null, creating new settings.");
                    settings = new Settings();
                }
                // The defaults run in their own try, so a failure there still returns the loaded
                // settings instead of losing them.
                try
                {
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
        /// Applies the four version steps every time it is called, in the order written, and then
        /// runs asset cleanup unless the instance is brand new.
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

        /// <summary>
        /// App settings are reloaded first so the EventId used to resolve the path is the latest
        /// one on disk. Only the static _instance is replaced; this object is left as it was.
        /// </summary>
        public void ReloadAppAndEventSettings()
        {
            AppSettings.Instance.ReloadLatestFromDisk();
            _instance = Load(GetSettingsFullPathForEventId(AppSettings.Instance.EventId));
        }

        /// <summary>
        /// The existence check is needed because Load never throws for a missing file. Without it,
        /// Load would silently fall back to the legacy file or to defaults.
        /// </summary>
        public void LoadSettings(string configFile)
        {
            if (File.Exists(configFile))
            {
                _instance = Load(configFile);
                SetEventIdToCurrentSettingsIdAndSaveAppSettings();
            }
            else
            {
                throw new Exception("Cannot reload missing settings file for last event");
            }
        }

        /// <summary>
        /// Guarantees at least one session type. If the GIF-only, photo, slow-mo/360 and video
        /// flags are all false, photo mode is switched on; otherwise nothing changes.
        /// </summary>
        private void EnablePhotoModeIfNoSessionTypeSelected()
        {
            //If none is selected, set to photo mode
            if (!IsOnlyGIF && !IsPhotoModeEnabled && !IsSlowMoOr360ModeEnabled && !IsVideo)
            {
                IsPhotoModeEnabled = true;
            }
        }

        /// <summary>
        /// Fills each guest-facing text that is null or empty with the default from the localized
        /// SettingsText instance, so text an operator has set is kept. Load runs this on every load
        /// path, which lets older files with missing keys show sensible wording.
        /// </summary>
        public void SetGuestFacingTextToDefaultValuesIfNecessary()
        {
            if (string.IsNullOrEmpty(TextEnterEmail)) { TextEnterEmail = Helpers.Localization.SettingsText.Instance.DefaultTextEnterEmail; }
            if (string.IsNullOrEmpty(TextSendEmail)) { TextSendEmail = Helpers.Localization.SettingsText.Instance.DefaultTextSendEmail; }
            if (string.IsNullOrEmpty(TextPrinting)) { TextPrinting = Helpers.Localization.SettingsText.Instance.DefaultTextPrinting; }
            if (string.IsNullOrEmpty(TextHowManyCopies)) { TextHowManyCopies = Helpers.Localization.SettingsText.Instance.DefaultTextHowManyCopies; }
            if (string.IsNullOrEmpty(TextEnterPhoneNumber)) { TextEnterPhoneNumber = Helpers.Localization.SettingsText.Instance.DefaultTextEnterPhoneNumber; }
            if (string.IsNullOrEmpty(TextSendSMS)) { TextSendSMS = Helpers.Localization.SettingsText.Instance.DefaultTextSendSMS; }
            if (string.IsNullOrEmpty(TextScanWithYourMobilePhone)) { TextScanWithYourMobilePhone = Helpers.Localization.SettingsText.Instance.DefaultTextScanWithYourMobilePhone; }
            if (string.IsNullOrEmpty(TextBackButtonOnSurvey)) { TextBackButtonOnSurvey = Helpers.Localization.SettingsText.Instance.DefaultTextBackButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextNextButtonOnSurvey)) { TextNextButtonOnSurvey = Helpers.Localization.SettingsText.Instance.DefaultTextNextButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextFinishButtonOnSurvey)) { TextFinishButtonOnSurvey = Helpers.Localization.SettingsText.Instance.DefaultTextFinishButtonOnSurvey; }
            if (string.IsNullOrEmpty(TextDisclaimerHeader)) { TextDisclaimerHeader = Helpers.Localization.SettingsText.Instance.DefaultTextDisclaimerHeader; }
            if (string.IsNullOrEmpty(DisclaimerText)) { DisclaimerText = Helpers.Localization.SettingsText.Instance.DefaultDisclaimerText; }
            if (string.IsNullOrEmpty(TextIAgree)) { TextIAgree = Helpers.Localization.SettingsText.Instance.DefaultTextIAgree; }
            if (string.IsNullOrEmpty(TextCancelSession)) { TextCancelSession = Helpers.Localization.SettingsText.Instance.DefaultTextCancelSession; }
            if (string.IsNullOrEmpty(TextChooseBackground)) { TextChooseBackground = Helpers.Localization.SettingsText.Instance.DefaultTextChooseBackground; }
            if (string.IsNullOrEmpty(TextSelectAnEffect)) { TextSelectAnEffect = Helpers.Localization.SettingsText.Instance.DefaultTextSelectAnEffect; }
            if (string.IsNullOrEmpty(textAutoFocus)) { textAutoFocus = Helpers.Localization.SettingsText.Instance.DefaultTextAutoFocus; }
            if (string.IsNullOrEmpty(textEmailQueued)) { textEmailQueued = Helpers.Localization.SettingsText.Instance.DefaultTextEmailQueued; }
            if (string.IsNullOrEmpty(textSmsQueued)) { textSmsQueued = Helpers.Localization.SettingsText.Instance.DefaultTextSmsQueued; }
            if (string.IsNullOrEmpty(TextWhatsAppQueued)) { TextWhatsAppQueued = Helpers.Localization.SettingsText.Instance.DefaultTextWhatsAppQueued; }
            if (string.IsNullOrEmpty(TextStart)) { TextStart = Helpers.Localization.SettingsText.Instance.DefaultTextStart; }
            if (string.IsNullOrEmpty(TextPrint)) { TextPrint = Helpers.Localization.SettingsText.Instance.DefaultTextPrint; }
            if (string.IsNullOrEmpty(TextEmail)) { TextEmail = Helpers.Localization.SettingsText.Instance.DefaultTextEmail; }
            if (string.IsNullOrEmpty(TextCopies)) { TextCopies = Helpers.Localization.SettingsText.Instance.DefaultTextCopies; }
            if (string.IsNullOrEmpty(TextConnectToWifi)) { TextConnectToWifi = Helpers.Localization.SettingsText.Instance.DefaultTextConnectToWifi; }
            if (string.IsNullOrEmpty(TextDeleteButtonOnDigitalProps)) { TextDeleteButtonOnDigitalProps = Helpers.Localization.SettingsText.Instance.DefaultTextDeleteButtonOnDigitalProps; }
            if (string.IsNullOrEmpty(TextNextButtonOnDigitalProps)) { TextNextButtonOnDigitalProps = Helpers.Localization.SettingsText.Instance.DefaultTextNextButtonOnDigitalProps; }
            if (string.IsNullOrEmpty(TextNextButtonOnTemplateSelection)) { TextNextButtonOnTemplateSelection = Helpers.Localization.SettingsText.Instance.DefaultTextNextButtonOnTemplateSelection; }
            if (string.IsNullOrEmpty(TextNextButtonOnChooseAnEffect)) { TextNextButtonOnChooseAnEffect = Helpers.Localization.SettingsText.Instance.DefaultTextNextButtonOnChooseAnEffect; }
            if (string.IsNullOrEmpty(TextSendWhatsApp)) { TextSendWhatsApp = Helpers.Localization.SettingsText.Instance.DefaultTextSendWhatsApp; }
            if (string.IsNullOrEmpty(TextSms)) { TextSms = Helpers.Localization.SettingsText.Instance.DefaultTextSms; }
            if (string.IsNullOrEmpty(TextWhatsApp)) { TextWhatsApp = Helpers.Localization.SettingsText.Instance.DefaultTextWhatsApp; }
            if (string.IsNullOrEmpty(TextTwitter)) { TextTwitter = Helpers.Localization.SettingsText.Instance.DefaultTextTwitter; }
            if (string.IsNullOrEmpty(TextScanQR)) { TextScanQR = Helpers.Localization.SettingsText.Instance.DefaultTextScanQR; }
            if (string.IsNullOrEmpty(TextDone)) { TextDone = Helpers.Localization.SettingsText.Instance.DefaultTextDone; }
            if (string.IsNullOrEmpty(TextProcessingVideo)) { TextProcessingVideo = Helpers.Localization.SettingsText.Instance.DefaultTextProcessingVideo; }
            if (string.IsNullOrEmpty(TextPhoto)) { TextPhoto = Helpers.Localization.SettingsText.Instance.DefaultTextPhoto; }
            if (string.IsNullOrEmpty(TextPhotos)) { TextPhotos = Helpers.Localization.SettingsText.Instance.DefaultTextPhotos; }
            if (string.IsNullOrEmpty(TextSlowMoOr360)) { TextSlowMoOr360 = Helpers.Localization.SettingsText.Instance.DefaultTextSlowMoOr360; }
            if (string.IsNullOrEmpty(TextGIF)) { TextGIF = Helpers.Localization.SettingsText.Instance.DefaultTextGIF; }
            // This shares its default, DefaultTextPrint, with TextPrint.
            if (string.IsNullOrEmpty(TextPrintOnly)) { TextPrintOnly = Helpers.Localization.SettingsText.Instance.DefaultTextPrint; }
            if (string.IsNullOrEmpty(TextPrintAndGIF)) { TextPrintAndGIF = Helpers.Localization.SettingsText.Instance.DefaultTextPrintAndGIF; }
            if (string.IsNullOrEmpty(TextVideo)) { TextVideo = Helpers.Localization.SettingsText.Instance.DefaultTextVideo; }
            if (string.IsNullOrEmpty(TextNext)) { TextNext = Helpers.Localization.SettingsText.Instance.DefaultTextNext; }
            if (string.IsNullOrEmpty(TextThankYou)) { TextThankYou = Helpers.Localization.SettingsText.Instance.DefaultTextThankYou; }
            if (string.IsNullOrEmpty(TextContinueOnBooth)) { TextContinueOnBooth = Helpers.Localization.SettingsText.Instance.DefaultTextContinueOnBooth; }
            if (string.IsNullOrEmpty(TextPleaseScanTheQRCodeAgain)) { TextPleaseScanTheQRCodeAgain = Helpers.Localization.SettingsText.Instance.DefaultTextPleaseScanTheQRCodeAgain; }
            if (string.IsNullOrEmpty(TextAnotherDeviceHasStartedASession)) { TextAnotherDeviceHasStartedASession = Helpers.Localization.SettingsText.Instance.DefaultTextAnotherDeviceHasStartedASession; }
            if (string.IsNullOrEmpty(TextSkipButton)) { TextSkipButton = Helpers.Localization.SettingsText.Instance.DefaultTextSkipButton; }
            if (string.IsNullOrEmpty(TextQuestionOnSurvey)) { TextQuestionOnSurvey = Helpers.Localization.SettingsText.Instance.DefaultTextQuestionOnSurvey; }
            if (string.IsNullOrEmpty(TextDownloadingVideo)) { TextDownloadingVideo = Helpers.Localization.SettingsText.Instance.DefaultTextDownloadingVideo; }
            if (string.IsNullOrEmpty(ChooseTemplateText)) { ChooseTemplateText = Helpers.Localization.SettingsText.Instance.DefaultChooseTemplateText; }
            if (string.IsNullOrEmpty(ChooseEffectText)) { ChooseEffectText = Helpers.Localization.SettingsText.Instance.DefaultChooseEffectText; }
            if (string.IsNullOrEmpty(TextClearSignature)) { TextClearSignature = Helpers.Localization.SettingsText.Instance.DefaultTextClearSignature; }
            if (string.IsNullOrEmpty(TextAcceptSignature)) { TextAcceptSignature = Helpers.Localization.SettingsText.Instance.DefaultTextAcceptSignature; }
            if (string.IsNullOrEmpty(TextAreaToSign)) { TextAreaToSign = Helpers.Localization.SettingsText.Instance.DefaultTextAreaToSign; }
            if (string.IsNullOrEmpty(TextFinish)) { TextFinish = Helpers.Localization.SettingsText.Instance.DefaultTextFinish; }
            if (string.IsNullOrEmpty(TextLock)) { TextLock = Helpers.Localization.SettingsText.Instance.DefaultTextLock; }
            if (string.IsNullOrEmpty(TextStartSessionOnBoothGuestControl)) { TextStartSessionOnBoothGuestControl = Helpers.Localization.SettingsText.Instance.DefaultTextStartSessionOnBoothGuestControl; }
            if (string.IsNullOrEmpty(TextScanWithYourCameraAppToControlFromYourPhone)) { TextScanWithYourCameraAppToControlFromYourPhone = Helpers.Localization.SettingsText.Instance.DefaultTextScanWithYourCameraAppToControlFromYourPhone; }
            if (string.IsNullOrEmpty(TextNextButtonOnGreenScreenBackgroundSelection)) { TextNextButtonOnGreenScreenBackgroundSelection = Helpers.Localization.SettingsText.Instance.DefaultTextNextButtonOnGreenScreenBackgroundSelection; }
            if (string.IsNullOrEmpty(TextRetake)) { TextRetake = Helpers.Localization.SettingsText.Instance.DefaultTextRetake; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmation)) { TextDeleteSessionConfirmation = Helpers.Localization.SettingsText.Instance.DefaultTextDeleteSessionConfirmation; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmationYesButton)) { TextDeleteSessionConfirmationYesButton = Helpers.Localization.SettingsText.Instance.DefaultTextDeleteSessionConfirmationYesButton; }
            if (string.IsNullOrEmpty(TextDeleteSessionConfirmationNoButton)) { TextDeleteSessionConfirmationNoButton = Helpers.Localization.SettingsText.Instance.DefaultTextDeleteSessionConfirmationNoButton; }
            if (string.IsNullOrEmpty(TextRecording)) { TextRecording = Helpers.Localization.SettingsText.Instance.DefaultTextRecording; }
            if (string.IsNullOrEmpty(TextDownloading)) { TextDownloading = Helpers.Localization.SettingsText.Instance.DefaultTextDownloading; }
            if (string.IsNullOrEmpty(TextProcessing)) { TextProcessing = Helpers.Localization.SettingsText.Instance.DefaultTextProcessing; }
            if (string.IsNullOrEmpty(TextConnectingToGoPro)) { TextConnectingToGoPro = Helpers.Localization.SettingsText.Instance.DefaultTextConnectingToGoPro; }
            // The SMS message follows the same empty-string rule as the texts above, before the
            // nested SMS settings are checked.
            if (string.IsNullOrEmpty(SmsMessage)) { SmsMessage = Helpers.Localization.SettingsText.Instance.DefaultSmsMessage; }
            // SmsSettings must exist before its CountryCode can be read on the next line.
            if (SmsSettings == null) { SmsSettings = new SmsSettings(); }
            // Only null is replaced here. An empty country code is kept, unlike the text fields,
            // which also treat an empty string as missing.
            if (SmsSettings.CountryCode == null) { SmsSettings.CountryCode = "1"; }
            // EmailSettings is created first so the body and subject checks below cannot
            // dereference null.
            if (EmailSettings == null) { EmailSettings = new EmailSettings(); }
            if (string.IsNullOrEmpty(EmailSettings.DefaultBody)) { EmailSettings.DefaultBody = Helpers.Localization.SettingsText.Instance.DefaultEmailSettingsDefaultBody; }
            if (string.IsNullOrEmpty(EmailSettings.DefaultSubject)) { EmailSettings.DefaultSubject = Helpers.Localization.SettingsText.Instance.DefaultEmailSettingsDefaultSubject; }
            // The three page-approval texts fall back to their defaults independently, so a custom
            // question can sit beside default button labels.
            if (string.IsNullOrEmpty(FacebookPageApprovalText)) { FacebookPageApprovalText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalText; }
            if (string.IsNullOrEmpty(FacebookPageApprovalYesButtonText)) { FacebookPageApprovalYesButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalYesButtonText; }
            if (string.IsNullOrEmpty(FacebookPageApprovalNoButtonText)) { FacebookPageApprovalNoButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalNoButtonText; }


            // Uses the same null-or-empty rule as the other message texts.
            if (string.IsNullOrEmpty(WhatsAppMessage)) { WhatsAppMessage = Helpers.Localization.SettingsText.Instance.DefaultWhatsAppMessage; }
            // Lock screen settings missing altogether are created and given their default text in
            // one step.
            if (AppSettings.LockScreenSettings == null)
            {
                AppSettings.LockScreenSettings = new LockScreenSettings();
                AppSettings.ConfigureDefaultLockScreenText();
            }

            //If the settings applied, but the text is still blank, put the defaults in there.
            if (string.IsNullOrEmpty(AppSettings.LockScreenSettings.TextHeading) || string.IsNullOrEmpty(AppSettings.LockScreenSettings.TextBody))
            {
                // A blank heading or a blank body alone is enough to rerun the default lock screen
                // text setup.
                AppSettings.ConfigureDefaultLockScreenText();
            }
        }
    }
}
