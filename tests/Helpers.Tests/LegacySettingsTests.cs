/*
 * Tests SettingVirtualAttendant.LoadMediaFromFolder on folders made under a sandbox temp folder,
 * each with an optional media.json. A folder whose path contains the install content folder yields
 * pipe-separated built-in ids named after that folder. Any other folder is kept by its full path
 * with no ids, and a folder without readable media gives the defaults. A last test reads a legacy
 * green screen background stored under the old property name.
 */
using System.Collections.Generic;
using System.IO;
using Helpers.Classes;
using Newtonsoft.Json;
using Xunit;

namespace Helpers.Tests
{
    public class LegacySettingsTests
    {
        /// <summary>
        /// The empty entries check filtering: an empty single value becomes null, and an empty list
        /// entry is dropped.
        /// </summary>
        private const string MediaJson = @"{
            ""StartScreen"": ""hello.mp4"",
            ""SignYourPhotos"": """",
            ""AfterProcessing"": ""bye.mp3"",
            ""BeforeCountdown"": [""a.mp3"", """", ""b.mp3""],
            ""AfterCapture"": [""c.mp4""]
        }";

        /// <summary>
        /// When json is null, no media.json is written, which tests the missing-file case.
        /// </summary>
        private static string FolderWithMedia(string folder, string json)
        {
            Directory.CreateDirectory(folder);
            if (json != null) File.WriteAllText(Path.Combine(folder, "media.json"), json);
            return folder;
        }

        [Fact]
        public void LoadMediaFromFolder_TurnsABuiltInFoldersMediaIntoBuiltInAssetIds()
        {
            // The built-in check is "the path contains the install content folder", so a copy of
            // that folder path nested under the temp sandbox counts as built in without writing
            // into the install folder.
            var folder = FolderWithMedia(Path.Join(TestSandboxA.NewFolder(), AppDirectories.VirtualAttendantContent, "Audio - British Male"), MediaJson);

            var settings = SettingVirtualAttendant.LoadMediaFromFolder(folder);

            Assert.Equal("Audio - British Male", settings.Folder);
            Assert.Equal("virtual_attendant|Audio - British Male|hello.mp4", settings.StartScreenAssetId);
            Assert.Equal("virtual_attendant|Audio - British Male|bye.mp3", settings.AfterProcessingAssetId);
            Assert.Null(settings.SignYourPhotosAssetId);
            Assert.Equal(new[] { "virtual_attendant|Audio - British Male|a.mp3", "virtual_attendant|Audio - British Male|b.mp3" }, settings.BeforeCountdownAssetIds);
            // One rotate value for each kept id, so two, not three.
            Assert.Equal(new[] { 0, 0 }, settings.BeforeCountdownAssetRotateValues);
            Assert.Equal(new[] { "virtual_attendant|Audio - British Male|c.mp4" }, settings.AfterCaptureAssetIds);
            // A built-in id resolves under the real content folder, not under the sandbox copy it
            // was read from.
            Assert.Equal(Path.Combine(AppDirectories.VirtualAttendantContent, "Audio - British Male", "hello.mp4"),
                         EventAssetsManager.GetAssetFullPathForAssetId("ev", settings.StartScreenAssetId));
        }

        [Fact]
        public void LoadMediaFromFolder_KeepsACustomFolderByFullPathWithoutIds()
        {
            var folder = FolderWithMedia(TestSandboxA.NewFolder(), MediaJson);

            var settings = SettingVirtualAttendant.LoadMediaFromFolder(folder);

            Assert.Equal(folder, settings.Folder);
            Assert.Null(settings.StartScreenAssetId);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ \"StartScreen\": ")]
        public void LoadMediaFromFolder_WithoutReadableMedia_ReturnsDefaults(string json)
        {
            // The truncated JSON is the unparseable case.
            var folder = FolderWithMedia(Path.Join(TestSandboxA.NewFolder(), AppDirectories.VirtualAttendantContent, "Broken"), json);

            var settings = SettingVirtualAttendant.LoadMediaFromFolder(folder);

            // The folder name "Broken" is not kept; the default folder name is used instead.
            Assert.Equal(SettingVirtualAttendant.DefaultVirtualAttendantFolderName, settings.Folder);
            Assert.Null(settings.StartScreenAssetId);
        }

        [Fact]
        public void LegacyGreenScreenBackgrounds_ReadTheOldBackGroundFileName()
        {
            // Same serializer settings as LegacySettings.Load, which reads this part of settings.txt.
            var replace = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

            // The JSON key spells "BackGroundFile"; the escaped backslashes decode to a plain
            // Windows path.
            var backgrounds = JsonConvert.DeserializeObject<List<LegacyGreenScreenBackground>>(
                "[{ \"BackGroundFile\": \"C:\\\\bg\\\\beach.jpg\", \"OverlayFile\": \"o.png\" }]", replace);

            Assert.Equal(@"C:\bg\beach.jpg", backgrounds[0].BackgroundFile);
        }
    }
}
