/*
 * Entry in the shutdown deletion queue, naming an event, asset type and asset id.
 */
using Helpers.Enums;

namespace Helpers.Classes
{
    public class EventAssetToDelete
    {
        public string EventId { get; set; }
        public BoothAssetTypeEnum AssetType { get; set; }
        public string EventAssetId { get; set; }
    }
}
