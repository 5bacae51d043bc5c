/*
 * Builds fixed lookup tables that translate built-in asset keys and folder names between two
 * naming schemes, in both directions. The constructor fills each forward dictionary by hand and
 * derives its reverse by swapping keys and values. The two plain folder-name string properties are
 * not assigned here.
 */
using System.Collections.Generic;
using System.Linq;

namespace Helpers.Classes.EventPreferences
{
    public class LBEventPreferencesHelper
    {
        public string AppleVirtualAttendantFolderName { get; set; }

        public string WindowsVirtualAttendantFolderName { get; set; }

        /// <summary>
        /// Forward map from built-in overlay keys to relative .mov paths. Each key is the
        /// EventAsset prefix, the separator and a file name whose _L, _P or _S suffix selects the
        /// Landscape, Portrait or Square folder.
        /// </summary>
        public Dictionary<string, string> BuiltInDslrBoothAndLumaBoothVideoAnimatedOverlayAssets { get; private set; }

        /// <summary>
        /// The reverse of the overlay map: a .mov path leads back to its built-in key.
        /// </summary>
        public Dictionary<string, string> BuiltInLumaBoothAndDslrBoothVideoAnimatedOverlayAssets { get; private set; }

        /// <summary>
        /// Forward folder-name map. Every entry maps a name to itself except the mirror-booth video
        /// entry.
        /// </summary>
        public Dictionary<string, string> DslrBoothAndLumaBoothVirtualAttendantFolderNames { get; private set; }

        public Dictionary<string, string> LumaBoothAndDslrBoothVirtualAttendantFolderNames { get; private set; }

        public LBEventPreferencesHelper()         {
            // Keys and paths do not share spellings. For example, the key ending "sparkle_S.mp4"
            // maps to "VideoOverlays/Square/sparkles-hevc.mov", so any lookup must use the exact
            // stored strings.
            this.BuiltInDslrBoothAndLumaBoothVideoAnimatedOverlayAssets = new Dictionary<string, string>() {

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}bokeh_L.mp4", "VideoOverlays/Landscape/bokeh-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}hearts_L.mp4", "VideoOverlays/Landscape/hearts-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}sparkle_L.mp4", "VideoOverlays/Landscape/sparkles-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}stars_L.mp4", "VideoOverlays/Landscape/stars-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}bokeh_P.mp4", "VideoOverlays/Portrait/bokeh-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}hearts_P.mp4", "VideoOverlays/Portrait/hearts-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}sparkle_P.mp4", "VideoOverlays/Portrait/sparkles-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}stars_P.mp4", "VideoOverlays/Portrait/stars-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}bokeh_S.mp4", "VideoOverlays/Square/bokeh-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}hearts_S.mp4", "VideoOverlays/Square/hearts-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}sparkle_S.mp4", "VideoOverlays/Square/sparkles-hevc.mov" },

                { $"{EventAsset.VideoAnimatedOverlayBuiltInEventAssetPrefix}{EventAsset.BuiltInEventAssetSeparator}stars_S.mp4", "VideoOverlays/Square/stars-hevc.mov" },
            };

            // ToDictionary throws on a duplicate key. Every value in the forward overlay map must
            // therefore stay unique, or the constructor fails. This line must also run after the
            // forward map is built.
            this.BuiltInLumaBoothAndDslrBoothVideoAnimatedOverlayAssets = this.BuiltInDslrBoothAndLumaBoothVideoAnimatedOverlayAssets.ToDictionary(a => a.Value, a => a.Key);

            this.DslrBoothAndLumaBoothVirtualAttendantFolderNames = new Dictionary<string, string>() {

                { "Audio - American Female", "Audio - American Female" },

                { "Audio - American Male", "Audio - American Male" },

                { "Audio - British Female", "Audio - British Female" },

                { "Audio - British Male", "Audio - British Male" },

                { "Audio - Deutsch Female", "Audio - Deutsch Female" },

                { "Audio - Deutsch Male", "Audio - Deutsch Male" },

                { "Video - Mirror Booth White", "Horizontal Video - Mirror Booth White" },

                { "Portrait Video - Mirror Booth", "Portrait Video - Mirror Booth" },
            };

            // This reverse map has the same uniqueness rule. For example, "Horizontal Video -
            // Mirror Booth White" maps back to "Video - Mirror Booth White", the only entry whose
            // two names differ.
            this.LumaBoothAndDslrBoothVirtualAttendantFolderNames = this.DslrBoothAndLumaBoothVirtualAttendantFolderNames.ToDictionary(a => a.Value, a => a.Key);
        }
    }
}
