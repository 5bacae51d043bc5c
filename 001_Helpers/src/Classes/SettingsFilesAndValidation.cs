/*
 * Settings loading, saving and checking for event configuration. Settings files are found on disk
 * under two naming schemes: a new one named only by event id, and an older one that joins the id
 * and the event name with IdAndNameSeparator. The path, name and id helpers below convert between
 * those names. Files are loaded through JSON with version migrations applied, and saved through
 * JSON after the last-updated device is stamped. Separate checks report whether green-screen
 * assets exist on disk, whether an asset or template is referenced, and whether settings differ
 * from an earlier copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Helpers.Localization;
using Helpers;
using Helpers.Classes;
using Helpers.Classes.EventPreferences;
using Helpers.Enums;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        /// <summary>
        /// Overwrites every guest-facing text with the current values held by SettingsText.Instance
        /// and GlobalText.Instance, so any custom wording the operator typed is lost. It also
        /// replaces SmsSettings and EmailSettings with new objects, which resets the SMS country
        /// code to "1" and clears the email user, not only their texts.
        /// </summary>
        public void ChangeGuestFacingTextToNewLanguage()
        {
            this.TextEnterEmail = SettingsText.Instance.DefaultTextEnterEmail;
            this.TextSendEmail = SettingsText.Instance.DefaultTextSendEmail;
            this.TextPrinting = SettingsText.Instance.DefaultTextPrinting;
            this.TextHowManyCopies = SettingsText.Instance.DefaultTextHowManyCopies;
            this.TextEnterPhoneNumber = SettingsText.Instance.DefaultTextEnterPhoneNumber;
            this.TextSendSMS = SettingsText.Instance.DefaultTextSendSMS;
            this.TextScanWithYourMobilePhone = SettingsText.Instance.DefaultTextScanWithYourMobilePhone;
            this.TextBackButtonOnSurvey = SettingsText.Instance.DefaultTextBackButtonOnSurvey;
            this.TextNextButtonOnSurvey = SettingsText.Instance.DefaultTextNextButtonOnSurvey;
            this.TextFinishButtonOnSurvey = SettingsText.Instance.DefaultTextFinishButtonOnSurvey;
            this.TextDisclaimerHeader = SettingsText.Instance.DefaultTextDisclaimerHeader;
            this.DisclaimerText = SettingsText.Instance.DefaultDisclaimerText;
            this.TextIAgree = SettingsText.Instance.DefaultTextIAgree;
            this.TextCancelSession = SettingsText.Instance.DefaultTextCancelSession;
            this.TextChooseBackground = SettingsText.Instance.DefaultTextChooseBackground;
            this.TextSelectAnEffect = SettingsText.Instance.DefaultTextSelectAnEffect;
            this.textAutoFocus = SettingsText.Instance.DefaultTextAutoFocus;
            this.textEmailQueued = SettingsText.Instance.DefaultTextEmailQueued;
            this.textSmsQueued = SettingsText.Instance.DefaultTextSmsQueued;
            this.TextWhatsAppQueued = SettingsText.Instance.DefaultTextWhatsAppQueued;
            this.TextStart = SettingsText.Instance.DefaultTextStart;
            this.TextPrint = SettingsText.Instance.DefaultTextPrint;
            this.TextEmail = SettingsText.Instance.DefaultTextEmail;
            this.TextCopies = SettingsText.Instance.DefaultTextCopies;
            this.TextConnectToWifi = SettingsText.Instance.DefaultTextConnectToWifi;
            this.TextDeleteButtonOnDigitalProps = SettingsText.Instance.DefaultTextDeleteButtonOnDigitalProps;
            this.TextNextButtonOnDigitalProps = SettingsText.Instance.DefaultTextNextButtonOnDigitalProps;
            this.TextNextButtonOnTemplateSelection = SettingsText.Instance.DefaultTextNextButtonOnTemplateSelection;
            this.TextNextButtonOnChooseAnEffect = SettingsText.Instance.DefaultTextNextButtonOnChooseAnEffect;
            this.TextSendWhatsApp = SettingsText.Instance.DefaultTextSendWhatsApp;
            this.TextSms = SettingsText.Instance.DefaultTextSms;
            this.TextWhatsApp = SettingsText.Instance.DefaultTextWhatsApp;
            this.TextTwitter = SettingsText.Instance.DefaultTextTwitter;
            this.TextScanQR = SettingsText.Instance.DefaultTextScanQR;
            this.TextDone = SettingsText.Instance.DefaultTextDone;
            this.TextProcessingVideo = SettingsText.Instance.DefaultTextProcessingVideo;
            this.TextPhoto = SettingsText.Instance.DefaultTextPhoto;
            this.TextPhotos = SettingsText.Instance.DefaultTextPhotos;
            this.TextBoomerang = SettingsText.Instance.DefaultTextSlowMoOr360;
            this.TextSlowMoOr360 = SettingsText.Instance.DefaultTextSlowMoOr360;
            this.TextGIF = SettingsText.Instance.DefaultTextGIF;
            this.TextPrintOnly = SettingsText.Instance.DefaultTextPrint;
            this.TextPrintAndGIF = SettingsText.Instance.DefaultTextPrintAndGIF;
            this.TextVideo = SettingsText.Instance.DefaultTextVideo;
            this.TextNext = SettingsText.Instance.DefaultTextNext;
            this.TextThankYou = SettingsText.Instance.DefaultTextThankYou;
            this.TextContinueOnBooth = SettingsText.Instance.DefaultTextContinueOnBooth;
            this.TextPleaseScanTheQRCodeAgain = SettingsText.Instance.DefaultTextPleaseScanTheQRCodeAgain;
            this.TextAnotherDeviceHasStartedASession = SettingsText.Instance.DefaultTextAnotherDeviceHasStartedASession;
            this.TextSkipButton = SettingsText.Instance.DefaultTextSkipButton;
            this.TextQuestionOnSurvey = SettingsText.Instance.DefaultTextQuestionOnSurvey;
            this.TextDownloadingVideo = SettingsText.Instance.DefaultTextDownloadingVideo;
            this.ChooseTemplateText = SettingsText.Instance.DefaultChooseTemplateText;
            this.ChooseEffectText = SettingsText.Instance.DefaultChooseEffectText;
            this.TextClearSignature = SettingsText.Instance.DefaultTextClearSignature;
            this.TextAcceptSignature = SettingsText.Instance.DefaultTextAcceptSignature;
            this.TextAreaToSign = SettingsText.Instance.DefaultTextAreaToSign;
            this.TextFinish = SettingsText.Instance.DefaultTextFinish;
            this.TextLock = SettingsText.Instance.DefaultTextLock;
            this.TextStartSessionOnBoothGuestControl = SettingsText.Instance.DefaultTextStartSessionOnBoothGuestControl;
            this.TextScanWithYourCameraAppToControlFromYourPhone = SettingsText.Instance.DefaultTextScanWithYourCameraAppToControlFromYourPhone;
            this.TextNextButtonOnGreenScreenBackgroundSelection = SettingsText.Instance.DefaultTextNextButtonOnGreenScreenBackgroundSelection;
            this.TextRetake = SettingsText.Instance.DefaultTextRetake;
            this.TextDeleteSessionConfirmation = SettingsText.Instance.DefaultTextDeleteSessionConfirmation;
            this.TextDeleteSessionConfirmationYesButton = SettingsText.Instance.DefaultTextDeleteSessionConfirmationYesButton;
            this.TextDeleteSessionConfirmationNoButton = SettingsText.Instance.DefaultTextDeleteSessionConfirmationNoButton;
            this.TextRecording = SettingsText.Instance.DefaultTextRecording;
            this.TextDownloading = SettingsText.Instance.DefaultTextDownloading;
            this.TextProcessing = SettingsText.Instance.DefaultTextProcessing;
            this.TextConnectingToGoPro = SettingsText.Instance.DefaultTextConnectingToGoPro;
            // SMS and WhatsApp message bodies are reset here along with the on-screen labels.
            this.SmsMessage = SettingsText.Instance.DefaultSmsMessage;
            this.SmsSettings = new SmsSettings()
            {
                CountryCode = "1"
            };
            this.EmailSettings = new EmailSettings()
            {
                User = string.Empty,
                DefaultBody = SettingsText.Instance.DefaultEmailSettingsDefaultBody,
                DefaultSubject = SettingsText.Instance.DefaultEmailSettingsDefaultSubject
            };
            this.FacebookPageApprovalText = SettingsText.Instance.DefaultFacebookPageApprovalText;
            this.FacebookPageApprovalYesButtonText = SettingsText.Instance.DefaultFacebookPageApprovalYesButtonText;
            this.FacebookPageApprovalNoButtonText = SettingsText.Instance.DefaultFacebookPageApprovalNoButtonText;
            this.WhatsAppMessage = SettingsText.Instance.DefaultWhatsAppMessage;
            //Configure the lockscreen
            if (AppSettings.Instance.LockScreenSettings == null)
            {
                AppSettings.Instance.LockScreenSettings = new LockScreenSettings();
            }
            AppSettings.Instance.ConfigureDefaultLockScreenText();
            //Configure AI Portraits text
            this.AIPortraitsCustomTexts = new LBAIPortraitsCustomTexts()
            {
                ScreenTitle = GlobalText.Instance.AIPortraitsLabel_Choose_your_style,
                SelectStyleButton = GlobalText.Instance.AIPortraitsLabel_Select_a_style,
                CreatePortraitButton = GlobalText.Instance.AIPortraitsButton_Create_AI_Portrait,
                GeneratingProgressLabel = GlobalText.Instance.AIPortraitsLabel_Creating_your_AI_Portrait,
                RetryingProgressLabel = GlobalText.Instance.AIPortraitsLabel_Retrying,
                RetryPortraitButton = GlobalText.Instance.AIPortraitsButton_Retry_AI_Portrait,
                SkipPortraitButton = GlobalText.Instance.AIPortraitsButton_Skip_AI_Portrait,
                FailedTitle = GlobalText.Instance.AIPortraitsLabel_Unable_to_Create_AI_Portrait
            };
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message comes
        /// back. A null set and a missing background file share the same message, while a missing
        /// overlay file gets its own. An empty asset id means that slot is unused and passes the
        /// check. For example, OverlayAssetId "" with no overlay file succeeds, while
        /// OverlayAssetId "x" whose OverlayAssetFullPath does not exist fails.
        /// </summary>
        public ValidationResult IsGreenScreenConfigurationValid(GreenScreenBackground backgroundSet)
        {
            if(backgroundSet == null)
            {
                Log.Error("Invalid green screen configuration. BackgroundSet is null");
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Please_add_a_background_under_Settings_Background_removal);
            }
            if(!string.IsNullOrEmpty(backgroundSet.BackgroundAssetId) && !File.Exists(backgroundSet.BackgroundAssetFullPath))
            {
                Log.Error("Invalid green screen configuration. The background asset doesn't exist: " + backgroundSet.BackgroundAssetFullPath);
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Please_add_a_background_under_Settings_Background_removal);
            }
            if(!string.IsNullOrEmpty(backgroundSet.OverlayAssetId) && !File.Exists(backgroundSet.OverlayAssetFullPath))
            {
                Log.Error("Invalid green screen configuration. Green Screen overlay asset doesn't exist: " + backgroundSet.OverlayAssetFullPath);
                return ValidationResult.GetFailedValidationResult(GlobalText.Instance.Error_Message_Green_screen_overlay_not_found_Please_set_a_new_overlay_image);
            }

            return ValidationResult.GetSuccessfulValidationResult();
        }

        /// <summary>
        /// Turns off green screen, the beautify filter (its level set to 0) and the effect choice
        /// together, so none of these features stays active.
        /// </summary>
        public void DisableAllDirectXFilters()
        {
            this.GreenscreenEnable = false;
            this.IsBeautifyFilterEnabled = false;
            this.BeautifyFilterLevel = 0;
            this.EffectSetting = EffectSettingEnum.No;
        }

        /// <summary>
        /// Lists every .lcfg file in the old event settings directory and keeps only those whose
        /// file name, without extension, passes DirectoryUtility.IsValidDirectoryName. Rejected
        /// names are logged and skipped, not thrown. Directory.GetFiles throws if the directory
        /// does not exist, so callers need it to be present.
        /// </summary>
        public static List<string> GetValidatedOldSettingsFiles()
        {
            string[] settingsFileNames = Directory.GetFiles(AppDirectories.OldEventSettings, "*.lcfg");
            List<string> settingsFileNamesCopy = new List<string>(settingsFileNames);
            List<string> settingsValidated = new List<string>();
            foreach (string legacySettingsFile in settingsFileNamesCopy)
            {
                string eventName = Path.GetFileNameWithoutExtension(legacySettingsFile);
                ValidationResult validateEventName = DirectoryUtility.IsValidDirectoryName(eventName);
                if (validateEventName.IsSuccessful)
                {
                    settingsValidated.Add(legacySettingsFile);
                }
                else
                {
                    Settings.Log.Error("Invalid legacy event name: " + eventName + ". Ignored.");
                }
            }
            return settingsValidated;
        }

        /// <summary>
        /// Deserializes a settings file into a new, separate object and runs the version migrations
        /// on it, without touching any settings already loaded. A null or empty path returns null.
        /// File.ReadAllText throws if the file is missing.
        /// </summary>
        public static Settings LoadSettingsFileWithoutReplacingCurrentSettings(string settingsFileFullPath)
        {
            if (string.IsNullOrEmpty(settingsFileFullPath))
            {
                return null;
            }
            string json = File.ReadAllText(settingsFileFullPath);
            // ObjectCreationHandling.Replace makes Json.NET replace collections and objects the
            // constructor already set up instead of adding into them. Without it, default list
            // entries would be duplicated alongside the saved ones.
            Settings tmpSettings = JsonConvert.DeserializeObject<Settings>(json, new JsonSerializerSettings()
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
            // Migrations run oldest first, so each step sees data already brought up to the
            // previous version.
            tmpSettings.MakeSettingsCompatibleWithVersion43();
            tmpSettings.MakeSettingsCompatibleWithVersion47();
            tmpSettings.MakeSettingsCompatibleWithVersions80And81();
            return tmpSettings;
        }

        /// <summary>
        /// Replaces Id with a fresh value. Settings file names are built from the id, so calling
        /// this on settings already saved points them at a different file.
        /// </summary>
        public void GenerateAndSetId()
        {
            string id = Asset.GetNewV7NanoId();
            this.Id = id;
        }

        /// <summary>
        /// Builds a folder-safe name from the event name. Steps: spaces become underscores,
        /// anything other than ASCII letters, digits, underscore and hyphen is removed, and runs of
        /// two or more underscores or hyphens collapse to one underscore. Leading and trailing ones
        /// are trimmed, and the result is cut to 80 characters. Example: "  Summer -- Party! "
        /// becomes "__Summer_--_Party!_", then "__Summer_--_Party_", then "_Summer_Party_", then
        /// "Summer_Party". A null or empty name, or one that sanitizes to nothing such as an all
        /// non-ASCII name, falls back to a local timestamp with milliseconds.
        /// </summary>
        public static string SanitizeMediaDirectoryName(string eventName, string eventId)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture);
            }
            string sanitized = eventName.Replace(' ', '_');
            sanitized = Regex.Replace(sanitized, "[^a-zA-Z0-9_\\-]", string.Empty);
            sanitized = Regex.Replace(sanitized, "[_\\-]{2,}", "_");
            sanitized = sanitized.Trim('_', '-');
            if (sanitized.Length > 80)
            {
                // Cutting at 80 can leave a trailing separator, so it is trimmed again and the
                // final length may be below 80.
                sanitized = sanitized.Substring(0, 80).TrimEnd('_', '-');
            }
            if (string.IsNullOrEmpty(sanitized))
            {
                return DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture);
            }
            // A name matching a Windows reserved device name gets "_" and the event id appended so
            // the folder can be created.
            if (DirectoryUtility.IsWindowsReservedName(sanitized))
            {
                sanitized = sanitized + "_" + eventId;
            }
            return sanitized;
        }

        /// <summary>
        /// The prefix is the old-format start of a file name: the id followed by the separator,
        /// with the event name expected after it.
        /// </summary>
        public static string GetSettingsFileNamePrefix(string eventId)
        {
            return eventId + IdAndNameSeparator;
        }

        /// <summary>
        /// New-format file name: only the id plus the .lcfg extension.
        /// </summary>
        public static string GetSettingsFileNameForEvent(string eventId)
        {
            return eventId + ".lcfg";
        }

        /// <summary>
        /// Prefers the new-format file, then falls back to the first old-format file in the events
        /// directory whose name begins with the id and separator. Returns null when neither exists
        /// or when any exception occurs, for example when the directory is missing.
        /// </summary>
        public static string GetSettingsFullPathForEventId(string eventId)
        {
            try
            {
                string eventsDir = AppDirectories.EventSettings;
                string newNamingSettingsFullPath = Path.Combine(eventsDir, eventId + ".lcfg");
                if (File.Exists(newNamingSettingsFullPath))
                {
                    return newNamingSettingsFullPath;
                }
                string prefix = GetSettingsFileNamePrefix(eventId);
                return Directory.GetFiles(eventsDir, prefix + "*.lcfg").FirstOrDefault();
            } catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the new-format path, then the exact old-format path built from id and name.
        /// Unlike GetSettingsFullPathForEventId, it never returns null: when neither file exists it
        /// returns the new-format path, so a caller can save there.
        /// </summary>
        public static string GetSettingsFullPathForEventIdAndName(string eventId, string eventName)
        {
            string eventsDir = AppDirectories.EventSettings;
            string newNamingSettingsFullPath = Path.Combine(eventsDir, eventId + ".lcfg");
            if (File.Exists(newNamingSettingsFullPath))
            {
                return newNamingSettingsFullPath;
            }
            string oldNamingSettingsFullPath = Path.Combine(eventsDir, eventId + IdAndNameSeparator + eventName + ".lcfg");
            if (File.Exists(oldNamingSettingsFullPath))
            {
                return oldNamingSettingsFullPath;
            }
            return newNamingSettingsFullPath;
        }

        /// <summary>
        /// Takes everything after the first Asset.AssetIdSeparator in the name without its
        /// extension. When the separator is absent, IndexOf gives -1, the start index becomes 0 and
        /// the whole name is returned.
        /// </summary>
        public static string GetEventNameFromLegacySettingsV7FileName(string settingsFileName)
        {
            string withoutExtension = Path.GetFileNameWithoutExtension(settingsFileName);
            return withoutExtension.Substring(withoutExtension.IndexOf(Asset.AssetIdSeparator) + 1);
        }

        /// <summary>
        /// Returns the text before the first separator. The name must contain the separator, since
        /// IndexOf -1 would make Substring throw.
        /// </summary>
        public static string GetEventIdFromLegacySettingsV7FileName(string settingsFileName)
        {
            return settingsFileName.Substring(0, settingsFileName.IndexOf(Asset.AssetIdSeparator));
        }

        /// <summary>
        /// Same rule as the legacy version but with IdAndNameSeparator compared ordinally. A name
        /// without the separator comes back whole, without its extension.
        /// </summary>
        public static string GetEventNameFromSettingsFileName(string settingsFileName)
        {
            string withoutExtension = Path.GetFileNameWithoutExtension(settingsFileName);
            return withoutExtension.Substring(withoutExtension.IndexOf(IdAndNameSeparator, StringComparison.Ordinal) + 1);
        }

        /// <summary>
        /// Reads only the top-level "Name" property of the JSON. It returns null when the file is
        /// missing, the property is absent or null, or reading or parsing fails, the last case
        /// being logged.
        /// </summary>
        public static string GetEventNameFromFile(string settingsFullPath)
        {
            try
            {
                if (!File.Exists(settingsFullPath))
                {
                    return null;
                }
                string jsonString = File.ReadAllText(settingsFullPath);
                return JObject.Parse(jsonString)["Name"]?.Value<string>();
            } catch(Exception ex)
            {
                Log.Error("Failed to read event name from settings file: " + settingsFullPath, ex);
                return null;
            }
        }

        /// <summary>
        /// Old-format files carry the event name in the file name, so no file read is needed.
        /// New-format files only hold the id in their name, so the name is read from the JSON
        /// inside. A null or empty path returns null.
        /// </summary>
        public static string GetEventNameFromSettings(string settingsFullPath)
        {
            if (string.IsNullOrEmpty(settingsFullPath))
            {
                return null;
            }
            string fileName = Path.GetFileName(settingsFullPath);
            if (fileName.Contains(IdAndNameSeparator))
            {
                return Settings.GetEventNameFromSettingsFileName(fileName);
            }
            return Settings.GetEventNameFromFile(settingsFullPath);
        }

        /// <summary>
        /// For a new-format name such as "&lt;id&gt;.lcfg" the id is the whole name without
        /// extension. For an old-format name the id is the text before the first separator, and the
        /// extension is left with the name part.
        /// </summary>
        public static string GetEventIdFromSettingsFileName(string settingsFileName)
        {
            if (!settingsFileName.Contains(IdAndNameSeparator))
            {
                return Path.GetFileNameWithoutExtension(settingsFileName);
            }
            return settingsFileName.Substring(0, settingsFileName.IndexOf(IdAndNameSeparator, StringComparison.Ordinal));
        }

        /// <summary>
        /// Returns false instead of throwing on any failure, after logging it. The last-updated
        /// device is set before serializing so the written JSON carries it.
        /// </summary>
        public bool SaveAs(string fileFullPath)
        {
            try
            {
                this.SetLastUpdatedDeviceToThisOne();
                string directory = Path.GetDirectoryName(fileFullPath);
                // The target folder is created on demand, so saving to a new event directory
                // works.
                if (!Directory.Exists(directory))
                {
                    DirectoryUtility.CreateDirectoryAndMakeSureItExists(directory);
                }
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
                {
                    Error = delegate (object serializer, Newtonsoft.Json.Serialization.ErrorEventArgs err)
                    {
                        Log.Error("Error saving json: ", err.ErrorContext.Error);
                        err.ErrorContext.Handled = true;
                    }
                };
                DirectoryUtility.WriteFileAutomically(fileFullPath, JsonConvert.SerializeObject(this, Formatting.Indented, jsonSettings));
                // LastUpatedAtLocalTime is taken from the file system after writing, so it matches
                // the file's own write time rather than the time of the call.
                FileInfo fileInfo = new FileInfo(fileFullPath);
                LastUpatedAtLocalTime = fileInfo.LastWriteTime;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error saving Settings", ex);
                return false;
            }
        }

        /// <summary>
        /// A template counts as used if it is the last opened one or is among the favorites.
        /// </summary>
        public bool IsTemplateBeingUsed(string templateId)
        {
            return this.LastOpenedTemplateId == templateId || this.FavoriteTemplateIds.Contains(templateId);
        }

        /// <summary>
        /// Maps each asset type to the setting or list that can reference it. GIF overlays are also
        /// looked up among boomerang overlays, and pre-roll and post-roll share one type. All three
        /// animated overlay orientations search the same configuration list. Any asset type not
        /// listed returns false.
        /// </summary>
        public bool IsAssetBeingUsed(BoothAssetTypeEnum assetType, string assetId)
        {
            bool found = false;
            switch (assetType)
            {
                case BoothAssetTypeEnum.DigitalProp:
                    {
                        found = this.DigitalPropsAssetIds.Contains(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.GIFOverlay:
                    {
                        found = this.GifOverlayAssetIds.Contains(assetId) || this.GifAndBoomerang.BoomerangOverlayAssetIds.Contains(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.GreenScreenBackground:
                    {
                        found = this.GreenScreenBackgrounds.Where(b => b.BackgroundAssetId == assetId).Count() > 0;
                        break;
                    }
                case BoothAssetTypeEnum.GreenScreenOverlay:
                    {
                        found = this.GreenScreenBackgrounds.Where(b => b.OverlayAssetId == assetId).Count() > 0;
                        break;
                    }
                case BoothAssetTypeEnum.LUTFile:
                    {
                        found = this.AvailableCustomEffectsAssetsIds.Contains(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.MediaForVirtualAttendant:
                    {
                        found = this.VirtualAttendant.IsAssetBeingUsed(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.MP3FileForVideoSoundTrack:
                    {
                        found = this.VideoMp3SoundTrackAssetIds.Contains(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.SayCheeseImage:
                    {
                        found = this.SayCheeseImageAssetId == assetId;
                        break;
                    }
                case BoothAssetTypeEnum.StartScreenImage:
                    {
                        found = this.StartScreenImageAssetId == assetId;
                        break;
                    }
                case BoothAssetTypeEnum.VideoForPreRollAndPostRoll:
                    {
                        found = this.PreRollVideoAssetId == assetId || this.PostRollVideoAssetId == assetId;
                        break;
                    }
                case BoothAssetTypeEnum.VideoImageOverlay:
                    {
                        found = this.VideoImageOverlayAssetIds.Contains(assetId);
                        break;
                    }
                case BoothAssetTypeEnum.Watermark:
                    {
                        found = this.WatermarkAssetId == assetId;
                        break;
                    }
                case BoothAssetTypeEnum.VideoAnimatedOverlayLandscape:
                case BoothAssetTypeEnum.VideoAnimatedOverlayPortrait:
                case BoothAssetTypeEnum.VideoAnimatedOverlaySquare:
                    {
                        found = this.VideoAnimatedOverlayAssetConfigurations.Where(c => c.AssetId == assetId).Count() > 0;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return found;
        }

        /// <summary>
        /// Compares compact JSON of both objects with the same error handling. Any difference in a
        /// serialized value counts as a change, while members that fail to serialize are skipped on
        /// both sides. Only what Json.NET writes is compared.
        /// </summary>
        public bool HaveSettingsChanged(Settings oldSettings)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
            {
                Error = delegate (object serializer, Newtonsoft.Json.Serialization.ErrorEventArgs err)
                {
                    Log.Error("Error generating JSON for settings: ", err.ErrorContext.Error);
                    err.ErrorContext.Handled = true;
                }
            };
            string oldSettingsJson = JsonConvert.SerializeObject(oldSettings, Formatting.None, jsonSettings);
            string currentSettingsJson = JsonConvert.SerializeObject(this, Formatting.None, jsonSettings);
            return oldSettingsJson != currentSettingsJson;
        }

        /// <summary>
        /// Returns the highest RecommendedFps among the timelines, so the fastest timeline sets the
        /// rate. Enumerable.Max throws on an empty sequence, so at least one timeline must exist.
        /// </summary>
        public int GetRecommendedFpsForVideoTimelines()
        {
            return this.VideoTimelines.Max(v => v.RecommendedFps);
        }

        /// <summary>
        /// Null timelines return false even when reverse video is on. Otherwise reverse video
        /// alone, or any timeline whose Speed is not 1, requires processing. For example, speeds
        /// {1, 0.5} return true and {1, 1} without reverse return false.
        /// </summary>
        public bool AreVideoTimelinesProcessingNecessary()
        {
            if (this.VideoTimelines == null)
            {
                return false;
            }
            if (this.IsReverseVideoEnabled)
            {
                return true;
            }
            return this.VideoTimelines.Where(v => v.Speed != 1).Count() > 0;
        }

        /// <summary>
        /// Same indented JSON that SaveAs writes, but returned as text. An empty string signals
        /// failure, so callers should check for it rather than catch.
        /// </summary>
        public string SerializeToJson()
        {
            try
            {
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
                {
                    Error = delegate (object serializer, Newtonsoft.Json.Serialization.ErrorEventArgs err)
                    {
                        Log.Error("Error saving json: ", err.ErrorContext.Error);
                        err.ErrorContext.Handled = true;
                    }
                };
                return JsonConvert.SerializeObject(this, Formatting.Indented, jsonSettings);
            } catch (Exception ex)
            {
                Log.Error("Error serializing Settings", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Raises change notifications for the three color properties so that bindings re-read them
        /// even when the values were set without notifying.
        /// </summary>
        public void NotifyPropertyChangedForColors()
        {
            this.NotifyPropertyChanged("StartScreenColor");
            this.NotifyPropertyChanged("ButtonFontColor");
            this.NotifyPropertyChanged("ThemeColor");
        }

        /// <summary>
        /// Only the file name is tested for the separator, so a separator appearing in a directory
        /// part of the path does not count. Null or empty returns false.
        /// </summary>
        public static bool IsOldFormatSettingsFile(string settingsFilePath)
        {
            if (string.IsNullOrEmpty(settingsFilePath))
            {
                return false;
            }
            return Path.GetFileName(settingsFilePath).Contains(IdAndNameSeparator);
        }

        /// <summary>
        /// New-format names need an id of at least 20 characters before the extension. Old-format
        /// names need the separator to appear at index 20 or later, meaning the id part is at least
        /// 20 characters.
        /// </summary>
        public static bool IsSettingsFileNameValid(string settingsFileName)
        {
            if (!settingsFileName.Contains(IdAndNameSeparator))
            {
                return Path.GetFileNameWithoutExtension(settingsFileName).Length >= 20;
            }
            return settingsFileName.IndexOf(IdAndNameSeparator, StringComparison.Ordinal) >= 20;
        }

        /// <summary>
        /// The separator must appear at index 25 or later. A missing separator gives -1 and fails.
        /// </summary>
        public static bool IsLegacySettingsV7FileNameValid(string settingsFileName)
        {
            return settingsFileName.IndexOf(Asset.AssetIdSeparator) >= 25;
        }
    }
}
