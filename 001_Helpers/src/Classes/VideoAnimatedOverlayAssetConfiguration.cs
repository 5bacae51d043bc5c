namespace Helpers.Classes
{
    public class VideoAnimatedOverlayAssetConfiguration
    {
        public string AssetId { get; set; }
        public int Opacity { get; set; }
        public bool IsCustomColorEnabled { get; set; } // if this is false only AssetId and Opacity properties should be used to create the overaly
        public string CustomColor { get; set; }
        public bool IsLoopEnabled { get; set; }

        public int VideoType { get; set; }

        /// <summary>
        /// New configurations start with VideoType 1. A deserialized value replaces it.
        /// </summary>
        public VideoAnimatedOverlayAssetConfiguration()
        {
            VideoType = 1; //Overlay
        }
    }
}
