/*
 * Tests LBEventPreferences and its helpers: the JSON names it writes and a round trip through
 * Json.NET, updated_at parsing, colour conversion between ARGB and RGB hex, and the mapping
 * between asset URIs and asset ids. Custom uploads are identified by the tail of their URL path,
 * built-in media by pipe-separated ids, and AI portrait built-ins by their full URL. Further tests
 * check the collection of referenced assets with their types, the old/new id diffs, the
 * local-image check and the default welcome screen's layers. Cdn is a URL under the u1 user and e9
 * event folders, the same pair passed to BuildUriForEventAssetId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers.Classes;
using Helpers.Classes.EventPreferences;
using Helpers.Enums;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Helpers.Tests
{
    public class EventPreferencesTests
    {
        /// <summary>
        /// Passed to SerializeToJson.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(EventPreferencesTests));

        /// <summary>
        /// Ids of assets under this prefix are the path after it, as the "sub/logo.png" case shows.
        /// </summary>
        private const string Cdn = "https://cdn.example/lb/event/u1/e9/";

        [Fact]
        public void SerializeToJson_WritesTheCloudNamesAndRoundTripsWithoutDuplicatingDefaults()
        {
            var prefs = new LBEventPreferences { Name = "Gala", DeviceID = "dev-1", CreatedAt = "2024-01-05T10:00:00Z" };
            prefs.Config.CaptureSettings.Gif.OverlayImages.Add(Cdn + "gif_overlay_1.png");
            // The default survey already holds a question; the round trip must keep exactly one.
            prefs.Config.Survey.Questions[0].Question = "Name?";

            var json = prefs.SerializeToJson(Log);
            // Dates stay strings: default date parsing would rewrite "created_at" in the local format.
            var read = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, DateParseHandling = DateParseHandling.None };
            // Read as a JObject so the raw property names can be checked.
            var doc = JsonConvert.DeserializeObject<JObject>(json, read);
            // Replace makes Json.NET swap out the collections that constructors fill with
            // defaults, instead of appending to them; that is why the Single checks below pass.
            var back = JsonConvert.DeserializeObject<LBEventPreferences>(json, read);

            Assert.Equal("dev-1", (string)doc["device_id"]);
            Assert.Equal("2024-01-05T10:00:00Z", (string)doc["created_at"]);
            // These paths are the cloud names the serializer writes, which can differ from the C#
            // property names.
            Assert.True((bool)doc["config"]["captureSettings"]["boothMode"]["printGif"]);
            Assert.True((bool)doc["config"]["captureSettings"]["boomerang"]["reverse"]);
            Assert.Equal("1280x720", (string)doc["config"]["captureSettings"]["video"]["video_size"]);
            // The computed local time is not written to JSON.
            Assert.Null(doc["updatedAtLocalDateTime"]);

            Assert.Equal("Gala", back.Name);
            Assert.Equal("dev-1", back.DeviceID);
            Assert.Equal("2024-01-05T10:00:00Z", back.CreatedAt);
            // The default layout and timeline appear once, not duplicated by deserialization.
            Assert.Single(back.Config.CaptureSettings.PrintGif.Layouts);
            Assert.Single(back.Config.CaptureSettings.Boomerang.Timelines);
            Assert.Equal(new[] { Cdn + "gif_overlay_1.png" }, back.Config.CaptureSettings.Gif.OverlayImages);
            Assert.Equal("Name?", back.Config.Survey.Questions.Single().Question);
            // The default theme layers and selected filters survive the round trip unchanged.
            Assert.Equal(prefs.Config.GuestUserInterface.StartScreen.ThemeTemplate.Layers.Count, back.Config.GuestUserInterface.StartScreen.ThemeTemplate.Layers.Count);
            Assert.Equal(prefs.Config.Effects.SelectedFilters, back.Config.Effects.SelectedFilters);
            Assert.True(back.Config.Sharing.SharingOptions.IsQrCodeEnabled);
        }

        [Theory]
        [InlineData("2020-01-01T10:00:00+02:00", true)]
        [InlineData("not a date", false)]
        [InlineData(null, false)]
        public void UpdatedAt_HonoursTheOffsetOrFallsBackToNow(string updatedAt, bool parses)
        {
            // Taken before parsing, so a fallback to the current time must land between this value
            // and the check.
            var before = DateTime.Now;

            // A null value is written as "updated_at": null.
            var info = JsonConvert.DeserializeObject<LBEventPreferencesBasicInfo>(new JObject { ["updated_at"] = updatedAt }.ToString());

            if (parses)
                Assert.Equal(new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Utc).ToLocalTime(), info.UpdatedAtLocalDateTime);
            else
                Assert.InRange(info.UpdatedAtLocalDateTime, before, DateTime.Now);
        }

        /// <summary>
        /// "#FFEE4643" loses its first byte, FF, as alpha; a six-digit value is not ARGB and gives
        /// white.
        /// </summary>
        [Theory]
        [InlineData("#FFEE4643", "#EE4643")]
        [InlineData("#EE4643", "#FFFFFF")]
        public void ConvertARGBColorToRGB_DropsAlphaOrFallsBackToWhite(string argb, string rgb)
        {
            Assert.Equal(rgb, LBEventPreferences.ConvertARGBColorToRGB(argb));
        }

        /// <summary>
        /// "#ABC" is zero-padded to "000ABC" and gets an FF alpha; a missing '#' or a non-hex digit
        /// gives opaque white.
        /// </summary>
        [Theory]
        [InlineData("#EE4643", "#FFEE4643")]
        [InlineData("#ABC", "#FF000ABC")]
        [InlineData("EE4643", "#FFFFFFFF")]
        [InlineData("#GG4643", "#FFFFFFFF")]
        public void ConvertRGBColorToARGB_AddsOpacityPadsShortValuesAndRejectsBadHex(string rgb, string argb)
        {
            Assert.Equal(argb, LBEventPreferences.ConvertRGBColorToARGB(rgb));
        }

        /// <summary>
        /// A pipe id or a URL under the AI portrait built-in prefix is returned unchanged; a
        /// relative path or an empty string gives "".
        /// </summary>
        [Theory]
        [InlineData(Cdn + "sub/logo.png", "sub/logo.png")]
        [InlineData("https://cdn.example/a/logo.png", "logo.png")]
        [InlineData("animated_overlay|bokeh_L.mp4", "animated_overlay|bokeh_L.mp4")]
        [InlineData("virtual_attendant|Audio - British Male|smile.mp3", "virtual_attendant|Audio - British Male|smile.mp3")]
        [InlineData("https://booth-assets.example/booth_apps/assets/ai_portraits/a.png", "https://booth-assets.example/booth_apps/assets/ai_portraits/a.png")]
        [InlineData("relative/logo.png", "")]
        [InlineData("", "")]
        public void GetEventAssetIdFromUri_TakesThePathTailOrKeepsBuiltInIds(string url, string id)
        {
            Assert.Equal(id, LBEventPreferences.GetEventAssetIdFromUri(url));
        }

        /// <summary>
        /// bokeh_P maps to the portrait HEVC file and an unknown overlay to ""; a virtual attendant
        /// id gives just its file name; a timestamped upload name becomes a URL on the asset
        /// storage host under u1/e9.
        /// </summary>
        [Theory]
        [InlineData("animated_overlay|bokeh_P.mp4", "VideoOverlays/Portrait/bokeh-hevc.mov")]
        [InlineData("animated_overlay|unknown_P.mp4", "")]
        [InlineData("virtual_attendant|Audio - British Male|smile.mp3", "smile.mp3")]
        [InlineData("https://booth-assets.example/booth_apps/assets/ai_portraits/a.png", "https://booth-assets.example/booth_apps/assets/ai_portraits/a.png")]
        [InlineData("gif_overlay_20240105_093015123.png", "https://asset-storage.example/lb/event/u1/e9/gif_overlay_20240105_093015123.png")]
        [InlineData("", "")]
        public void BuildUriForEventAssetId_MapsBuiltInsAndCustomUploads(string id, string uri)
        {
            Assert.Equal(uri, LBEventPreferences.BuildUriForEventAssetId(new LBEventPreferencesHelper(), id, "u1", "e9"));
        }

        [Fact]
        public void CustomAndBuiltInAssetIds_SurviveTheTripToAUriAndBack()
        {
            // The folder name goes into the virtual attendant ids built below.
            var helper = new LBEventPreferencesHelper { WindowsVirtualAttendantFolderName = "Audio - British Male" };

            var customUri = LBEventPreferences.BuildUriForEventAssetId(helper, "sound_track_20240105_093015123_xxx_song.mp3", "u1", "e9");
            var attendantId = LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri("smile.mp3", helper);

            // The id taken back from the storage URL equals the name the URL was built from.
            Assert.Equal("sound_track_20240105_093015123_xxx_song.mp3", LBEventPreferences.GetEventAssetIdFromUri(customUri));
            Assert.Equal("virtual_attendant|Audio - British Male|smile.mp3", attendantId);
            Assert.Equal("smile.mp3", LBEventPreferences.BuildUriForEventAssetId(helper, attendantId, "u1", "e9"));
            // A URL under the event folder is a custom upload, so the result is its path tail
            // rather than a pipe id.
            Assert.Equal("song.mp3", LBEventPreferences.GetVirtualAttendantEventAssetIdFromUri(Cdn + "song.mp3", helper));
        }

        [Fact]
        public void GetReferencedEventAssets_CollectsCustomUploadsWithTheirTypesAndSkipsBuiltIns()
        {
            var prefs = new LBEventPreferences();
            var c = prefs.Config;
            c.CaptureSettings.Gif.OverlayImages.Add(Cdn + "gif_overlay_1.png");
            c.CaptureSettings.Video.PreRollVideo = Cdn + "pre.mp4";
            c.CaptureSettings.Video.PostRollVideoThumb = Cdn + "post_thumb.png";
            // A built-in pipe id put in a sound track list; it must not be collected.
            c.CaptureSettings.Boomerang.SoundTracks.Add("animated_overlay|bokeh_L.mp4");
            c.CaptureSettings.Boomerang.WindowsVideoOverlays.Add(new LBWindowsVideoOverlay { Path = Cdn + "mine.mov" });
            c.VirtualAttendent.Custom.BeforeCapture.Add("virtual_attendant|Audio - American Male|hi.mp3");
            c.VirtualAttendent.Custom.AfterCapture.Add(Cdn + "cheer.mp4");
            // A bare upload name, already an id, is kept as it stands.
            c.GuestUserInterface.SayCheeseImage = "start_screen_asset_20240105_093015123.png";
            // A name and a relative path: neither is a URL, so neither is collected.
            c.Stickers.CustomStickers.Add("Birthday");
            c.Effects.CustomFilters.Add("relative.cube");
            // Under the built-in AI portrait prefix, so it is skipped.
            c.AIPortraits.Presets.Add(new LBAIPortraitPreset { ImageUrl = LBEventPreferences.AIPortraitsBuiltInAssetUrlPrefix + "/style.png" });
            c.AIPortraits.Presets.Add(new LBAIPortraitPreset
            {
                ImageUrl = Cdn + "preset.png",
                Prompt = new LBAIPortraitPrompt { ReferenceImages = new List<LBAIPortraitReferenceImage> { new() { Url = Cdn + "ref.png" } } },
            });

            // The caller provides the list and the method adds to it.
            var found = new List<EventAssetIdAndType>();
            prefs.GetReferencedEventAssets(found);
            var pairs = found.Select(a => (a.Id, a.Type)).ToList();

            Assert.Contains(("gif_overlay_1.png", EventAssetTypeEnum.GifImageOverlay), pairs);
            Assert.Contains(("pre.mp4", EventAssetTypeEnum.VideoPreRollVideo), pairs);
            Assert.Contains(("post_thumb.png", EventAssetTypeEnum.VideoPostRollVideo), pairs);
            // Windows video overlays are typed as portrait animated overlays.
            Assert.Contains(("mine.mov", EventAssetTypeEnum.VideoAnimatedOverlayPortrait), pairs);
            Assert.Contains(("cheer.mp4", EventAssetTypeEnum.MediaForVirtualAttendant), pairs);
            Assert.Contains(("start_screen_asset_20240105_093015123.png", EventAssetTypeEnum.SayCheeseImage), pairs);
            // A preset image and a prompt reference image both get the reference-image type.
            Assert.Contains(("preset.png", EventAssetTypeEnum.AIPortraitReferenceImage), pairs);
            Assert.Contains(("ref.png", EventAssetTypeEnum.AIPortraitReferenceImage), pairs);
            Assert.DoesNotContain(found, a => a.Id.Contains('|') || a.Id == "Birthday" || a.Id == "relative.cube" || a.Id.Contains("style.png"));
            // Each entry keeps the full source URL next to its id.
            Assert.Equal(Cdn + "pre.mp4", found.Single(a => a.Id == "pre.mp4").Url);
        }

        [Fact]
        public void ReferencedIdDiff_FindsNewAndDroppedIds()
        {
            var prefs = new LBEventPreferences();
            var oldIds = new List<string> { "a", "b" };
            // "c" appears twice in the new list but once in the result.
            var newIds = new List<string> { "b", "c", "c" };

            // New ids are those in the new list but not in the old one; dropped ids are those only
            // in the old list.
            Assert.Equal(new[] { "c" }, prefs.GetNewReferencedEventAssetIds(oldIds, newIds));
            Assert.Equal(new[] { "a" }, prefs.GetEventAssetIdsToBeDeleted(oldIds, newIds));
        }

        [Theory]
        [InlineData(@"C:\photos\party.JPG", true)]
        [InlineData("/tmp/clip.mp4", false)]
        [InlineData("https://cdn.example/party.png", false)]
        [InlineData("noextension", false)]
        [InlineData(null, false)]
        public void IsLocalImageFile_AcceptsOnlyLocalImageExtensions(string path, bool expected)
        {
            // The extension check ignores case, as ".JPG" shows; URLs and null are rejected.
            Assert.Equal(expected, LBEventPreferences.IsLocalImageFile(path));
        }

        [Fact]
        public void DefaultWelcomeScreen_HasSessionButtonsAndBackgroundFoundByName()
        {
            var theme = new LBEventPreferences().Config.GuestUserInterface.StartScreen.ThemeTemplate;

            // The default layers carry these button texts and are looked up by layer name.
            Assert.Equal("Photo", theme.GetTextForStartPrintSessionSessionButton());
            Assert.Equal("GIF", theme.GetTextForStartGIFSessionButton());
            Assert.Equal("Boomerang", theme.GetTextForStartSlowMoOr360SessionButton());
            Assert.Equal("Video", theme.GetTextForStartVideoSessionButton());
            Assert.Equal(LBLayer.ImageType, theme.GetBackgroundImageLayer().Type);

            theme.Layers.RemoveAll(l => l.Name == LBLayer.StartVideoSessionButtonName);
            // With the named layer gone, the lookup returns an empty string rather than throwing.
            Assert.Equal(string.Empty, theme.GetTextForStartVideoSessionButton());
        }
    }
}
