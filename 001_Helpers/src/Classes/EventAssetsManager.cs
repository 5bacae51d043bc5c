/*
 * Resolves, creates, copies, names and deletes the files of per-event booth assets. These files
 * live in a folder named after the event id under AppDirectories.EventAssets, with PNG previews in
 * its Previews subfolder. Most path getters go through GetAssetFolderForEventId, so asking for a
 * path also creates the event folder when it is missing. An asset id doubles as its file name: the
 * copy and convert methods build a fresh id from a new timestamp, copy the file and preview to the
 * paths derived from it, and return the id. Built-in virtual attendant and video animated overlay
 * assets resolve to shared content folders, and several built-in kinds are passed through
 * unchanged on copy or kept out of the deletion queue. Deletion is deferred: entries are queued in
 * the static EventAssetsToDelete list and their files removed when DeleteEventAssetsInQueue is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Helpers.Classes.EventPreferences;
using Helpers.Enums;
using log4net;
using Helpers.Localization;

namespace Helpers.Classes;

/// <summary>
/// Static-only helper; all its state is in the public static fields
/// FileNamesAndLocalizedNamesDictionary, PrefixesToMatchAndEventAssetTypesDictionary and
/// EventAssetsToDelete, which every caller shares.
/// </summary>
public class EventAssetsManager
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The asset type does not affect the result; the id is used directly as the file name inside
    /// the event folder, so id "X.png" for event "E" maps to "&lt;EventAssets&gt;/E/X.png".
    /// </summary>
    public static string GetAssetFullPathFromAssetId(string eventId, BoothAssetTypeEnum assetType, string assetId)
    {
        return GetAssetFullPathForFileName(eventId, assetType, assetId);
    }

    public static string GetAssetFullPathForFileName(string eventId, BoothAssetTypeEnum assetType, string fileName)
    {
        return Path.Combine(GetAssetFolderForEventId(eventId), fileName);
    }

    /// <summary>
    /// Returns the event's folder under AppDirectories.EventAssets, creating it first when missing.
    /// A failure to create it is only logged, so the path is returned even if the folder could not
    /// be created.
    /// </summary>
    public static string GetAssetFolderForEventId(string eventId)
    {
        var assetFolder = Path.Combine(AppDirectories.EventAssets, eventId);

        if (!Directory.Exists(assetFolder))
        {
            try
            {
                DirectoryUtility.CreateDirectoryAndMakeSureItExists(assetFolder);
            }
            catch (Exception x)
            {
                log.Error("Fatal error. Cannot create asset folder: " + assetFolder, x);
            }
        }

        return assetFolder;
    }

    /// <summary>
    /// Only the event folder is created here, not the AIPresetThumbnails subfolder itself.
    /// </summary>
    public static string GetAIPresetThumbnailCacheFolder(string eventId)
    {
        return Path.Combine(GetAssetFolderForEventId(eventId), "AIPresetThumbnails");
    }

    public static string GetCachedFileNameFromUrl(string imageUrl)
    {
        try
        {
            var imagePath = new Uri(imageUrl).AbsolutePath;
            var fileName = Path.GetFileName(imagePath);
            if (!string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Preview path for a per-event asset: a PNG named after the full id inside Previews, so id
    /// "A.jpg" gives "Previews/A.jpg.png". Sound tracks and LUT files have no preview, and neither
    /// does empty or mp3 virtual attendant media. Those return an empty string, which callers treat
    /// as "no preview".
    /// </summary>
    public static string GetAssetPreviewFullPathFromAssetId(string eventId, BoothAssetTypeEnum assetType, string assetId)
    {
        if (assetType == BoothAssetTypeEnum.MP3FileForVideoSoundTrack || assetType == BoothAssetTypeEnum.LUTFile)
        {
            return string.Empty;
        }

        if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                return string.Empty;
            }

            // Lower-casing first makes the check case-insensitive, and it matches the letters
            // "mp3" at the end with or without a dot, so "CLIP.MP3" returns empty.
            if (assetId.ToLower().EndsWith("mp3", StringComparison.Ordinal))
            {
                return string.Empty;
            }
        }

        // Unlike GetAssetPreviewFolderForAssetType, this path creates the Previews folder, so a
        // preview can be written there directly; a creation failure is only logged.
        var previewFolder = Path.Combine(GetAssetFolderForEventId(eventId), "Previews");
        if (!Directory.Exists(previewFolder))
        {
            try
            {
                DirectoryUtility.CreateDirectoryAndMakeSureItExists(previewFolder);
            }
            catch (Exception x)
            {
                log.Error("Fatal error. Cannot create asset Previews folder: " + previewFolder, x);
            }
        }

        return Path.Combine(previewFolder, assetId + ".png");
    }

    /// <summary>
    /// Moves a legacy V7 asset into the event's folder under a new event asset id and returns that
    /// id. It returns null when the id is empty or its V7 file path cannot be resolved. Built-in
    /// virtual attendant media and built-in video animated overlays are not copied; their built-in
    /// ids are generated from names parsed out of the V7 id and returned. All other assets,
    /// including built-in digital props, get a fresh timestamp id and have their file, and their
    /// preview when there is one, copied to the new paths.
    /// </summary>
    public static string ConvertAssetV7ToNewEventAsset(string eventId, BoothAssetTypeEnum assetType, EventAssetTypeEnum eventAssetType, string assetId)
    {
        if (string.IsNullOrEmpty(assetId))
        {
            return null;
        }

        var assetFullPath = AssetManager.GetAssetFullPathForAssetV7Id(assetType, assetId);
        if (string.IsNullOrEmpty(assetFullPath))
        {
            return null;
        }

        string assetName;

        if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant && Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(assetId))
        {
            var virtualAttendantFolderName = Asset.GetVirtualAttendantFolderNameFromV7Id(assetId);
            var virtualAttendantFileName = Asset.GetVirtualAttendantFileNameFromV7Id(assetId);
            return EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(virtualAttendantFolderName, virtualAttendantFileName);
        }

        // A built-in digital prop differs only in where its name comes from; it then falls through
        // to the normal copy below.
        if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(assetId))
        {
            assetName = Asset.GetDigitalPropFileNameFromId(assetId);
        }
        else if ((assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape ||
                  assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                  assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare) && Asset.IsAssetV7IdForVideoAnimatedOverlayBuiltInAsset(assetId))
        {
            assetName = Asset.GetVideoAnimatedOverlayFileNameFromV7Id(assetId);
            return EventAsset.GenerateVideoAnimatedOverlayBuiltInEventAssetId(assetName);
        }
        else
        {
            // For ordinary assets the original name is recovered from the V7 file path and reused
            // in the new id.
            assetName = AssetManager.GetAssetV7NameFromFullPath(assetFullPath);
        }

        string assetThumbnailFullPath;
        // LUT files have no preview, so an empty source path skips the preview copy further down.
        if (assetType == BoothAssetTypeEnum.LUTFile)
        {
            assetThumbnailFullPath = string.Empty;
        }
        else
        {
            assetThumbnailFullPath = AssetManager.GetAssetV7PreviewFullPath(assetType, assetId);
        }

        // The new id combines a fresh timestamp, the event asset type and the old base name and
        // extension. Because the id is also the file name, both the new file path and the new
        // preview path are derived from it.
        var timeStampId = EventAsset.GetNewTimeStampId(false);
        var oldFileNameWithoutExtension = Path.GetFileNameWithoutExtension(assetName);
        var extension = Path.GetExtension(assetName);
        var newEventAssetId = EventAsset.BuildEventAssetId(timeStampId, eventAssetType, oldFileNameWithoutExtension, extension, false);
        var newAssetFullPath = GetAssetFullPathForFileName(eventId, assetType, newEventAssetId);
        string newAssetThumbnailFullPath = null;

        // The destination preview is only resolved when a source preview exists.
        // GetAssetPreviewFullPathFromAssetId can still return empty here, e.g. for virtual
        // attendant mp3 media, and then no preview is copied.
        if (!string.IsNullOrEmpty(assetThumbnailFullPath))
        {
            newAssetThumbnailFullPath = GetAssetPreviewFullPathFromAssetId(eventId, assetType, newEventAssetId);
        }

        if (!string.IsNullOrEmpty(assetFullPath) && !string.IsNullOrEmpty(newAssetFullPath))
        {
            DirectoryUtility.CopyFile(assetFullPath, newAssetFullPath);
        }

        if (!string.IsNullOrEmpty(assetThumbnailFullPath) && !string.IsNullOrEmpty(newAssetThumbnailFullPath))
        {
            DirectoryUtility.CopyFile(assetThumbnailFullPath, newAssetThumbnailFullPath);
        }

        return newEventAssetId;
    }

    /// <summary>
    /// Resolves an asset id to a file path: built-in virtual attendant and video animated overlay
    /// ids map into their shared content locations, and anything else maps to a file of that name
    /// in the event folder. An empty id gives an empty string and any exception gives null, so
    /// callers test with string.IsNullOrEmpty to cover both.
    /// </summary>
    public static string GetAssetFullPathForAssetId(string eventId, string assetId)
    {
        if (string.IsNullOrEmpty(assetId))
        {
            return string.Empty;
        }

        try
        {
            if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(assetId))
            {
                return EventAsset.GetVirtualAttendantFileFullPathFromId(assetId);
            }

            if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(assetId))
            {
                return EventAsset.GetVideoAnimatedOverlayFileFullPathFromId(assetId);
            }

            return Path.Combine(GetAssetFolderForEventId(eventId), assetId);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Unlike GetAssetPreviewFullPathFromAssetId, this variant knows where built-in previews live
    /// and does not create the Previews folder. Sound tracks, LUT files, and virtual attendant
    /// media that resolves to no path or to an mp3 have no preview and yield an empty string.
    /// </summary>
    public static string GetAssetPreviewFullPath(string eventId, BoothAssetTypeEnum assetType, string assetId)
    {
        if (assetType == BoothAssetTypeEnum.MP3FileForVideoSoundTrack || assetType == BoothAssetTypeEnum.LUTFile)
        {
            return string.Empty;
        }

        if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant)
        {
            var assetFullPath = GetAssetFullPathForAssetId(eventId, assetId);
            if (string.IsNullOrEmpty(assetFullPath))
            {
                return string.Empty;
            }

            // The test runs on the resolved full path, so a built-in mp3 is caught here as well as
            // an event one.
            if (assetFullPath.ToLower().EndsWith("mp3", StringComparison.Ordinal))
            {
                return string.Empty;
            }

            // Built-in virtual attendant previews sit in a Previews folder inside that attendant's
            // content folder, named after the media file plus ".png".
            if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(assetId))
            {
                var virtualAttendantDirectory = AppDirectories.VirtualAttendantContent;
                var virtualAttendantFolderName = EventAsset.GetVirtualAttendantFolderNameFromId(assetId);
                var virtualAttendantFileName = EventAsset.GetVirtualAttendantFileNameFromId(assetId);
                return Path.Combine(virtualAttendantDirectory, virtualAttendantFolderName, "Previews", virtualAttendantFileName + ".png");
            }
        }
        else if (assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape ||
                 assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                 assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare)
        {
            if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(assetId))
            {
                var videoAnimatedOverlayDirectory = AppDirectories.VideoAnimatedOverlaysContent;
                var videoAnimatedOverlayFileName = Path.GetFileNameWithoutExtension(Asset.GetVideoAnimatedOverlayFileNameFromV7Id(assetId));
                // The base name loses its last two characters, so ids that differ only in those
                // characters share one JPEG preview. For example, "starsAB.mp4" becomes "starsAB",
                // then "stars", giving "Previews/stars.jpg" under the overlays content folder.
                var videoAnimatedOverlayFileNameWithoutOrientation = videoAnimatedOverlayFileName.Substring(0, videoAnimatedOverlayFileName.Length - 2);
                return Path.Combine(videoAnimatedOverlayDirectory, "Previews", videoAnimatedOverlayFileNameWithoutOrientation + ".jpg");
            }
        }

        // Virtual attendant media and overlays that are not built in reach this point too and use
        // "<id>.png" in the event's Previews folder.
        var previewFolder = GetAssetPreviewFolderForAssetType(eventId, assetType);
        return Path.Combine(previewFolder, assetId + ".png");
    }

    /// <summary>
    /// The asset type is not used; every type shares the event's Previews folder. Only the event
    /// folder is created here, not Previews itself.
    /// </summary>
    public static string GetAssetPreviewFolderForAssetType(string eventId, BoothAssetTypeEnum assetType)
    {
        return Path.Combine(GetAssetFolderForEventId(eventId), "Previews");
    }

    /// <summary>
    /// Create an asset from a file on disk.
    /// Choose a fixedTimeStampId only to rebuild a saved event. Use null to generate a new one.
    /// </summary>
    public static EventAsset CreateEventAssetFromFile(string eventId, BoothAssetTypeEnum assetType, EventAssetTypeEnum eventAssetType, string assetFileFullPath, string fixedTimeStampId)
    {
        try
        {
            // An empty path returns null without logging; a path to a missing file is logged
            // first.
            if (string.IsNullOrEmpty(assetFileFullPath))
            {
                return null;
            }

            if (!File.Exists(assetFileFullPath))
            {
                log.Error("File doesn't exist and cannot generate asset: " + assetFileFullPath);
                return null;
            }

            var eventAsset = new EventAsset(eventId);
            var fileName = Path.GetFileName(assetFileFullPath);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            // Without a fixed timestamp the asset generates its own id; with one, the id is built
            // from that timestamp plus the type and the source file's base name and extension.
            if (string.IsNullOrEmpty(fixedTimeStampId))
            {
                eventAsset.GenerateAndSetEventAssetId(eventAssetType, fileNameWithoutExtension, extension);
            }
            else
            {
                eventAsset.Id = EventAsset.BuildEventAssetId(fixedTimeStampId, eventAssetType, fileNameWithoutExtension, extension, false);
            }

            eventAsset.Type = assetType;
            eventAsset.FileName = fileName;
            // FullPath must be set after Id, since the destination file name is the id;
            // LegacyFullPath keeps the source path.
            eventAsset.FullPath = GetAssetFullPathFromAssetId(eventId, assetType, eventAsset.Id);
            eventAsset.LegacyFullPath = assetFileFullPath;
            // This repeats the folder creation outside GetAssetFolderForEventId's logging catch,
            // so any exception from it ends in the catch below and the method returns null.
            var assetFolderDirectory = Path.GetDirectoryName(eventAsset.FullPath);
            if (!Directory.Exists(assetFolderDirectory))
            {
                DirectoryUtility.CreateDirectoryAndMakeSureItExists(assetFolderDirectory);
            }

            // The copy overwrites an existing file with the same id.
            File.Copy(assetFileFullPath, eventAsset.FullPath, true);
            // Preview generation comes after the copy, so the asset's file already exists at
            // FullPath.
            eventAsset.GeneratePreviewIfNecessary();
            return eventAsset;
        }
        catch (Exception x)
        {
            // Any failure above, including in the copy or preview generation, is logged and turned
            // into a null result; a file copied before the failure is left in place.
            log.Error("Cannot generate asset from file: " + assetFileFullPath, x);
            return null;
        }
    }

    /// <summary>
    /// Describes an asset that already exists, without copying anything, or returns null when the
    /// id does not resolve to a path. Built-in virtual attendant media and overlays are flagged
    /// IsBuiltInAsset, and overlays also get their LocalizedName. A built-in digital prop only
    /// takes its file name from the id and is not flagged.
    /// </summary>
    public static EventAsset GetAssetByTypeAndAssetId(string eventId, BoothAssetTypeEnum assetType, string assetId)
    {
        var assetFullPath = GetAssetFullPathForAssetId(eventId, assetId);
        var isBuiltInAsset = false;
        var localizedName = string.Empty;

        if (string.IsNullOrEmpty(assetFullPath))
        {
            return null;
        }

        string assetName;
        if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant && EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(assetId))
        {
            assetName = EventAsset.GetVirtualAttendantFileNameFromId(assetId);
            isBuiltInAsset = true;
        }
        else if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(assetId))
        {
            assetName = Asset.GetDigitalPropFileNameFromId(assetId);
        }
        else if ((assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape ||
                  assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                  assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare) && EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(assetId))
        {
            assetName = EventAsset.GetVideoAnimatedOverlayFileNameFromId(assetId);
            isBuiltInAsset = true;
            //built-in assets have the localized name stored in a dictionary, so we can use that instead of the file name
            var fileName = Path.GetFileNameWithoutExtension(assetName);
            // The localized-name key is the overlay file name with the last two characters of its
            // base name dropped, e.g. "heartsAB.mp4" becomes "hearts.mp4". A name that shortens to
            // anything but a key of FileNamesAndLocalizedNamesDictionary throws
            // KeyNotFoundException out of this method.
            var shortFileName = fileName.Substring(0, fileName.Length - 2);
            var shortFileNameWithExtension = shortFileName + Path.GetExtension(assetName);
            localizedName = FileNamesAndLocalizedNamesDictionary[shortFileNameWithExtension];
            // The path is switched to the ".vao" file of the same name, matching the FullPath that
            // GetVideoAnimatedOvelayBuiltInAssets builds for built-in overlays.
            assetFullPath = assetFullPath.Replace(".mp4", ".vao");
        }
        else
        {
            // Everything else takes its name from the prefix and timestamp parsing in
            // GetAssetNameFromFullPath.
            assetName = GetAssetNameFromFullPath(assetFullPath);
        }

        // FileInfo does not throw when the file is missing; it reports a fixed placeholder time,
        // so an id with no file still yields an asset.
        var lastWriteTime = new FileInfo(assetFullPath).LastWriteTime;

        return new EventAsset(eventId)
        {
            Id = assetId, Type = assetType, FileName = assetName, FullPath = assetFullPath, LastWriteTime = lastWriteTime, IsBuiltInAsset = isBuiltInAsset, LocalizedName = localizedName
        };
    }

    public static
        EventAsset GetAssetByTypeAssetIdAndLoadIcon(string eventId,
            BoothAssetTypeEnum assetType,
            string assetId)
    {
        var asset = GetAssetByTypeAndAssetId(eventId, assetType, assetId);
        // The icon is loaded only when an asset was found; a null result is passed through.
        asset?.LoadIcon();

        return asset;
    }

    /// <summary>
    /// Copies an asset from one event's folder into another's under a new id and returns that id,
    /// or null when the old id is empty, cannot be resolved or has no extension. Built-in virtual
    /// attendant ids, in either V7 or new form, and built-in digital prop ids are returned
    /// unchanged, and nothing is copied for them.
    /// </summary>
    public static string CopyEventAssetToNewEvent(string oldEventId, string newEventId, BoothAssetTypeEnum assetType, EventAssetTypeEnum eventAssetType, string oldAssetId)
    {
        if (string.IsNullOrEmpty(oldAssetId))
        {
            return null;
        }

        if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant && (Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(oldAssetId) || EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(oldAssetId)))
        {
            return oldAssetId;
        }

        if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(oldAssetId))
        {
            return oldAssetId;
        }

        var oldAssetFullPath = GetAssetFullPathForAssetId(oldEventId, oldAssetId);
        if (string.IsNullOrEmpty(oldAssetFullPath))
        {
            return null;
        }

        // The base name for the new id comes from parsing the old file name, while the extension
        // comes from the old full path.
        var oldAssetName = GetAssetNameFromFullPath(oldAssetFullPath);

        string oldAssetThumbnailFullPath;
        if (assetType == BoothAssetTypeEnum.LUTFile)
        {
            oldAssetThumbnailFullPath = string.Empty;
        }
        else
        {
            oldAssetThumbnailFullPath = GetAssetPreviewFullPath(oldEventId, assetType, oldAssetId);
        }

        var timeStampId = EventAsset.GetNewTimeStampId(false);
        var extension = Path.GetExtension(oldAssetFullPath);

        // A path without an extension returns null before any file is written.
        if (string.IsNullOrEmpty(extension))
        {
            return null;
        }

        var oldFileNameWithoutExtension = Path.GetFileNameWithoutExtension(oldAssetName);
        var newAssetEventAssetId = EventAsset.BuildEventAssetId(timeStampId, eventAssetType, oldFileNameWithoutExtension, extension, false);
        var newAssetFullPath = GetAssetFullPathFromAssetId(newEventId, assetType, newAssetEventAssetId);
        string newAssetThumbnailFullPath = null;

        // The destination preview is only resolved when the old preview path is non-empty; both
        // copies below are skipped for empty paths.
        if (!string.IsNullOrEmpty(oldAssetThumbnailFullPath))
        {
            newAssetThumbnailFullPath = GetAssetPreviewFullPathFromAssetId(newEventId, assetType, newAssetEventAssetId);
        }

        if (!string.IsNullOrEmpty(oldAssetFullPath) && !string.IsNullOrEmpty(newAssetFullPath))
        {
            DirectoryUtility.CopyFile(oldAssetFullPath, newAssetFullPath);
        }

        if (!string.IsNullOrEmpty(oldAssetThumbnailFullPath) && !string.IsNullOrEmpty(newAssetThumbnailFullPath))
        {
            DirectoryUtility.CopyFile(oldAssetThumbnailFullPath, newAssetThumbnailFullPath);
        }

        return newAssetEventAssetId;
    }

    /// <summary>
    /// Appends "_2", so prefix "ABC" becomes "ABC_2"; GetAssetNameFromFullPath treats that final
    /// "2" as the first character of the timestamp id that follows the prefix.
    /// </summary>
    public static string BuildPrefixBeforeTimeStampIdToMatch(string prefix)
    {
        return prefix + "_2";
    }

    /// <summary>
    /// Extracts clean asset name from full file path by parsing asset type prefix and timestamp.
    /// Handles single asset (prefix_timestamp_filename.ext) and multi asset (prefix_timestamp-N_filename.ext) formats.
    /// </summary>
    public static string GetAssetNameFromFullPath(string assetFullPath)
    {
        const int indexNotFound = -1;
        var assetFileName = Path.GetFileName(assetFullPath);
        EventAssetTypeEnum? eventAssetType = null;
        int? assetFileStartOffset = null;
        int? resultStartIndex = null;
        var prefixIndex = 0;
        var matchFound = false;
        var matchedPrefixWithoutTimeStampId = false;

        // First pass: the file name starts with one of the "_2"-suffixed prefixes, and the first
        // key found in dictionary enumeration order wins. assetFileStartOffset is the key length
        // minus one, the index of that trailing "2" where the timestamp starts; e.g. key "ABC_2"
        // gives offset 4.
        foreach (var prefix in PrefixesToMatchAndEventAssetTypesDictionary)
        {
            if (assetFileName.StartsWith(prefix.Key, StringComparison.Ordinal))
            {
                eventAssetType = prefix.Value;
                assetFileStartOffset = prefix.Key.Length - 1;
                resultStartIndex = assetFileStartOffset.Value;
                matchFound = true;
                break;
            }
        }

        // Second pass: the prefix appears later in the name. The first pass already ruled out a
        // match at index 0, so prefixIndex here is at least 1, and the timestamp starts at
        // prefixIndex plus the offset.
        if (!matchFound)
        {
            foreach (var prefix in PrefixesToMatchAndEventAssetTypesDictionary)
            {
                prefixIndex = assetFileName.IndexOf(prefix.Key, StringComparison.Ordinal);
                if (prefixIndex >= 0)
                {
                    eventAssetType = prefix.Value;
                    assetFileStartOffset = prefix.Key.Length - 1;
                    resultStartIndex = prefixIndex + assetFileStartOffset.Value;
                    matchedPrefixWithoutTimeStampId = true;
                    matchFound = true;
                    break;
                }
            }
        }


        if (eventAssetType.HasValue && assetFileStartOffset.HasValue && resultStartIndex.HasValue)
        {
            // These two types are read in the multi-asset form; every other type is read as a
            // single asset.
            var isMultiAssetList = eventAssetType.Value == EventAssetTypeEnum.BoomerangSoundTrack || eventAssetType.Value == EventAssetTypeEnum.MediaForVirtualAttendant;
            string indexedTimeStampId;

            // The timestamp is cut only when TimeStampIdLength characters remain after its start;
            // a shorter name yields an empty timestamp instead of an exception.
            if (resultStartIndex.Value + EventAsset.TimeStampIdLength <= assetFileName.Length)
            {
                indexedTimeStampId = assetFileName.Substring(resultStartIndex.Value, EventAsset.TimeStampIdLength);
            }
            else
            {
                indexedTimeStampId = string.Empty;
            }

            if (isMultiAssetList)
            {
                // The original file name starts TimeStampIdLength plus 5 characters after
                // assetFileStartOffset, counted from the start of the file name; e.g. offset 4 and
                // a timestamp length of T give index T + 9.
                var indexWithAssetNumber = assetFileStartOffset.Value + EventAsset.TimeStampIdLength + 5;
                if (indexWithAssetNumber <= assetFileName.Length)
                {
                    return assetFileName.Substring(indexWithAssetNumber);
                }

                // When the name is too short to hold that part, the fallback is the timestamp plus
                // the file's extension, and failing that the whole file name.
                if (!string.IsNullOrEmpty(indexedTimeStampId))
                {
                    return indexedTimeStampId + Path.GetExtension(assetFileName);
                }

                return assetFileName;
            }

            // For a single asset found mid-name, the text before the prefix is returned, minus the
            // one separator character in front of it. For example, "logo_ABC_2..." matches at
            // index 5 and returns "logo".
            if (matchedPrefixWithoutTimeStampId && prefixIndex != indexNotFound)
            {
                return assetFileName.Substring(0, prefixIndex - 1);
            }

            // A single asset whose name starts with the prefix is named by its timestamp id, which
            // is empty when the name was too short.
            return indexedTimeStampId;
        }

        // Names that match no prefix are only parsed when they are ZIP files, compared
        // case-insensitively. The text after the first "-" is returned, or the whole name when
        // there is none, because IndexOf gives -1 and Substring(0) keeps everything. Anything else
        // returns an empty string.
        if (Path.GetExtension(assetFileName).ToLower() == ".zip")
        {
            var idx = assetFileName.IndexOf("-", StringComparison.Ordinal);
            return assetFileName.Substring(idx + 1);
        }

        return string.Empty;
    }

    public static string GetAssetIdFromFullPath(string assetFullPath)
    {
        // For event files the id is just the file name, the inverse of the event-folder case of
        // GetAssetFullPathForAssetId.
        return Path.GetFileName(assetFullPath);
    }

    /// <summary>
    /// Deletes the files and previews of the assets queued for deletion.
    /// </summary>
    public static void DeleteEventAssetsInQueue()
    {
        // Each queued entry is resolved to its file and preview paths the same way the asset's
        // paths were built. The queue is read but not cleared, so a second call visits the same
        // entries and skips files that are already gone through the File.Exists checks.
        foreach (var eventAssetToDelete in EventAssetsToDelete)
        {
            var assetFullPath = GetAssetFullPathForAssetId(eventAssetToDelete.EventId, eventAssetToDelete.EventAssetId);
            string assetPreviewFullPath;

            // LUT files have no preview to delete.
            if (eventAssetToDelete.AssetType == BoothAssetTypeEnum.LUTFile)
            {
                assetPreviewFullPath = string.Empty;
            }
            else
            {
                // Resolving the preview path may create the event and Previews folders as a side
                // effect, even while deleting.
                assetPreviewFullPath = GetAssetPreviewFullPathFromAssetId(eventAssetToDelete.EventId, eventAssetToDelete.AssetType, eventAssetToDelete.EventAssetId);
            }

            if (!string.IsNullOrEmpty(assetFullPath) && File.Exists(assetFullPath))
            {
                DirectoryUtility.DeleteFile(assetFullPath, 150, 5);
            }

            if (!string.IsNullOrEmpty(assetPreviewFullPath) && File.Exists(assetPreviewFullPath))
            {
                DirectoryUtility.DeleteFile(assetPreviewFullPath, 150, 5);
            }
        }
    }

    /// <summary>
    /// Records an asset for deletion and returns true in every case, including when it is skipped.
    /// Built-in virtual attendant, video animated overlay and theme template ids are never queued.
    /// Queuing the same asset twice adds two entries; the second deletion then finds no file and
    /// does nothing.
    /// </summary>
    public static bool QueueEventAssetToBeDeletedAtShutdown(string eventId, BoothAssetTypeEnum assetType, string eventAssetId)
    {
        if (EventAsset.IsAssetIdForVirtualAttendantBuiltInAsset(eventAssetId))
        {
            //do not delete built-in virtual attendant assets
            return true;
        }

        if (EventAsset.IsAssetIdForVideoAnimatedOverlayBuiltInAsset(eventAssetId))
        {
            //do not delete built-in video animated overlay assets
            return true;
        }

        if (EventAsset.IsAssetIdForThemeTemplateBuiltInAsset(eventAssetId))
        {
            //theme assets are not stored in an event specific folder so they cannot be deleted on shutdown
            //the user has to use the manual clear assets option
            return true;
        }

        var eventAssetToDelete = new EventAssetToDelete
        {
            EventId = eventId, AssetType = assetType, EventAssetId = eventAssetId
        };

        EventAssetsToDelete.Add(eventAssetToDelete);
        return true;
    }

    /// <summary>
    /// Lists the event folder's files that match searchPattern as non-built-in assets, with the
    /// given type assigned to every one regardless of the file. Files whose details cannot be read
    /// are logged and left out, so the list can be shorter than the file count.
    /// </summary>
    public static List<Asset> GetAssetsByType(string eventId, BoothAssetTypeEnum assetType, string searchPattern)
    {
        var files = Directory.GetFiles(GetAssetFolderForEventId(eventId), searchPattern);

        // Non multi asset have number of files == number of assets
        var eventAssetsList = new List<Asset>(capacity: files.Count());

        foreach (var file in files)
        {
            try
            {
                var assetId = GetAssetIdFromFullPath(file);
                var assetName = GetAssetNameFromFullPath(file);
                var lastWriteTime = new FileInfo(file).LastWriteTime;

                var asset = new EventAsset(eventId) { Id = assetId, Type = assetType, FileName = assetName, FullPath = file, IsBuiltInAsset = false, LastWriteTime = lastWriteTime };

                eventAssetsList.Add(asset);
            }
            catch (Exception)
            {
                log.Error("Error while trying to add asset file to list. File name: " + file);
            }
        }

        return eventAssetsList;
    }

    /// <summary>
    /// Keys are the base overlay file names that built-in overlay names reduce to once the last two
    /// characters of their base name are dropped; GetVideoAnimatedOvelayBuiltInAssets builds one
    /// asset per key. Values are localized names read from GlobalText once, when the static field
    /// is initialized, so later changes to GlobalText do not reach them.
    /// </summary>
    public static Dictionary<string, string> FileNamesAndLocalizedNamesDictionary = new()
    {
        { "bokeh.mp4", GlobalText.Instance.VideoAnimatedOverlayName_Bokeh },
        { "hearts.mp4", GlobalText.Instance.VideoAnimatedOverlayName_Hearts },
        { "sparkle.mp4", GlobalText.Instance.VideoAnimatedOverlayName_Sparkle },
        { "stars.mp4", GlobalText.Instance.VideoAnimatedOverlayName_Stars }
    };

    /// <summary>
    /// Builds the built-in overlay assets for the requested orientation, and any video type other
    /// than Landscape or Portrait is treated as square. The suffix lookup throws if the video type
    /// is missing from Asset.VideoTypesAndBuiltInSuffixesDictionary. Assets carry the current
    /// AppSettings event id.
    /// </summary>
    public static List<Asset> GetVideoAnimatedOvelayBuiltInAssets(VideoTypeEnum videoType)
    {
        var assets = new List<Asset>();
        var videoTypePostFix = Asset.VideoTypesAndBuiltInSuffixesDictionary[videoType];
        BoothAssetTypeEnum overlayTypeEnum = videoType switch
        {
            VideoTypeEnum.Landscape => BoothAssetTypeEnum.VideoAnimatedOverlayLandscape,
            VideoTypeEnum.Portrait => BoothAssetTypeEnum.VideoAnimatedOverlayPortrait,
            _ => BoothAssetTypeEnum.VideoAnimatedOverlaySquare
        };

        foreach (var originalFileName in FileNamesAndLocalizedNamesDictionary.Keys)
        {
            // FileName keeps the ".mp4" extension, and the id is generated from it, while FullPath
            // points at the ".vao" file. For example, "hearts.mp4" with suffix S gives FileName
            // "heartsS.mp4" and FullPath "<overlays content>/heartsS.vao".
            var fileNameCorrectOrientation = Path.GetFileNameWithoutExtension(originalFileName) + videoTypePostFix + Path.GetExtension(originalFileName);
            var fileName = Path.GetFileNameWithoutExtension(originalFileName) + videoTypePostFix + ".vao";
            var fullPath = Path.Combine(AppDirectories.VideoAnimatedOverlaysContent, fileName);
            // A missing ".vao" file does not throw here; FileInfo reports a placeholder time.
            var lastWriteTime = new FileInfo(fullPath).LastWriteTime;
            //built-in assets have the localized name stored in a dictionary, so we can use that instead of the file name
            var localizedName = FileNamesAndLocalizedNamesDictionary[originalFileName];

            var asset = new EventAsset(AppSettings.Instance.EventId)
            {
                Type = overlayTypeEnum, FileName = fileNameCorrectOrientation, FullPath = fullPath, IsBuiltInAsset = true, LastWriteTime = lastWriteTime, LocalizedName = localizedName
            };
            asset.GenerateAndSetIdForVideoAnimatedOverlayBuiltInEventAsset(fileNameCorrectOrientation);

            assets.Add(asset);
        }

        return assets;
    }

    /// <summary>
    /// Maps each "_2"-suffixed file name prefix to the asset type it marks;
    /// GetAssetNameFromFullPath scans it in enumeration order and takes the first match. A
    /// duplicate key would make the collection initializer throw during type initialization, so
    /// every prefix must be distinct.
    /// </summary>
    public static Dictionary<string, EventAssetTypeEnum> PrefixesToMatchAndEventAssetTypesDictionary = new()
    {
#pragma warning disable CS0618 // Type or member is obsolete
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangAfterRecordingVideoFileNamePrefix), EventAssetTypeEnum.BoomerangAfterRecordingVideo },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangBeforeRecordingVideoFileNamePrefix), EventAssetTypeEnum.BoomerangBeforeRecordingVideo },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangAnimatedVideoOverlayPortrait), EventAssetTypeEnum.VideoAnimatedOverlayPortrait },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangAnimatedVideoOverlayLandscape), EventAssetTypeEnum.VideoAnimatedOverlayLandscape },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangAnimatedVideoOverlaySquare), EventAssetTypeEnum.VideoAnimatedOverlaySquare },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangSoundTrackFileNamePrefix), EventAssetTypeEnum.BoomerangSoundTrack },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.BoomerangImageOverlayFileNamePrefix), EventAssetTypeEnum.BoomerangImageOverlay },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.GifImageOverlayFileNamePrefix), EventAssetTypeEnum.GifImageOverlay },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.VideoImageOverlayFileNamePrefix), EventAssetTypeEnum.VideoImageOverlay },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.VideoPostRollVideoFileNamePrefix), EventAssetTypeEnum.VideoPostRollVideo },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.VideoPreRollVideoFileNamePrefix), EventAssetTypeEnum.VideoPreRollVideo },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.CustomFilterFileNamePrefix), EventAssetTypeEnum.LUTFile },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.GreenScreenBackgroundFileNamePrefix), EventAssetTypeEnum.GreenScreenBackground },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.GreenScreenOverlayFileNamePrefix), EventAssetTypeEnum.GreenScreenImageOverlay },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.StartScreenImageFileNamePrefix), EventAssetTypeEnum.StartScreenImage },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.CustomStickerFileNamePrefix), EventAssetTypeEnum.CustomSticker },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.VirtualAttendantFileNamePrefix), EventAssetTypeEnum.MediaForVirtualAttendant },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.StartScreenTemplateFileNamePrefix), EventAssetTypeEnum.StartScreenTemplate },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.SharingScreenTemplateFileNamePrefix), EventAssetTypeEnum.SharingScreenTemplate },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.SayCheeseImageFileNamePrefix), EventAssetTypeEnum.SayCheeseImage },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.WatermarkFileNamePrefix), EventAssetTypeEnum.Watermark },
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.StartScreenButtonPhotoFileNamePrefix), EventAssetTypeEnum.StartScreenButtonImage },
#pragma warning restore CS0618
        { BuildPrefixBeforeTimeStampIdToMatch(LBEventPreferences.AIPortraitReferenceImageFileNamePrefix), EventAssetTypeEnum.AIPortraitReferenceImage }
    };

    /// <summary>
    /// Deletion queue shared by every caller: QueueEventAssetToBeDeletedAtShutdown appends to it,
    /// DeleteEventAssetsInQueue reads it, and nothing in this class removes entries.
    /// </summary>
    public static List<EventAssetToDelete> EventAssetsToDelete = new List<EventAssetToDelete>();

    /// <summary>
    ///     Get built-in virtual attendant media from the given virtual attendant folder
    /// </summary>
    /// <param name="virtualAttendantFolderName"></param>
    /// <returns></returns>
    public static List<EventAsset> GetVirtualAttendantBuiltInAssets(string virtualAttendantFolderName)
    {
        // Without a folder name, Path.Combine would list the content root itself, so an empty list
        // is returned with a warning instead.
        if (string.IsNullOrEmpty(virtualAttendantFolderName))
        {
            log.Warn("GetVirtualAttendantBuiltInAssets called with null or empty virtualAttendantFolderName");
            return new List<EventAsset>();
        }

        // Only the top level of the folder is listed, and Directory.GetFiles throws if the folder
        // does not exist; the exception is not caught here.
        var files = Directory.GetFiles(Path.Combine(AppDirectories.VirtualAttendantContent, virtualAttendantFolderName));
        var eventAssetsList = new List<EventAsset>();

        foreach (var file in files)
        {
            // Extensions are compared lower-cased, so ".MP4" counts; every other file is skipped.
            var extension = Path.GetExtension(file).ToLower();

            if (extension != ".mp3" && extension != ".mp4")
            {
                continue;
            }

            var lastWriteTime = new FileInfo(file).LastWriteTime;
            var fileName = Path.GetFileName(file);

            var asset = new EventAsset(AppSettings.Instance.EventId)
            {
                Type = BoothAssetTypeEnum.MediaForVirtualAttendant, FileName = fileName, FullPath = file, IsBuiltInAsset = true, LastWriteTime = lastWriteTime
            };

            // The id is built from the folder and file name, which GetAssetFullPathForAssetId and
            // GetAssetPreviewFullPath later read back to find the file and its preview.
            asset.GenerateAndSetIdForVirtualAttendantBuiltInEventAsset(virtualAttendantFolderName, fileName);

            eventAssetsList.Add(asset);
        }

        return eventAssetsList;
    }
}
