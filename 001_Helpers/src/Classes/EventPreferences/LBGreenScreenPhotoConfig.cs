/*
 * Places a photo inside a green-screen background, linked to that background by BackgroundAssetId.
 * The integer rectangle has no unit or origin defined here.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBGreenScreenPhotoConfig
    {
        public string BackgroundAssetId { get; set; }

        public int Top { get; set; }

        public int Left { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
