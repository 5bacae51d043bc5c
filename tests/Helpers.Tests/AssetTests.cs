/*
 * Checks how event asset ids are built and read back, how asset files are copied into and between
 * event folders and queued for deletion, and how assets from the older v7 catalogue map to event
 * assets. EventAssetIdTests works only on strings and path rules. EventAssetFilesTests and
 * AssetCatalogueTests write real files under AppDirectories and use a new event id per test, so
 * their folders do not collide. Built-in assets, named by a prefix and pipe-separated parts,
 * resolve into fixed content folders. In the cases tested they keep their id when copied or
 * converted, and are not queued for deletion.
 */
using System;
using System.IO;
using System.Linq;
using Helpers.Classes;
using Helpers.Enums;
using Xunit;

namespace Helpers.Tests
{
    public class EventAssetIdTests
    {
        /// <summary>
        /// A fixed timestamp id, so the expected ids can be spelled out in full.
        /// </summary>
        private const string Ts = "20240105_093015123";

        /// <summary>
        /// The layouts differ by kind: a prefix then the timestamp; "_thumb" inside the prefix when
        /// thumb is true; the timestamp, "_xxx_" and the name with space and '!' stripped; for
        /// templates the name first, with hyphens in place of underscores; name, orientation and
        /// kind before the timestamp; and for Settings no prefix at all, leaving "_" and the
        /// timestamp.
        /// </summary>
        [Theory]
        [InlineData(EventAssetTypeEnum.GifImageOverlay, "party", ".png", false, "gif_overlay_20240105_093015123.png")]
        [InlineData(EventAssetTypeEnum.VideoPreRollVideo, "intro", ".png", true, "pre_roll_video_thumb_20240105_093015123.png")]
        [InlineData(EventAssetTypeEnum.BoomerangSoundTrack, "My Song!", ".mp3", false, "sound_track_20240105_093015123_xxx_MySong.mp3")]
        [InlineData(EventAssetTypeEnum.Template, "Wedding", ".zip", false, "Wedding-20240105-093015123.zip")]
        [InlineData(EventAssetTypeEnum.VideoAnimatedOverlayPortrait, "hearts", ".mp4", false, "hearts_portrait_boomerang_video_overlay_20240105_093015123.mp4")]
        [InlineData(EventAssetTypeEnum.Settings, "x", ".json", false, "_20240105_093015123.json")]
        public void BuildEventAssetId_UsesTheLayoutOfEachAssetKind(EventAssetTypeEnum type, string name, string ext, bool thumb, string expected)
        {
            Assert.Equal(expected, EventAsset.BuildEventAssetId(Ts, type, name, ext, thumb));
        }

        /// <summary>
        /// What is read back depends on the kind: sound tracks and attendant media give the name
        /// with its extension, landscape overlays give the bare name, and a green screen background
        /// gives the timestamp id.
        /// </summary>
        [Theory]
        [InlineData(EventAssetTypeEnum.BoomerangSoundTrack, "My Song", ".mp3", "MySong.mp3")]
        [InlineData(EventAssetTypeEnum.MediaForVirtualAttendant, "hello", ".mp4", "hello.mp4")]
        [InlineData(EventAssetTypeEnum.VideoAnimatedOverlayLandscape, "stars", ".mp4", "stars")]
        [InlineData(EventAssetTypeEnum.GreenScreenBackground, "beach", ".jpg", Ts)]
        public void GetAssetNameFromFullPath_ReadsBackTheNameABuiltIdCarries(EventAssetTypeEnum type, string name, string ext, string expected)
        {
            var id = EventAsset.BuildEventAssetId(Ts, type, name, ext);

            Assert.Equal(expected, EventAssetsManager.GetAssetNameFromFullPath(Path.Combine("/assets", id)));
        }

        /// <summary>
        /// In the first case the text up to the first hyphen is dropped; a plain file name with no
        /// known prefix yields an empty string.
        /// </summary>
        [Theory]
        [InlineData("Vx7abc-Wedding.zip", "Wedding.zip")]
        [InlineData("holiday.png", "")]
        public void GetAssetNameFromFullPath_HandlesNamesWithoutAKnownPrefix(string fileName, string expected)
        {
            Assert.Equal(expected, EventAssetsManager.GetAssetNameFromFullPath(fileName));
        }

