/*
 * Checks how AppSettings loads, migrates, repairs and saves its settings file, and the validation
 * and token-expiry rules it applies to values. Every test in AppSettingsTests starts and ends with
 * no settings file, backup, bad copy or legacy file on disk, so AppSettings.Load sees exactly what
 * that test wrote first. Dispose also puts the global language back to English, because
 * ChangeLanguage and Load change it. AppSettingsRulesTests works on new in-memory instances but
 * joins the same collection, so xUnit never runs it alongside the tests that touch the shared
 * files.
 */
using System;
using System.IO;
using Helpers.Classes;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>Tests that read or write the app settings file share one collection so they never overlap.</summary>
    [CollectionDefinition(Name)]
    public class AppSettingsFileCollection { public const string Name = "App settings file (group A)"; }

    [Collection(AppSettingsFileCollection.Name)]
    public class AppSettingsTests : IDisposable
    {
        /// <summary>The library's own SMS service (AppSettings' second SMS service constant).</summary>
        internal const int BuiltInSmsService = 1;

        /// <summary>
        /// The path is asked of AppSettings on each use rather than cached, so the tests follow
        /// wherever the library places the file; the backup and bad copies are named by appending
        /// suffixes to it.
        /// </summary>
        private static string SettingsFile => AppSettings.GetAppSettingsFile();

        /// <summary>
        /// Clearing before each test makes IsFirstRun true at the start, whatever an earlier
        /// aborted run left behind.
        /// </summary>
        public AppSettingsTests() => DeleteSettingsFiles();

        public void Dispose()
        {
            DeleteSettingsFiles();
            // The language id is static, so without this reset a test that loaded "de" would
            // change the language every later test sees, and the English messages asserted below
            // depend on it.
            InternationalizationHelper.LanguageId = InternationalizationHelper.EnglishLanguageId;
        }

        private static void DeleteSettingsFiles()
        {
            // Covers the current file, its backup and bad copies, and both legacy locations, since
            // Load reads or migrates from each of them.
            foreach (var f in new[] { SettingsFile, SettingsFile + ".backup", SettingsFile + ".bad",
                                      AppSettings.GetAppSettingsFileBeforeVersion38(), AppSettings.GetOldSettingsFile() })
            {
                if (File.Exists(f)) File.Delete(f);
            }
        }

        private static void Write(string path, string json)
        {
            // Legacy locations may sit in folders that do not exist yet on a clean machine, so the
            // directory is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        [Fact]
        public void FirstLoad_CreatesFileWithBuiltInSmsAndAValidApiPassword()
        {
            // This holds only because the constructor removed every settings file; the Load below
            // writes the file, and that is what turns IsFirstRun false.
            Assert.True(AppSettings.IsFirstRun());

            var settings = AppSettings.Load();

            Assert.False(AppSettings.IsFirstRun());
            Assert.Equal(BuiltInSmsService, settings.SmsService);
            Assert.True(settings.IsBoothApiPasswordValid(settings.BoothApiPassword).IsSuccessful);
            // Reading the raw JSON shows the generated password was saved to disk, not only held
            // in memory.
            Assert.Equal(settings.BoothApiPassword, (string)JObject.Parse(File.ReadAllText(SettingsFile))["BoothApiPassword"]);
        }

        [Fact]
        public void ChangeLanguage_SavesAndTheNextLoadRestoresLanguageAndValues()
        {
            var settings = AppSettings.Load();
            // ImagesPath is changed before ChangeLanguage so the test can show that ChangeLanguage
            // saves the whole object and not only the language.
            settings.ImagesPath = TestSandboxA.NewFolder();
            settings.ChangeLanguage("de");
            // Setting the global id back to English means the later "de" check can pass only if
            // Load itself applies the saved language.
            InternationalizationHelper.LanguageId = "en";

            var loaded = AppSettings.Load();

            Assert.Equal("de", loaded.LanguageId);
            Assert.Equal("de", InternationalizationHelper.LanguageId);
            Assert.Equal(settings.ImagesPath, loaded.ImagesPath);
            Assert.Equal(settings.ClientId, loaded.ClientId);
            Assert.Equal(settings.BoothApiPassword, loaded.BoothApiPassword);
        }

        [Fact]
        public void Load_CopiesTheFileFromBeforeVersion38AndTreatsItAsNew()
        {
            // This file holds full Twilio credentials, yet the loaded service is the built-in one,
            // unlike the current-file theory below, where the same pair keeps Twilio.
            Write(AppSettings.GetAppSettingsFileBeforeVersion38(),
                "{ \"ImagesPath\": \"/photos\", \"SmsTwilioSid\": \"sid\", \"SmsTwilioToken\": \"tok\" }");

            var settings = AppSettings.Load();

            Assert.True(File.Exists(SettingsFile));
            Assert.Equal("/photos", settings.ImagesPath);
            Assert.Equal(BuiltInSmsService, settings.SmsService);
        }

        [Fact]
        public void Load_MovesTheOldSettingsJsonIntoTheCurrentFile()
        {
            // 1600 differs from the default port of 1500 asserted in the last test, so reading it
            // back shows the value came from the old file.
            Write(AppSettings.GetOldSettingsFile(), "{ \"ImagesPath\": \"/old\", \"WebserverPort\": 1600 }");

            var settings = AppSettings.Load();

            Assert.Equal("/old", settings.ImagesPath);
            Assert.Equal(1600, settings.WebserverPort);
            // The raw check shows the migrated values were written into the current file, not only
            // returned.
            Assert.Equal("/old", (string)JObject.Parse(File.ReadAllText(SettingsFile))["ImagesPath"]);
        }

        /// <summary>
        /// A sid with a token keeps Twilio; a sid with a null token falls back to the built-in
        /// service. In both cases the second Load shows that the flag was saved as true.
        /// </summary>
        [Theory]
        [InlineData("sid", "tok", AppSettings.SmsServiceTwilio)]
        [InlineData("sid", null, BuiltInSmsService)]
        public void Load_ExistingFileNeverConfiguredForSms_KeepsTwilioOnlyWithFullCredentials(string sid, string token, int expected)
        {
            // No WasSmsServiceConfiguredAtLeastOnce member is written here, unlike the repair
            // tests below, which set it to true.
            Write(SettingsFile, new JObject { ["SmsTwilioSid"] = sid, ["SmsTwilioToken"] = token }.ToString());

            var settings = AppSettings.Load();

            Assert.Equal(expected, settings.SmsService);
            Assert.True(AppSettings.Load().WasSmsServiceConfiguredAtLeastOnce);
        }

        [Fact]
        public void Load_TruncatedFile_IsKeptAsBadAndTheBackupIsRestored()
        {
            Write(SettingsFile + ".backup", "{ \"ImagesPath\": \"/from-backup\", \"WasSmsServiceConfiguredAtLeastOnce\": true }");
            // The backup is valid JSON, while the main file is cut off inside a string, so parsing
            // the main file fails.
            Write(SettingsFile, "{ \"ImagesPath\": \"/half");

            var settings = AppSettings.Load();

            Assert.Equal("/from-backup", settings.ImagesPath);
            // The broken text is kept unchanged in the .bad file, and the backup content becomes
            // the main file again.
            Assert.Equal("{ \"ImagesPath\": \"/half", File.ReadAllText(SettingsFile + ".bad"));
            Assert.Equal("/from-backup", (string)JObject.Parse(File.ReadAllText(SettingsFile))["ImagesPath"]);
        }

        [Fact]
        public void Load_TruncatedFileWithoutBackup_FallsBackToDefaults()
        {
            // With no backup beside the cut-off file, the defaults are all that is left to use.
            Write(SettingsFile, "{ \"ImagesPath\": \"/half");

            var settings = AppSettings.Load();

            Assert.Equal(string.Empty, settings.ImagesPath);
            Assert.True(File.Exists(SettingsFile + ".bad"));
            // There is no assertion here, but Parse throws and fails the test if the rewritten
            // file is not valid JSON.
            JObject.Parse(File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void Load_UnreadableMemberKeepsItsDefaultAndMissingLockScreenGetsDefaultText()
        {
            // A string where a number belongs, a null object and a valid value sit side by side,
            // so the test can show that one unreadable member does not discard the others.
            Write(SettingsFile, "{ \"WebserverPort\": \"abc\", \"ImagesPath\": \"/kept\", \"LockScreenSettings\": null, \"WasSmsServiceConfiguredAtLeastOnce\": true }");

            var settings = AppSettings.Load();

            // 1500 is the default port, kept when "abc" cannot be read as a number.
            Assert.Equal(1500, settings.WebserverPort);
            Assert.Equal("/kept", settings.ImagesPath);
            Assert.Equal("Sorry, we are closed", settings.LockScreenSettings.TextHeading);
            Assert.Equal("We will be back soon", settings.LockScreenSettings.TextBody);
        }
    }

    [Collection(AppSettingsFileCollection.Name)]
    public class AppSettingsRulesTests
    {
        /// <summary>
        /// Length is checked before characters: "short" reports the length, a 16-character password
        /// with '!' reports the characters, and letters, digits, underscore and hyphen pass with an
        /// empty message.
        /// </summary>
        [Theory]
        [InlineData("short", false, "The password must have 16 characters")]
        [InlineData("abcdefghijklmno!", false, "The password has invalid characters")]
        [InlineData("aZ0_-aZ0_-aZ0_-9", true, "")]
        public void IsBoothApiPasswordValid_ChecksLengthThenCharacters(string password, bool ok, string message)
        {
            var result = new AppSettings().IsBoothApiPasswordValid(password);

            Assert.Equal(ok, result.IsSuccessful);
            Assert.Equal(message, result.ErrorMessage);
        }

        [Theory]
        [InlineData(true, 7200, false)]   // deadline one hour before the real expiry, an hour away
        [InlineData(true, 3600, true)]    // one-hour tokens count as expired at once
        [InlineData(false, 3600, false)]  // a failed check sets no deadline
        public void HaveTokensExpired_FollowsTheLastSuccessfulLogin(bool isSuccess, int expirySeconds, bool expired)
        {
            var settings = new AppSettings();
            // A new instance with no last result never reports expiry.
            Assert.False(settings.HaveTokensExpired());

            settings.LastValidateSubscriptionResult = new ValidateSubscriptionResult
            {
                IsSuccess = isSuccess,
                CognitoIsAuthenticationSuccessful = true,
                CognitoAppSyncToken = "token",
                CognitoTokenExpirationInSeconds = expirySeconds,
            };

            Assert.Equal(expired, settings.HaveTokensExpired());
            // In all three cases, assigning a result leaves the refresh token unexpired and the
            // active-subscription date null.
            Assert.False(settings.HasRefreshTokenExpired());
            Assert.Null(settings.LastDateTimeWithActiveSubscriptionResult);
        }

        [Fact]
        public void UpdateTokens_StoresNewTokensInTheLastResultAndRenewsTheDeadline()
        {
            var settings = new AppSettings();
            var result = new ValidateSubscriptionResult { IsSuccess = true, CognitoIsAuthenticationSuccessful = true, CognitoAppSyncToken = "old", CognitoTokenExpirationInSeconds = 3600 };
            settings.LastValidateSubscriptionResult = result;
            // The expiry is raised on the same object after assignment, and UpdateTokens then
            // renews the deadline. Had the renewal used the 3600 seconds from assignment, the
            // tokens would count as expired at once, as in the theory above; with 7200 they do
            // not.
            result.CognitoTokenExpirationInSeconds = 7200;

            settings.UpdateTokens("newAppSync", "newS3");

            Assert.Equal("newAppSync", settings.LastValidateSubscriptionResult.CognitoAppSyncToken);
            Assert.Equal("newS3", settings.LastValidateSubscriptionResult.CognitoS3Token);
            Assert.False(settings.HaveTokensExpired());
        }

        /// <summary>
        /// Index None gives an empty T field, WEP gives "WEP", and an index that is neither of
        /// these, here 7, gives "WPA".
        /// </summary>
        [Theory]
        [InlineData(AppSettings.QrCodeWifiNetworkEncryptionNone, "WIFI:T:;S:Home;P:pw;;")]
        [InlineData(AppSettings.QrCodeWifiNetworkEncryptionWEP, "WIFI:T:WEP;S:Home;P:pw;;")]
        [InlineData(7, "WIFI:T:WPA;S:Home;P:pw;;")]
        public void ConnectToWifiQrCode_EncodesTheEncryptionType(int encryption, string expected)
        {
            var settings = new AppSettings { QrCodeWifiNetworkName = "Home", QrCodeWifiNetworkPassword = "pw", QrCodeWifiNetworkEncryptionIndex = encryption };

            Assert.Equal(expected, settings.ConnectToWifiQrCode);
        }

        [Theory]
        [InlineData("root", "Please select a folder")]
        [InlineData("profile", "Main user folder not allowed")]
        [InlineData("network", "Network folder not allowed")]
        [InlineData("missing", "Data directory {directory} is not allowed")]
        [InlineData("writable", "")]
        public void IsImagesPathValid_RejectsRootProfileNetworkAndUnwritableFolders(string kind, string message)
        {
            // Each kind is one reason to refuse: the drive root of the temp directory, the user
            // profile, a UNC path, and a folder that does not exist. Only a new folder that exists
            // passes.
            string path = kind switch
            {
                "root" => Path.GetPathRoot(Path.GetTempPath()),
                "profile" => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "network" => @"\\nas\photos",
                "missing" => Path.Combine(TestSandboxA.NewFolder(), "does-not-exist"),
                _ => TestSandboxA.NewFolder(),
            };

            var result = new AppSettings().IsImagesPathValid(path);

            Assert.Equal(message == "", result.IsSuccessful);
            // Only the missing-folder message holds the path, so its placeholder is replaced; for
            // the other messages Replace changes nothing, and an empty message means success.
            Assert.Equal(message.Replace("{directory}", path), result.ErrorMessage);
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("missing", false)]
        public void IsRealTimeExportsPathValid_AcceptsNoExportButNotAnUnwritableFolder(string kind, bool ok)
        {
            // An empty path means no realtime export and is accepted, while a path under a new
            // folder that was never created is refused with a message naming it.
            string path = kind == "" ? "" : Path.Combine(TestSandboxA.NewFolder(), "does-not-exist");

            var result = new AppSettings().IsRealTimeExportsPathValid(path);

            Assert.Equal(ok, result.IsSuccessful);
            if (!ok) Assert.Equal($"Realtime export directory {path} is not allowed", result.ErrorMessage);
        }
    }
}
