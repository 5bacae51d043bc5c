using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Helpers.Enums;
using NanoidDotNet;

namespace Helpers.Classes;

/// <summary>
/// Setters raise change notifications so that gallery bindings refresh. LocalizedName additionally
/// notifies HasLocalizedName, because that property is computed and has no setter of its own.
/// </summary>
public class Asset : BaseClass
{
    /// <summary>
    /// Combination of pseudo-random and time based nanoid
    /// Introduced in v7. This will be the main identifier. All other identifiers will
    /// either be converted to this new identifier for existing records, or generated new
    /// in the case of brand new assets not yet recorded in any prior version of dslrBooth.
    /// </summary>
    private string _id;
    public string Id
    {
        get => _id;
        set
        {
            _id = value;
            NotifyPropertyChanged(nameof(Id));
        }
    }

    /// <summary>
    /// This will be a value not stored in json. It's to be used in
    /// Asset Generation, where the values of the Asset are being
    /// built from an event.
    /// </summary>
    public bool IsEventAsset { get; set; }
    
    /// <summary>
    /// This will be a value not stored in json. It's to be used in
    /// Asset Generation where the Event id can be stored for teh
    /// Guest Content Server to use
    /// </summary>
    public string EventId { get; set; }
    
    /// <summary>
    /// For storing a value that the user cannot delete. Used for the Gallery.
    /// </summary>
    private bool _isBuiltInAsset;
    public bool IsBuiltInAsset
    {
        get => _isBuiltInAsset;
        set
        {
            _isBuiltInAsset = value;
            NotifyPropertyChanged(nameof(IsBuiltInAsset));
        }
    }
    
    /// <summary>
    /// Asset Type
    /// </summary>
    private BoothAssetTypeEnum _type;
    public BoothAssetTypeEnum Type
    {
        get => _type;
        set
        {
            _type = value;
            NotifyPropertyChanged(nameof(Type));
        }
    }

    /// <summary>
    /// Can be used in the Gallery when displayed and even updated by the users
    /// (such as with Virtual Attendant). It can also be used when a Template
    /// is creating this file for special naming.
    /// </summary>
    public bool HasLocalizedName => !string.IsNullOrEmpty(LocalizedName);

    private string _localizedName;
    public string LocalizedName
    {
        get => _localizedName;
        set
        {
            _localizedName = value;
            NotifyPropertyChanged(nameof(LocalizedName));
            NotifyPropertyChanged(nameof(HasLocalizedName));
            
            // Setting LocalizedName to null or empty leaves CompactedFileName at its previous
            // value. It does not fall back to the compacted file name.
            if (HasLocalizedName)
            {
                CompactedFileName = LocalizedName;
            }
        }
    }
    
    /// <summary>
    /// File name of the asset used. This is the raw full filename including
    /// extension.
    /// </summary>
    private string _fileName;
    public string FileName
    {
        get => _fileName;
        set
        {
            _fileName = value;
            NotifyPropertyChanged(nameof(FileName));
            // Setting FileName always recomputes CompactedFileName, which replaces a LocalizedName
            // copied there earlier. The localized display name therefore survives only if
            // LocalizedName is set after FileName.
            GenerateCompactedFileName();
        }
    }
    
    /// <summary>
    /// Needed for the Gallery where the FileName is too long to properly display.
    /// </summary>
    private const int _maxFileNameLength = 25;
    /// <summary>
    /// Needed for the Gallery where the FileName is too long to properly display.
    /// </summary>
    private string _compactedFileName;
    public string CompactedFileName
    {
        get => _compactedFileName;
        set
        {
            _compactedFileName = value;
            NotifyPropertyChanged(nameof(CompactedFileName));
        }
    }
    
    /// <summary>
    /// This is the full path to the Asset.
    /// </summary>
    private string _fullPath;
    public string FullPath
    {
        get => _fullPath;
        set
        {
            _fullPath = value;
            NotifyPropertyChanged(nameof(FullPath));
        }
    }

    /// <summary>
    /// Last Date/Time that the Asset was updated. May not be accurate.
    /// </summary>
    private DateTime _lastWriteTime;
    public DateTime LastWriteTime
    {
        get => _lastWriteTime;
        set
        {
            _lastWriteTime = value;
            NotifyPropertyChanged(nameof(LastWriteTime));
        }
    }

