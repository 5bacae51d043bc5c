/*
 * Checks that the app's folder paths come from current settings rather than being fixed. Event
 * folders are rebuilt from whatever AppSettings.Instance.ImagesPath holds when they are read. The
 * per-user app-data folders sit under the XDG config folder that TestSandboxA points at the
 * sandbox. The first test changes the shared settings instance and puts the old value back in a
 * finally block. Template path resolution is checked on its own with a stub lookup delegate.
 */
using System;
using System.IO;
using Helpers.Classes;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Members of this collection never run in parallel with one another, because they share
    /// AppSettings.Instance and its settings file.
    /// </summary>
    [Collection(AppSettingsFileCollection.Name)]
    public class AppDirectoriesTests
    {
        [Fact]
        public void EventFolders_AreRebuiltFromTheCurrentImagesPathOnEveryRead()
        {
            // Kept so the finally block can restore the singleton's value for every later test
            // that reads it.
            var before = AppSettings.Instance.ImagesPath;
            try
            {
                // A fresh sandbox folder makes each expected path exact, for example
                // images/Wedding/Originals.
                var images = TestSandboxA.NewFolder();
                AppSettings.Instance.ImagesPath = images;

                Assert.Equal(Path.Combine(images, "Wedding", "Originals"), AppDirectories.GetOriginalsFolderForEventName("Wedding"));
                Assert.Equal(Path.Combine(images, "Wedding", "Videos"), AppDirectories.GetVideosFolderForEventName("Wedding"));
                Assert.Equal(Path.Combine(images, "Wedding", "Videos", "Originals"), AppDirectories.GetOriginalVideosFolderForEventName("Wedding"));
                Assert.Equal(Path.Combine(images, "Wedding", "Videos", VideoUtility.HighResolutionEditedVideosSubFolder),
                             AppDirectories.GetHighResolutionEditedVideosFolderForEventName("Wedding"));
                Assert.Equal(Path.Combine(images, "Settings"), AppDirectories.OldEventSettings);
                // The sharing CSV sits directly in the images folder, not under an event folder,
                // and its name ends in _shares_ followed by the id.
                Assert.Equal(images, Path.GetDirectoryName(AppDirectories.GetSharingCsvFileForEvent("abc")));
                Assert.EndsWith("_shares_abc.csv", AppDirectories.GetSharingCsvFileForEvent("abc"));

                // Pointing ImagesPath somewhere new and reading again shows the event paths are
                // not cached from the first read.
                var moved = TestSandboxA.NewFolder();
                AppSettings.Instance.ImagesPath = moved;

                Assert.Equal(Path.Combine(moved, "Wedding", "Originals"), AppDirectories.GetOriginalsFolderForEventName("Wedding"));
            }
            finally
            {
                AppSettings.Instance.ImagesPath = before;
            }
        }

        [Fact]
        public void AppDataFolders_LiveUnderThePerUserConfigFolderBesideTheSettingsFile()
        {
            var appData = AppDirectories.AppData;

            Assert.True(Directory.Exists(appData));
            // TestSandboxA set XDG_CONFIG_HOME before any test ran, so AppData must resolve inside
            // the sandbox and never the real profile.
            Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), appData);
            Assert.Equal(appData, Path.GetDirectoryName(AppSettings.GetAppSettingsFile()));
            Assert.Equal(Path.Combine(appData, "EventSettings"), AppDirectories.EventSettings);
            Assert.Equal(Path.Combine(appData, "Settings"), AppDirectories.EventSettingsV7);
            Assert.Equal(Path.Combine(appData, "EventAssets"), AppDirectories.EventAssets);
            // A new AppSettings object is used, so this checks the default templates path rather
            // than the singleton's current value.
            Assert.Equal(Path.Combine(appData, "Templates"), new AppSettings().UserTemplatesPath);
        }
    }

    public class TemplatePathRulesTests
    {
        /// <summary>
        /// Rows: a null id returns the empty string and never calls the lookup. A lookup that
        /// returns null also yields the empty string. A found path is passed through unchanged.
        /// </summary>
        [Theory]
        [InlineData(null, "never", "", false)]
        [InlineData("t1", null, "", true)]
        [InlineData("t1", "/templates/wedding.zip", "/templates/wedding.zip", true)]
        public void ResolveLastOpenedTemplateFullPath_NeverReturnsNullAndSkipsTheLookupForNoId(string id, string found, string expected, bool lookedUp)
        {
            bool called = false;

            // The stub records that it ran and checks that it receives the id exactly as given.
            var path = TemplatePathRules.ResolveLastOpenedTemplateFullPath(id, x => { called = true; Assert.Equal(id, x); return found; });

            Assert.Equal(expected, path);
            Assert.Equal(lookedUp, called);
        }
    }
}
