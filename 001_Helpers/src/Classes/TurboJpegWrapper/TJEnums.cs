/*
 * Enums and a native-pointer callback delegate for a TurboJPEG wrapper: color spaces, subsampling,
 * transform operations, and bit flags meant to be combined.
 */
using System;

namespace Helpers.Classes.TurboJpegWrapper;

public delegate int CustomFilter(nint coeffs, nint arrayRegion, nint planeRegion, int componentIndex, int transformIndex, nint transform);

public enum TJColorSpace
{
    RGB,
    YCbCr,
    Gray,
    CMYK,
    YCCK
}

/// <summary>
/// Each value is a single bit, so a combination such as BottomUp | FastDct gives 2 | 2048 = 2050
/// and can still be taken apart.
/// </summary>
[Flags]
public enum TJFlags
{
    None = 0,
    BottomUp = 2,
    FastUpsample = 256,
    NoRealloc = 1024,
    FastDct = 2048,
    AccurateDct = 4096
}

public enum TJSubsamplingOption
{
    Chrominance444,
    Chrominance422,
    Chrominance420,
    Gray,
    Chrominance440,
    Chrominance411
}

public enum TJTransformOperation
{
    None,
    HFlip,
    VFlip,
    Transpose,
    Transverse,
    Rot90,
    Rot180,
    Rot270
}

[Flags]
public enum TJTransformOptions
{
    Perfect = 1,
    Trim = 2,
    Crop = 4,
    Gray = 8,
    NoOutput = 16
}
