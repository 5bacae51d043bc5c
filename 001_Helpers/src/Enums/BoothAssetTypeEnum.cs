namespace Helpers.Enums;

/// <summary>
/// This enumeration should map exactly to our BoothAssetTypes
/// </summary>
public enum BoothAssetTypeEnum
{
    /// <summary>
    /// Values are fixed and have gaps (no 5, 15 or 19), so do not renumber to fill them.
    /// </summary>
    Settings = 0,
    Template = 1,
    VideoForPreRollAndPostRoll = 2,
    MP3FileForVideoSoundTrack = 3,
    MediaForVirtualAttendant = 4, // IMAGE / GIF / VIDEO
    GIFOverlay = 6,
    VideoImageOverlay = 7,
    GreenScreenOverlay = 8,
    GreenScreenBackground = 9,
    StartScreenImage = 10,
    SayCheeseImage = 11,
    LUTFile = 12,
    DigitalProp = 13,
    Watermark = 14,
    VideoAnimatedOverlayLandscape = 16,
    VideoAnimatedOverlayPortrait = 17,
    VideoAnimatedOverlaySquare = 18,
    StartScreenTemplate = 20,
    CaptureScreenTemplate = 21,
    SharingScreenTemplate = 22,
    /// <summary>
    /// New members need new explicit numbers that are not already in use.
    /// </summary>
    AIPortraitReferenceImage = 23, // Booth-level active AI reference image
    GalleryAssetBannerImage = 24,
    GalleryAssetBreadCrumbProductLogoAndBackdropImage = 25,
    Specific = 26
}
