/*
 * Codes for event-level asset kinds, given explicit values so a code does not shift when members
 * are added or reordered.
 */
namespace Helpers.Enums;

/// <summary>
/// This enumeration should map exactly to our EventAssetTypes
/// </summary>
public enum EventAssetTypeEnum
{
    Settings = 100,
    Template = 101,
    BoomerangAfterRecordingVideo = 102,
    BoomerangBeforeRecordingVideo = 103,
    /// <summary>
    /// The two thumbnail codes are 502 and 503, exactly 400 above their videos 102 and 103 and
    /// outside the 100 to 126 run the rest use.
    /// </summary>
    BoomerangAfterRecordingVideoThumb = 502,
    BoomerangBeforeRecordingVideoThumb = 503,
    BoomerangImageOverlay = 105,
    BoomerangSoundTrack = 106,
    GifImageOverlay = 107,
    VideoImageOverlay = 108,
    VideoPostRollVideo = 109,
    VideoPreRollVideo = 110,
    LUTFile = 111,
    GreenScreenBackground = 112,
    GreenScreenImageOverlay = 113,
    StartScreenThemeImage = 114,
    CustomSticker = 115,
    MediaForVirtualAttendant = 116,
    StartScreenImage = 117,
    SayCheeseImage = 118,
    Watermark = 119,
    VideoAnimatedOverlayLandscape = 120,
    VideoAnimatedOverlayPortrait = 121,
    VideoAnimatedOverlaySquare = 122,
    StartScreenTemplate = 123,
    SharingScreenTemplate = 124,
    StartScreenButtonImage = 125,
    AIPortraitReferenceImage = 126
}