        [Fact]
        public void GetNewTimeStampId_IsUniqueOrderedAndOfTheDocumentedLength()
        {
            // Two ids made back to back still differ, so calls made in quick succession get
            // separate ids.
            var first = EventAsset.GetNewTimeStampId(false);
            var second = EventAsset.GetNewTimeStampId(false);
            var template = EventAsset.GetNewTimeStampId(true);

            Assert.NotEqual(first, second);
            Assert.Equal(EventAsset.TimeStampIdLength, first.Length);
            // Position 8 separates the first eight digits from the rest: '_' for ordinary ids, '-'
            // for template ids, as in the layouts of the first theory.
            Assert.Equal('_', first[8]);
            Assert.Equal('-', template[8]);
            // The number grows with each later id, across both the '_' and the '-' form; >= allows
            // a template id made within the same time step as the second.
            Assert.True(EventAsset.GetTimeStampIdAsLong(second) > EventAsset.GetTimeStampIdAsLong(first));
            Assert.True(EventAsset.GetTimeStampIdAsLong(template) >= EventAsset.GetTimeStampIdAsLong(second));
        }

        [Fact]
        public void VirtualAttendantBuiltInId_ResolvesIntoTheSharedContentFolder()
        {
            // Built-in attendant ids carry the content folder name and the file name, and they
            // resolve under VirtualAttendantContent whatever the event id.
            var mp3 = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId("Audio - British Male", "smile.mp3");
            var mp4 = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId("Audio - British Male", "wave.mp4");

            Assert.True(EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(mp3));
            Assert.Equal(Path.Combine(AppDirectories.VirtualAttendantContent, "Audio - British Male", "smile.mp3"),
                         EventAssetsManager.GetAssetFullPathForAssetId("ev", mp3));
            // An mp3 gets no preview path, while an mp4 gets a .png in the Previews subfolder,
            // named after the whole file name.
            Assert.Equal(string.Empty, EventAssetsManager.GetAssetPreviewFullPath("ev", BoothAssetTypeEnum.MediaForVirtualAttendant, mp3));
            Assert.Equal(Path.Combine(AppDirectories.VirtualAttendantContent, "Audio - British Male", "Previews", "wave.mp4.png"),
                         EventAssetsManager.GetAssetPreviewFullPath("ev", BoothAssetTypeEnum.MediaForVirtualAttendant, mp4));
        }

        [Fact]
        public void AnimatedOverlayBuiltInId_NamesAnMp4ButResolvesToTheVaoFileAndASharedPreview()
        {
            // The id swaps .vao for .mp4, yet the full path goes back to the .vao file, and the
            // preview drops the _L suffix and uses .jpg.
            var id = EventAsset.GenerateVideoAnimatedOverlayBuiltInEventAssetId("bokeh_L.vao");

            Assert.Equal("animated_overlay|bokeh_L.mp4", id);
            Assert.Equal(Path.Combine(AppDirectories.VideoAnimatedOverlaysContent, "bokeh_L.vao"), EventAssetsManager.GetAssetFullPathForAssetId("ev", id));
            Assert.Equal(Path.Combine(AppDirectories.VideoAnimatedOverlaysContent, "Previews", "bokeh.jpg"),
                         EventAssetsManager.GetAssetPreviewFullPath("ev", BoothAssetTypeEnum.VideoAnimatedOverlayLandscape, id));
        }

        /// <summary>
        /// An empty id means no asset and gives an empty string; an attendant id with a folder but
        /// no file part cannot be resolved and gives null.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("virtual_attendant|FolderWithoutFile", null)]
        public void GetAssetFullPathForAssetId_ReturnsEmptyForNoIdAndNullForAnUnresolvableOne(string id, string expected)
        {
            Assert.Equal(expected, EventAssetsManager.GetAssetFullPathForAssetId("ev", id));
        }
    }