    /// <summary>
    /// In case a $Legacy File needs to be processed in a Template
    /// </summary>
    public string LegacyFullPath { get; set; }

    /// <summary>
    /// For displaying a thumbnail or icon of the Asset for use in the Gallery.
    /// </summary>
    private BitmapImage _icon;
    public BitmapImage Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            NotifyPropertyChanged(nameof(Icon));
        }
    }
    
    /// <summary>
    /// This is used in the Gallery for for cosmetic/visual purposes
    /// </summary>
    private bool _isFirst;
    public bool IsFirst
    {
        get => _isFirst;
        set
        {
            _isFirst = value;
            NotifyPropertyChanged(nameof(IsFirst));
        }
    }
    
    /// <summary>
    /// For the Gallery's use in the UI when it's time to update what
    /// Asset is selected
    /// </summary>
    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            NotifyPropertyChanged(nameof(IsSelected));
        }
    }
    
    /// <summary>
    /// This is used in the Gallery so that the end user can easily tell
    /// an Asset is not an Image or Video, and instead is an MP3 file.
    /// </summary>
    private bool _isMP3File;
    public bool IsMP3File
    {
        get => _isMP3File;
        set
        {
            _isMP3File = value;
            NotifyPropertyChanged(nameof(IsMP3File));
        }
    }

    private void GenerateCompactedFileName()
    {
        if (string.IsNullOrEmpty(FileName))
        {
            CompactedFileName = string.Empty;
            return;
        }

        // Only names longer than 25 characters are shortened. The stem keeps 25 minus the
        // extension length minus one characters, then gets "..." and the extension. Example: a
        // 40-character name ending in ".png" keeps 20 stem characters, giving 20 + 3 + 4 = 27
        // characters.
        if (FileName.Length > _maxFileNameLength)
        {
            var extension = Path.GetExtension(FileName);
            // Substring throws when the stem is shorter than the computed length. An extension of
            // 25 or more characters keeps no stem characters. No exception
            // is caught here, so it reaches the FileName setter.
            CompactedFileName =
                Path.GetFileNameWithoutExtension(FileName).Substring(0, Math.Max(0, _maxFileNameLength - extension.Length - 1)) +
                "..." + extension;
            return;
        }

        CompactedFileName = FileName;
    }

    /// <summary>
    /// This never throws. Any failure, including a null FileName or an unreadable preview, leaves
    /// Icon null. MP3 files are flagged instead of getting an icon.
    /// </summary>
    public void LoadIcon()
    {
        try
        {
            var fi = new FileInfo(FileName);
            // The extension comparison is case insensitive, so ".MP3" is also treated as audio.
            if (fi.Extension.ToLower() == ".mp3")
            {
                IsMP3File = true;
                Icon = null;
                return;
            }

            // The icon is read from the generated preview, never from FullPath. If
            // GeneratePreviewIfNecessary has not run, the icon stays null.
            var previewFullPath =
                GetAssetPreviewFullPath();
            if (File.Exists(previewFullPath))
            {
                Icon = WpfImageUtility.ToBitmapImageWaitForUnlock(
                    previewFullPath, 0, true);
            }
            else
            {
                Icon = null;
            }
        }
        catch (Exception)
        {
            Icon = null;
        }
    }
    
    /// <summary>
    /// This is shared by generation and validation. Changing it makes every existing id of the old
    /// length fail IsV7NanoId.
    /// </summary>
    public static int AssetIdLength = 25;

    /// <summary>
    /// This will allow customers to see "VA" and know that an Asset
    /// is built-in to the Virtual Attendant folder. Therefore, we
    /// can remove the file name when we need to process the asset
    /// where as we cannot do that when it's a file the user generated.
    /// </summary>
    public static string VirtualAttendantBuiltInAssetV7Prefix = "VA";

    public static string DigitalPropBuiltInAssetV7Prefix = "DP";

    public static string VideoAnimatedOverlayBuiltInAssetV7Prefix = "AO";
    
    /// <summary>
    /// For built-in assets provided out of the box that are referenced
    /// in the do-not-touch folders, this allows dslrBooth to be sent a source
    /// of an Asset and allows dslrBooth to know it needs to go to an entire do-not-touch folder,
    /// or just a file within it.
    /// </summary>
    /// <remarks>Example: Virtual Attendant</remarks>
    public static char BuiltInAssetV7Separator = '|';
    /// <summary>
    /// The suffix that indicates that the asset is for a video type of
    /// the aspect ratio represented in the title. Needed for the
    /// Animated Overlays to be displayed properly
    /// </summary>
    public static Dictionary<VideoTypeEnum, string> VideoTypesAndBuiltInSuffixesDictionary =
        new()
        {
            { VideoTypeEnum.Landscape, "_L" },
            { VideoTypeEnum.Portrait, "_P" },
            { VideoTypeEnum.Square, "_S" }
        };

    /// <summary>
    /// The suffix that indicates that the asset is for a video type of
    /// the aspect ratio represented in the title. Needed for the
    /// Animated Overlays to be properly, but this is only for
    /// when a customer makes their own
    /// </summary>
    public static Dictionary<VideoTypeEnum, string> VideoTypesAndCustomSuffixesDictionary =
        new()
        {
            { VideoTypeEnum.Landscape, "-landscape" },
            { VideoTypeEnum.Portrait, "-portrait" },
            { VideoTypeEnum.Square, "-square" }
        };

    public static char AssetIdSeparator = '-';

    public static string GetNewV7NanoId()
    {
        // The alphabet must stay identical to the one IsV7NanoId checks against. Otherwise newly
        // generated ids would fail validation.
        return Nanoid.Generate(
            "_0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ",
            Asset.AssetIdLength);
    }

    public void GenerateAndSetV7NanoId()
    {
        Id = GetNewV7NanoId();
    }

    public static bool IsV7NanoId(string id)
    {
        // This checks only length and alphabet. Any 25-character string made of these characters
        // passes, whether or not it came from Nanoid.
        if (string.IsNullOrEmpty(id) || id.Length != AssetIdLength)
        {
            return false;
        }

        foreach (var c in id)
        {
            if ("_0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(c) < 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Unlike LoadIcon, this has no exception handling. A null FileName or a failing thumbnail
    /// generation propagates to the caller.
    /// </summary>
    public void GeneratePreviewIfNecessary()
    {
        var fileInfo = new FileInfo(FileName);
        if (fileInfo.Extension.ToLower() == ".mp3")
        {
            return;
        }

        var needsPreviewThumb = false;
        var needsPreviewVideo = false;
        // LUT files, soundtracks, gallery banner and logo images, and any type not listed get no
        // preview.
        switch (this.Type)
        {
            case BoothAssetTypeEnum.DigitalProp:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.GIFOverlay:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.GreenScreenBackground:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.GreenScreenOverlay:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.LUTFile:
                return;
            case BoothAssetTypeEnum.MediaForVirtualAttendant:
                needsPreviewVideo = true;
                break;
            case BoothAssetTypeEnum.MP3FileForVideoSoundTrack:
                return;
            case BoothAssetTypeEnum.SayCheeseImage:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.StartScreenImage:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.VideoForPreRollAndPostRoll:
                needsPreviewVideo = true;
                break;
            case BoothAssetTypeEnum.VideoImageOverlay:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.Watermark:
                needsPreviewThumb = true;
                break;
            case BoothAssetTypeEnum.VideoAnimatedOverlayLandscape:
                needsPreviewVideo = true;
                break;
            case BoothAssetTypeEnum.VideoAnimatedOverlayPortrait:
                needsPreviewVideo = true;
                break;
            case BoothAssetTypeEnum.VideoAnimatedOverlaySquare:
                needsPreviewVideo = true;
                break;
            case BoothAssetTypeEnum.GalleryAssetBannerImage:
            case BoothAssetTypeEnum.GalleryAssetBreadCrumbProductLogoAndBackdropImage:
                return;
            default:
                return;
        }

        string previewFullPath = GetAssetPreviewFullPath();
        
        // check for folder existence
        DirectoryUtility.CreateDirectoryAndMakeSureItExists(
            Path.GetDirectoryName(previewFullPath));

        if (needsPreviewThumb)
        {
            // The source is FullPath, while the preview location depends on Type and Id. Both must
            // be set before calling.
            WpfImageUtility.GenerateThumb(FullPath,
                previewFullPath,
                205, true, false);
        }
        else if (needsPreviewVideo)
        {
            VideoUtility.CreateAnimatedVideoThumb(FullPath, previewFullPath);
        }
    }
    
    /// <summary>
    /// Matching is ordinal and case sensitive on the prefix followed by the separator, so "va|..."
    /// does not match. A null assetId throws NullReferenceException.
    /// </summary>
    public static bool IsAssetV7IdForVirtualAttendantBuiltInAsset(string assetId)
    {
        return assetId.StartsWith(
            $"{VirtualAttendantBuiltInAssetV7Prefix}{BuiltInAssetV7Separator}",
            StringComparison.Ordinal);
    }

    public static bool IsAssetV7IdForDigitalPropBuiltInAsset(string assetId)
    {
        return assetId.StartsWith(
            $"{DigitalPropBuiltInAssetV7Prefix}{BuiltInAssetV7Separator}",
            StringComparison.Ordinal);
    }

    public static bool IsAssetV7IdForVideoAnimatedOverlayBuiltInAsset(string assetId)
    {
        return assetId.StartsWith(
            $"{VideoAnimatedOverlayBuiltInAssetV7Prefix}{BuiltInAssetV7Separator}",
            StringComparison.Ordinal);
    }
    
    public static string GetVirtualAttendantFileFullPathFromV7Id(string assetId)
    {
        // The id is expected in the form prefix|folder|file. With fewer than three parts, indexing
        // throws IndexOutOfRangeException. A '|' inside the file name would cut the name short.
        string[] splitParams = assetId.Split(Asset.BuiltInAssetV7Separator);
        var folderName = splitParams[1];
        var fileName = splitParams[2];
        return Path.Combine(
            AppDirectories.VirtualAttendantContent,
            folderName,
            fileName);
    }

    public static string GetVirtualAttendantFileNameFromV7Id(string assetId)
    {
        return assetId.Split(Asset.BuiltInAssetV7Separator)[2];
    }
    
    public static string GetVirtualAttendantFolderNameFromV7Id(string assetId)
    {
        return assetId.Split(Asset.BuiltInAssetV7Separator)[1];
    }

    public void GenerateAndSetIdForDigitalPropBuiltInAsset(string fileName)
    {
        // The resulting id never passes IsV7NanoId, because '|' is outside the nanoid alphabet.
        // This keeps built-in ids distinguishable from generated ones.
        Id = $"{DigitalPropBuiltInAssetV7Prefix}{BuiltInAssetV7Separator}{fileName}";
    }

    /// <summary>
    /// The id is expected in the form prefix|file, and the file name is taken from the second part.
    /// Any text after a further '|' is dropped, and an id without a separator throws.
    /// </summary>
    public static string GetDigitalPropFileFullPathFromId(string assetId)
    {
        string[] splitParams = assetId.Split(Asset.BuiltInAssetV7Separator);
        var fileName = splitParams[1];
        return Path.Combine(
            AppDirectories.DigitalPropFolder,
            fileName);
    }
    
    /// <summary>
    /// Same prefix|file layout as the digital prop ids, rooted in the animated overlay content
    /// folder.
    /// </summary>
    public static string GetVideoAnimatedOverlayFileFullPathFromV7Id(string assetId)
    {
        string[] splitParams = assetId.Split(Asset.BuiltInAssetV7Separator);
        var fileName = splitParams[1];
        return Path.Combine(
            AppDirectories.VideoAnimatedOverlaysContent,
            fileName);
    }

    public static string GetDigitalPropFileNameFromId(string assetId)
    {
        return assetId.Split(Asset.BuiltInAssetV7Separator)[1];
    }
    
    public static string GetVideoAnimatedOverlayFileNameFromV7Id(string assetId)
    {
        return assetId.Split(Asset.BuiltInAssetV7Separator)[1];
    }

    public string GetAssetPreviewFullPath()
    {
        string previewFullPath = string.Empty;
        // Event assets are stored per event, so they need EventId. Other assets are located by
        // Type and Id alone.
        if (this.IsEventAsset == false)
        {
            previewFullPath = AssetManager.GetAssetV7PreviewFullPath(this.Type, this.Id);
        }
        else
        {
            previewFullPath = EventAssetsManager.GetAssetPreviewFullPath(this.EventId, Type, this.Id);
        }

        return previewFullPath;
    }
}
