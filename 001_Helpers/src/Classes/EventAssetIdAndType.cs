/*
 * Plain holder pairing an event asset id with its asset type and a URL.
 */
using Helpers.Enums;

namespace Helpers.Classes;

public class EventAssetIdAndType
{
    public string Id { get; set; }
    public EventAssetTypeEnum Type { get; set; }
    public string Url { get; set; }
}