    public class EventAssetFilesTests
    {
        /// <summary>
        /// Each source file lives in its own new folder, so names such as "My Song.mp3" never clash
        /// between tests.
        /// </summary>
        private static string NewSourceFile(string name, string text = "data")
        {
            var path = Path.Combine(TestSandboxA.NewFolder(), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A new event id per call keeps each test's event folder and lookups apart from earlier
        /// runs.
        /// </summary>
        private static string NewEventId() => "ev" + Guid.NewGuid().ToString("N");

        [Fact]
        public void CreateEventAssetFromFile_CopiesIntoTheEventFolderAndCanBeLookedUpAgain()
        {
            var eventId = NewEventId();
            var source = NewSourceFile("My Song.mp3");

            // The fixed timestamp makes the id predictable; the file is copied into the event's
            // folder under EventAssets, while LegacyFullPath keeps the source path.
            var asset = EventAssetsManager.CreateEventAssetFromFile(eventId, BoothAssetTypeEnum.MP3FileForVideoSoundTrack,
                EventAssetTypeEnum.BoomerangSoundTrack, source, "20240105_093015123");
            var again = EventAssetsManager.GetAssetByTypeAndAssetId(eventId, BoothAssetTypeEnum.MP3FileForVideoSoundTrack, asset.Id);

            Assert.Equal("sound_track_20240105_093015123_xxx_MySong.mp3", asset.Id);
            Assert.Equal(Path.Combine(AppDirectories.EventAssets, eventId, asset.Id), asset.FullPath);
            Assert.Equal("data", File.ReadAllText(asset.FullPath));
            Assert.Equal(source, asset.LegacyFullPath);
            Assert.Equal("MySong.mp3", again.FileName);
            Assert.False(again.IsBuiltInAsset);
            // The pattern matches ids of this kind, and the single match shows the lookup sees
            // only the file just created in this new event.
            Assert.Single(EventAssetsManager.GetAssetsByType(eventId, BoothAssetTypeEnum.MP3FileForVideoSoundTrack, "sound_track_*"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("missing.mp3")]
        public void CreateEventAssetFromFile_WithoutASourceFile_ReturnsNull(string name)
        {
            // A null path and a path to a file that was never written both lead to null instead of
            // an asset.
            var path = name == null ? null : Path.Combine(TestSandboxA.NewFolder(), name);

            Assert.Null(EventAssetsManager.CreateEventAssetFromFile(NewEventId(), BoothAssetTypeEnum.MP3FileForVideoSoundTrack,
                EventAssetTypeEnum.BoomerangSoundTrack, path, null));
        }

        [Fact]
        public void CopyEventAssetToNewEvent_CopiesUnderANewIdButSharesBuiltIns()
        {
            var oldEvent = NewEventId();
            var newEvent = NewEventId();
            var asset = EventAssetsManager.CreateEventAssetFromFile(oldEvent, BoothAssetTypeEnum.LUTFile, EventAssetTypeEnum.LUTFile, NewSourceFile("warm.cube"), null);
            var builtIn = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId("Audio - British Male", "smile.mp3");

            // Copying builds a fresh id for the new event and copies the file content; an empty id
            // gives null, and a built-in id comes back unchanged.
            var copyId = EventAssetsManager.CopyEventAssetToNewEvent(oldEvent, newEvent, BoothAssetTypeEnum.LUTFile, EventAssetTypeEnum.LUTFile, asset.Id);

            Assert.NotEqual(asset.Id, copyId);
            // "custom_filters_" is the prefix these LUT file ids start with.
            Assert.StartsWith("custom_filters_", copyId);
            Assert.Equal("data", File.ReadAllText(Path.Combine(AppDirectories.EventAssets, newEvent, copyId)));
            Assert.Null(EventAssetsManager.CopyEventAssetToNewEvent(oldEvent, newEvent, BoothAssetTypeEnum.LUTFile, EventAssetTypeEnum.LUTFile, ""));
            Assert.Equal(builtIn, EventAssetsManager.CopyEventAssetToNewEvent(oldEvent, newEvent,
                BoothAssetTypeEnum.MediaForVirtualAttendant, EventAssetTypeEnum.MediaForVirtualAttendant, builtIn));
        }

        [Fact]
        public void QueuedEventAssets_AreDeletedAtShutdownButBuiltInsAreNeverQueued()
        {
            var eventId = NewEventId();
            var asset = EventAssetsManager.CreateEventAssetFromFile(eventId, BoothAssetTypeEnum.LUTFile, EventAssetTypeEnum.LUTFile, NewSourceFile("cold.cube"), null);
            // The queue is static and may hold entries from other tests, so the count before and
            // after shows the built-in calls return true without adding anything.
            int queuedBefore = EventAssetsManager.EventAssetsToDelete.Count;

            // An attendant built-in, an animated overlay built-in and a start screen id are each
            // accepted without being queued.
            Assert.True(EventAssetsManager.QueueEventAssetToBeDeletedAtShutdown(eventId, BoothAssetTypeEnum.MediaForVirtualAttendant, "virtual_attendant|F|a.mp3"));
            Assert.True(EventAssetsManager.QueueEventAssetToBeDeletedAtShutdown(eventId, BoothAssetTypeEnum.VideoAnimatedOverlayLandscape, "animated_overlay|bokeh_L.mp4"));
            Assert.True(EventAssetsManager.QueueEventAssetToBeDeletedAtShutdown(eventId, BoothAssetTypeEnum.StartScreenImage, "LB BG1"));
            Assert.Equal(queuedBefore, EventAssetsManager.EventAssetsToDelete.Count);

            EventAssetsManager.QueueEventAssetToBeDeletedAtShutdown(eventId, BoothAssetTypeEnum.LUTFile, asset.Id);
            // Running the queue deletes the queued event file from disk.
            EventAssetsManager.DeleteEventAssetsInQueue();

            Assert.False(File.Exists(asset.FullPath));
        }
    }

    public class AssetCatalogueTests
    {
        [Fact]
        public void CreateAssetFromLegacyAsset_StoresTheFileUnderANewIdThatLooksUpAndConvertsToAnEventAsset()
        {
            // The legacy file name ends up in the stored file name, after the new id and a hyphen.
            var legacy = Path.Combine(TestSandboxA.NewFolder(), "beach-day.mp3");
            File.WriteAllText(legacy, "tune");

            var asset = AssetManager.CreateAssetFromLegacyAsset(BoothAssetTypeEnum.MP3FileForVideoSoundTrack, legacy, "ev");
            var eventId = "ev" + Guid.NewGuid().ToString("N");
            // Conversion copies the stored file into the new event's folder under a sound track id
            // built from a new timestamp, keeping the name with its hyphen.
            var eventAssetId = EventAssetsManager.ConvertAssetV7ToNewEventAsset(eventId, BoothAssetTypeEnum.MP3FileForVideoSoundTrack,
                EventAssetTypeEnum.BoomerangSoundTrack, asset.Id);

            Assert.True(Asset.IsV7NanoId(asset.Id));
            Assert.Equal(Path.Combine(AppDirectories.UserAssets, AssetManager.AssetFolderForMP3FileForVideoSoundTrack, asset.Id + "-beach-day.mp3"), asset.FullPath);
            Assert.Equal(asset.FullPath, AssetManager.GetAssetFullPathForAssetV7Id(BoothAssetTypeEnum.MP3FileForVideoSoundTrack, asset.Id));
            Assert.Equal("beach-day.mp3", AssetManager.GetAssetV7NameFromFullPath(asset.FullPath));
            Assert.Matches("^sound_track_\\d{8}_\\d{9}_xxx_beach-day\\.mp3$", eventAssetId);
            Assert.Equal("tune", File.ReadAllText(Path.Combine(AppDirectories.EventAssets, eventId, eventAssetId)));
        }

        /// <summary>
        /// Built-in v7 ids with short prefixes become the long event forms with the rest kept; an
        /// unknown or empty id gives null.
        /// </summary>
        [Theory]
        [InlineData(BoothAssetTypeEnum.MediaForVirtualAttendant, "VA|Audio - British Male|smile.mp3", "virtual_attendant|Audio - British Male|smile.mp3")]
        [InlineData(BoothAssetTypeEnum.VideoAnimatedOverlaySquare, "AO|stars_S.mp4", "animated_overlay|stars_S.mp4")]
        [InlineData(BoothAssetTypeEnum.GIFOverlay, "NoSuchAssetIdXXXXXXXXXXXX", null)]
        [InlineData(BoothAssetTypeEnum.GIFOverlay, "", null)]
        public void ConvertAssetV7ToNewEventAsset_MapsBuiltInsWithoutCopyingAndRejectsUnknownIds(BoothAssetTypeEnum type, string v7Id, string expected)
        {
            Assert.Equal(expected, EventAssetsManager.ConvertAssetV7ToNewEventAsset("ev", type, EventAssetTypeEnum.MediaForVirtualAttendant, v7Id));
        }

        [Fact]
        public void AssetAndTrashCanFolders_CoverTheSameTypesUnderTheSameNames()
        {
            // Every enum value is visited. A type with no asset folder must have no trash folder;
            // the others must sit under UserAssets and UserAssetsTrashCan with the same last
            // segment, match the v7 folder and already exist.
            foreach (BoothAssetTypeEnum type in Enum.GetValues(typeof(BoothAssetTypeEnum)))
            {
                var folder = AssetManager.GetAssetFolderForAssetType(type);
                var trash = AssetManager.GetAssetTraschCanFolderForAssetType(type);

                Assert.Equal(folder == null, trash == null);
                if (folder == null) continue;
                Assert.Equal(Path.Combine(AppDirectories.UserAssets, Path.GetFileName(folder)), folder);
                Assert.Equal(Path.Combine(AppDirectories.UserAssetsTrashCan, Path.GetFileName(folder)), trash);
                Assert.Equal(folder, AssetManager.GetAssetV7FolderForAssetType(type));
                Assert.True(Directory.Exists(folder));
            }
            // Template is one type with no asset folder, so the loop's null branch is reached.
            Assert.Null(AssetManager.GetAssetFolderForAssetType(BoothAssetTypeEnum.Template));
        }

        /// <summary>
        /// A short id and a built-in id with a pipe are both rejected, while a newly generated id
        /// is accepted in each case.
        /// </summary>
        [Theory]
        [InlineData("tooShort")]
        [InlineData("DP|aaaaaaaaaaaaaaaaaaaaaa")]
        public void IsV7NanoId_RejectsMissingShortAndBuiltInIds(string id)
        {
            Assert.False(Asset.IsV7NanoId(id));
            Assert.True(Asset.IsV7NanoId(Asset.GetNewV7NanoId()));
        }
    }
}
