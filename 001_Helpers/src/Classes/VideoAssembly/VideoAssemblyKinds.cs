/*
 * Choices for overlay kind, animated or image, and for keeping original audio or going silent.
 */
namespace Helpers.Classes.VideoAssembly;

public enum VideoOverlayKind
{
    Animated,
    Image,
}

public enum VideoAudioSource
{
    KeepOriginal,
    Silent,
}
