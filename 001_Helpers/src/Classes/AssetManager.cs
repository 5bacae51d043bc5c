/*
 * Maps each booth asset type to a named subfolder under the user-assets root or the trash-can
 * root, creating the folder on demand, and builds stored file names as the asset id, a hyphen and
 * the original file name. Lookups by id first let Asset resolve built-in virtual attendant,
 * digital prop and animated video overlay ids; any other id is found by searching the type folder
 * for the first file carrying its prefix. Preview paths point to "<id>.png" in a Previews
 * subfolder, except for soundtrack and LUT types, which get an empty string, and built-in assets,
 * whose previews live in their content folders. Legacy files are migrated by giving them a fresh
 * id and copying them into this layout. Because the folder getters create missing directories,
 * even path-only calls can touch the disk.
 */
using Helpers.Localization;
using Helpers.Enums;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.IO;


namespace Helpers.Classes
{
    public class AssetManager
    {
        /// <summary>
        /// Logger for folder-creation failures, missing assets and failed migrations; none of these
        /// errors is rethrown to callers.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Subfolder names shared by the user-assets and trash-can roots; these are public mutable
        /// statics, so reassigning one moves both live and trashed paths for that type, and files
        /// already stored under the old name are no longer found by the id lookups.
        /// </summary>
        public static string AssetFolderForGIFOverlays = "GIFOverlays";
        public static string AssetFolderForGreenScreenBackgrounds = "GreenScreenBackgrounds";
        public static string AssetFolderForGreenScreenOverlays = "GreenScreenOverlays";
        public static string AssetFolderForLUTFiles = "LUTFiles";
        public static string AssetFolderForMP3FileForVideoSoundTrack = "MP3FilesForVideoSoundTrack";
        public static string AssetFolderForSayCheeseImages = "SayCheeseImages";
        public static string AssetFolderForStartScreenImages = "StartScreenImages";
        public static string AssetFolderForStartVideosForPreRollAndPostRoll = "VideosForPreRollAndPostRoll";
        public static string AssetFolderForStartVideoOverlays = "VideoOverlays";
        public static string AssetFolderForStartVirtualAttendant = "VirtualAttendant";
        public static string AssetFolderForStartDigitalProps = "DigitalProps";
        public static string AssetFolderForStartWatermarks = "Watermarks";
        public static string AssetFolderForAnimatedVideoOverlaysLandscape = "AnimatedVideoOverlaysLandscape";
        public static string AssetFolderForAnimatedVideoOverlaysPortrait = "AnimatedVideoOverlaysPortrait";
        public static string AssetFolderForAnimatedVideoOverlaysSquare = "AnimatedVideoOverlaysSquare";
        public static string AssetFolderForAIPortraitReferenceImages = "AIPortraitReferenceImages";

        /// <summary>
        /// Returns the user-assets folder for a type, creating it if it is missing. A failed
        /// creation is only logged and the path is still returned, so a caller can receive a folder
        /// that does not exist.
        /// </summary>
        public static string GetAssetFolderForAssetType(BoothAssetTypeEnum assetType)
        {
            string assetFolder = null;
            switch (assetType)
            {
                case BoothAssetTypeEnum.GIFOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGIFOverlays);
                    break;
                case BoothAssetTypeEnum.GreenScreenBackground:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGreenScreenBackgrounds);
                    break;
                case BoothAssetTypeEnum.GreenScreenOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGreenScreenOverlays);
                    break;
                case BoothAssetTypeEnum.LUTFile:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForLUTFiles);
                    break;
                case BoothAssetTypeEnum.MP3FileForVideoSoundTrack:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForMP3FileForVideoSoundTrack);
                    break;
                case BoothAssetTypeEnum.SayCheeseImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForSayCheeseImages);
                    break;
                case BoothAssetTypeEnum.StartScreenImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartScreenImages);
                    break;
                case BoothAssetTypeEnum.VideoForPreRollAndPostRoll:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVideosForPreRollAndPostRoll);
                    break;
                case BoothAssetTypeEnum.VideoImageOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVideoOverlays);
                    break;
                case BoothAssetTypeEnum.MediaForVirtualAttendant:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVirtualAttendant);
                    break;
                case BoothAssetTypeEnum.DigitalProp:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartDigitalProps);
                    break;
                case BoothAssetTypeEnum.Watermark:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartWatermarks);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayLandscape:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysLandscape);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayPortrait:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysPortrait);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlaySquare:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysSquare);
                    break;
                case BoothAssetTypeEnum.AIPortraitReferenceImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAIPortraitReferenceImages);
                    break;
                // Unmapped types, including Specific and all template types, return null at once,
                // without logging or touching the disk.
                default:
                    return null;
            }

            // The existence check skips the creation call when the folder is already there.
            if (!string.IsNullOrEmpty(assetFolder))
            {
                if (!System.IO.Directory.Exists(assetFolder))
                {
                    try
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(assetFolder);
                    }
                    catch (System.Exception exc)
                    {
                        // The failure is logged and swallowed, so this method does not throw for
                        // it; later file operations on the missing folder fail instead.
                        log.Error("Fatal error. Cannot create asset folder: " + assetFolder, exc);
                    }
                }
            }
            
            return assetFolder;
        }

        /// <summary>
        /// Same type-to-subfolder mapping as GetAssetFolderForAssetType but rooted at
        /// AppDirectories.UserAssetsTrashCan, so a trashed file keeps its subfolder name; it also
        /// creates the folder on demand and returns null for unmapped types.
        /// </summary>
        public static string GetAssetTraschCanFolderForAssetType(BoothAssetTypeEnum assetType)
        {
            string assetFolder = null;
            switch (assetType)
            {
                case BoothAssetTypeEnum.GIFOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForGIFOverlays);
                    break;
                case BoothAssetTypeEnum.GreenScreenBackground:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForGreenScreenBackgrounds);
                    break;
                case BoothAssetTypeEnum.GreenScreenOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForGreenScreenOverlays);
                    break;
                case BoothAssetTypeEnum.LUTFile:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForLUTFiles);
                    break;
                case BoothAssetTypeEnum.MP3FileForVideoSoundTrack:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForMP3FileForVideoSoundTrack);
                    break;
                case BoothAssetTypeEnum.SayCheeseImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForSayCheeseImages);
                    break;
                case BoothAssetTypeEnum.StartScreenImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartScreenImages);
                    break;
                case BoothAssetTypeEnum.VideoForPreRollAndPostRoll:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartVideosForPreRollAndPostRoll);
                    break;
                case BoothAssetTypeEnum.VideoImageOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartVideoOverlays);
                    break;
                case BoothAssetTypeEnum.MediaForVirtualAttendant:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartVirtualAttendant);
                    break;
                case BoothAssetTypeEnum.DigitalProp:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartDigitalProps);
                    break;
                case BoothAssetTypeEnum.Watermark:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForStartWatermarks);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayLandscape:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForAnimatedVideoOverlaysLandscape);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayPortrait:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForAnimatedVideoOverlaysPortrait);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlaySquare:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForAnimatedVideoOverlaysSquare);
                    break;
                case BoothAssetTypeEnum.AIPortraitReferenceImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssetsTrashCan, AssetFolderForAIPortraitReferenceImages);
                    break;
                default:
                    return null;
            }

            if (!string.IsNullOrEmpty(assetFolder))
            {
                if (!System.IO.Directory.Exists(assetFolder))
                {
                    try
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(assetFolder);
                    }
                    catch (System.Exception exc)
                    {
                        log.Error("Fatal error. Cannot create asset trash can folder: " + assetFolder, exc);
                    }
                }
            }

            return assetFolder;
        }

        /// <summary>
        /// Joins the type folder with a file name that already carries its id prefix. The type must
        /// be a mapped one: an unmapped type gives a null folder, and Path.Combine throws
        /// ArgumentNullException for a null argument.
        /// </summary>
        public static string GetAssetFullPathForFileName(BoothAssetTypeEnum assetType, string fileName)
        {
            string folder = GetAssetFolderForAssetType(assetType);
            return System.IO.Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Resolves an asset id to its file path. Built-in ids for virtual attendant media, digital
        /// props and animated video overlays resolve through Asset without touching the user
        /// folder; any other id is found by searching the type folder. Returns string.Empty for an
        /// empty id, and null when nothing matches or when any step throws, for example when an
        /// unmapped type gives a null folder.
        /// </summary>
        public static string GetAssetFullPathForAssetV7Id(BoothAssetTypeEnum assetType, string assetId)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                return string.Empty;
            }
            try
            {
                // The built-in check runs only for the matching type, so an id that looks built-in
                // is searched as a user asset under any other type.
                if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant && Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(assetId))
                {
                    return Asset.GetVirtualAttendantFileFullPathFromV7Id(assetId);
                }
                if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(assetId))
                {
                    return Asset.GetDigitalPropFileFullPathFromId(assetId);
                }
                // All three orientations share one built-in check; an id that is not built-in
                // falls through to the folder search below.
                if (assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape || 
                    assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                    assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare)
                {
                    if (Asset.IsAssetV7IdForVideoAnimatedOverlayBuiltInAsset(assetId))
                    {
                        return Asset.GetVideoAnimatedOverlayFileFullPathFromV7Id(assetId);
                    }
                }
                string filenamePrefix = GetAssetFileNamePrefix(assetId);
                string folder = GetAssetFolderForAssetType(assetType);
                // Matches names that start with the prefix, e.g. id "a1" gives the pattern
                // "a1-*.*", which finds "a1-logo.png". If several files match, FirstOrDefault
                // takes whichever GetFiles returns first.
                string file = Directory.GetFiles(folder, filenamePrefix + "*.*").FirstOrDefault();
                // A miss is logged but not thrown; the caller receives null.
                if (file == null)
                {
                    log.Error($"Asset not found in assets folder: {folder}. GetFiles: {filenamePrefix}*.*, Type: {assetType}, AssetId: {assetId}");
                }
                return file;
            }
            catch (Exception)
            {
                // Any exception, such as a missing folder raised by GetFiles, is swallowed without
                // logging and reported as null, unlike the string.Empty returned for an empty id.
                return null;
            }
        }

        /// <summary>
        /// Builds the stored file name, e.g. id "a1" and "logo.png" give "a1-logo.png"; the prefix
        /// search in the id lookups depends on this naming.
        /// </summary>
        public static string GetAssetFileName(string assetId, string originalFileName)
        {
            return GetAssetFileNamePrefix(assetId) + originalFileName;
        }

        /// <summary>
        /// A null id yields just "-", because string concatenation treats null as empty.
        /// </summary>
        public static string GetAssetFileNamePrefix(string assetId)
        {
            return assetId + "-";
        }

        /// <summary>
        /// Builds the path where an asset with this id and original name is stored; it does not
        /// check that the file exists, though resolving the folder may create it.
        /// </summary>
        public static string GetAssetV7FullPathFromOriginalFileName(BoothAssetTypeEnum assetType, string assetId, string originalFileName)
        {
            string assetFileName = GetAssetFileName(assetId, originalFileName);
            return GetAssetFullPathForFileName(assetType, assetFileName);
        }

        /// <summary>
        /// Builds "&lt;type folder&gt;/Previews/&lt;id&gt;.png" from the id alone; assetName is
        /// only used to rule out sound files for virtual attendant media. Returns string.Empty when
        /// no preview applies.
        /// </summary>
        public static string GetAssetV7PreviewFullPathFromOriginalFileName(BoothAssetTypeEnum assetType, string assetId, string assetName)
        {
            // Soundtrack MP3s and LUT files get no preview path from this method.
            if (assetType == BoothAssetTypeEnum.MP3FileForVideoSoundTrack ||
                assetType == BoothAssetTypeEnum.LUTFile)
            {
                return string.Empty;
            }
            if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant)
            {
                if (string.IsNullOrEmpty(assetName))
                {
                    return string.Empty;
                }

                // Lowercasing first makes the test case-insensitive, so "Intro.MP3" returns empty;
                // only the trailing letters are compared, without the dot.
                if (assetName.ToLower().EndsWith("mp3", StringComparison.Ordinal))
                {
                    return string.Empty;
                }
            }

            // Only the type folder is created, by GetAssetFolderForAssetType; the Previews
            // subfolder is not created here.
            return System.IO.Path.Combine(System.IO.Path.Combine(GetAssetFolderForAssetType(assetType), "Previews"), assetId + ".png");
        }

        /// <summary>
        /// Gives the same preview path as the V7 variant, but the virtual attendant sound check
        /// runs on the id string itself, so it returns empty only when the id ends in "mp3".
        /// </summary>
        public static string GetAssetPreviewFullPathFromOriginalFileName(BoothAssetTypeEnum assetType, string assetId)
        {
            if (assetType == BoothAssetTypeEnum.MP3FileForVideoSoundTrack ||
                assetType == BoothAssetTypeEnum.LUTFile)
            {
                return string.Empty;
            }
            if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant)
            {
                if (string.IsNullOrEmpty(assetId))
                {
                    return string.Empty;
                }

                if (assetId.ToLower().EndsWith("mp3", StringComparison.Ordinal))
                {
                    return string.Empty;
                }
            }

            return System.IO.Path.Combine(System.IO.Path.Combine(GetAssetFolderForAssetType(assetType), "Previews"), assetId + ".png");
        }

        /// <summary>
        /// Returns the Previews path under the type folder without creating the Previews folder.
        /// </summary>
        public static string GetAssetPreviewFolderForAssetType(BoothAssetTypeEnum assetType)
        {
            return System.IO.Path.Combine(GetAssetFolderForAssetType(assetType), "Previews");
        }

        /// <summary>
        /// Recovers the original name by dropping everything up to and including the first
        /// Asset.AssetIdSeparator.
        /// </summary>
        public static string GetAssetV7NameFromFullPath(string assetFullPath)
        {
            string filename = System.IO.Path.GetFileName(assetFullPath);
            // IndexOf returns -1 when the separator is absent, so the +1 makes Substring start at
            // 0 and the whole file name comes back unchanged.
            return filename.Substring(filename.IndexOf(Asset.AssetIdSeparator) + 1);
        }

        /// <summary>
        /// Migrates a file from an old location into the id-prefixed layout: it assigns a fresh id,
        /// copies the file into the type folder as "&lt;id&gt;-&lt;original name&gt;", keeps the
        /// old path in LegacyFullPath and runs the preview step. Returns null for an empty path, a
        /// missing file or any failure, logging the last two; the legacy file is copied, not moved.
        /// </summary>
        public static Asset CreateAssetFromLegacyAsset(BoothAssetTypeEnum assetType, string legacyAssetFullPath, string eventId)
        {
            try
            {
                if (string.IsNullOrEmpty(legacyAssetFullPath))
                {
                    return null;
                }

                if (!System.IO.File.Exists(legacyAssetFullPath))
                {
                    log.Error("Legacy asset file doesn't exist and cannot be migrated: " + legacyAssetFullPath);
                    return null;
                }


                Asset asset = new Asset();
                // The id has to be set before FullPath is built, because the target file name is
                // prefixed with it.
                asset.GenerateAndSetV7NanoId();

                asset.Type = assetType;

                asset.FileName = System.IO.Path.GetFileName(legacyAssetFullPath);

                // E.g. a legacy "logo.png" migrated as a Watermark with id "a1" is stored at
                // "<UserAssets>/Watermarks/a1-logo.png".
                asset.FullPath = GetAssetV7FullPathFromOriginalFileName(assetType, asset.Id, asset.FileName);
                asset.LegacyFullPath = legacyAssetFullPath;

                // Makes sure the target folder exists before copying, since the folder lookup only
                // logs a failed creation and still returns the path.
                string folderForTargetFile = Path.GetDirectoryName(asset.FullPath);
                if (!System.IO.Directory.Exists(folderForTargetFile))
                {
                    DirectoryUtility.CreateDirectoryAndMakeSureItExists(folderForTargetFile);
                }
                // Overwrite is enabled, so a file already at the target path is replaced.
                System.IO.File.Copy(legacyAssetFullPath, asset.FullPath, true);
                // Called after the copy, so the file is already at FullPath when the preview step
                // runs.
                asset.GeneratePreviewIfNecessary();
                return asset;
            }
            catch (System.Exception exc)
            {
                // Copy, directory and preview failures all end here; they are logged with the
                // exception and reported as null, the same result as a missing source file.
                log.Error("Cannot migrate legacy asset file: " + legacyAssetFullPath, exc);
                return null;
            }
        }

        /// <summary>
        /// True for Specific and for all four template kinds: Template plus the start, capture and
        /// sharing screen templates.
        /// </summary>
        public static bool IsSpecificAsset(BoothAssetTypeEnum boothAssetType)
        {
            return boothAssetType == BoothAssetTypeEnum.Specific || IsTemplateOrScreenTemplate(boothAssetType);
        }

        /// <summary>
        /// Covers only the three screen templates; plain Template is added by
        /// IsTemplateOrScreenTemplate.
        /// </summary>
        public static bool IsScreenTemplate(BoothAssetTypeEnum boothAssetType)
        {
            return boothAssetType == BoothAssetTypeEnum.StartScreenTemplate
                || boothAssetType == BoothAssetTypeEnum.CaptureScreenTemplate
                || boothAssetType == BoothAssetTypeEnum.SharingScreenTemplate;
        }

        public static bool IsTemplateOrScreenTemplate(BoothAssetTypeEnum boothAssetType)
        {
            return boothAssetType == BoothAssetTypeEnum.Template || IsScreenTemplate(boothAssetType);
        }

        /// <summary>
        /// Same lookup as GetAssetFullPathForAssetV7Id: an empty id gives string.Empty, built-in
        /// ids resolve through Asset, others go through the "&lt;id&gt;-*.*" folder search, and the
        /// result is null on no match or on any exception.
        /// </summary>
        public static string GetAssetV7FullPathForAssetId(BoothAssetTypeEnum assetType, string assetId)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                return string.Empty;
            }
            try
            {
                if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant && Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(assetId))
                {
                    return Asset.GetVirtualAttendantFileFullPathFromV7Id(assetId);
                }
                if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(assetId))
                {
                    return Asset.GetDigitalPropFileFullPathFromId(assetId);
                }
                if (assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape ||
                    assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                    assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare)
                {
                    if (Asset.IsAssetV7IdForVideoAnimatedOverlayBuiltInAsset(assetId))
                    {
                        return Asset.GetVideoAnimatedOverlayFileFullPathFromV7Id(assetId);
                    }
                }
                string filenamePrefix = GetAssetFileNamePrefix(assetId);
                string folder = GetAssetFolderForAssetType(assetType);
                string file = Directory.GetFiles(folder, filenamePrefix + "*.*").FirstOrDefault();
                if (file == null)
                {
                    log.Error($"Asset not found in assets folder: {folder}. GetFiles: {filenamePrefix}*.*, Type: {assetType}, AssetId: {assetId}");
                }
                return file;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the preview path for an id. Soundtrack MP3s and LUT files get string.Empty. For
        /// virtual attendant media the file is resolved first, and string.Empty is returned when it
        /// is missing or is a sound file. Built-in virtual attendant, digital prop and animated
        /// overlay ids map into their content folders. Everything else uses "&lt;type
        /// folder&gt;/Previews/&lt;id&gt;.png".
        /// </summary>
        public static string GetAssetV7PreviewFullPath(BoothAssetTypeEnum assetType, string assetId)
        {
            if (assetType == BoothAssetTypeEnum.MP3FileForVideoSoundTrack ||
                 assetType == BoothAssetTypeEnum.LUTFile)
            {
                return string.Empty;
            }
            if (assetType == BoothAssetTypeEnum.MediaForVirtualAttendant)
            {
                // The media file is resolved so that its name can be tested for a sound extension;
                // a missing file or a failed lookup yields string.Empty.
                string assetFullPath = GetAssetFullPathForAssetV7Id(assetType, assetId);
                if (string.IsNullOrEmpty(assetFullPath))
                {
                    return string.Empty;
                }
                
                if (assetFullPath.ToLower().EndsWith("mp3", StringComparison.Ordinal))
                {
                    //no preview for sound files
                    return string.Empty;
                }

                if (Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(assetId))
                {
                    string virtualAttendantContentFolder = AppDirectories.VirtualAttendantContent;
                    string virtualAttendantFolderName = Asset.GetVirtualAttendantFolderNameFromV7Id(assetId);
                    string virtualAttendantFileName = Asset.GetVirtualAttendantFileNameFromV7Id(assetId);
                    return System.IO.Path.Combine(virtualAttendantContentFolder, virtualAttendantFolderName, "Previews", virtualAttendantFileName + ".png");
                }
            }
            else if (assetType == BoothAssetTypeEnum.DigitalProp && Asset.IsAssetV7IdForDigitalPropBuiltInAsset(assetId))
            {
                //it's a built in asset for digital props: we use the full assetId as file path!!!
                return Asset.GetDigitalPropFileFullPathFromId(assetId);
            }
            else if (assetType == BoothAssetTypeEnum.VideoAnimatedOverlayLandscape ||
                     assetType == BoothAssetTypeEnum.VideoAnimatedOverlayPortrait ||
                     assetType == BoothAssetTypeEnum.VideoAnimatedOverlaySquare)
            {
                // User animated overlays, whose ids are not built-in, fall through to the generic
                // path below.
                if (Asset.IsAssetV7IdForVideoAnimatedOverlayBuiltInAsset(assetId))
                {
                    string folder = AppDirectories.VideoAnimatedOverlaysContent;
                    // The extension is removed before the trailing characters are cut.
                    string videoAnimatedOverlayFileName = Path.GetFileNameWithoutExtension(Asset.GetVideoAnimatedOverlayFileNameFromV7Id(assetId));
                    // Drops the last two characters, e.g. "Confetti_L" becomes "Confetti", so
                    // names that differ only in those two characters share one preview file; a
                    // name shorter than two characters makes Substring throw, and this method has
                    // no catch.
                    string videoAnimatedOverlayFileNameWithoutOrientation = videoAnimatedOverlayFileName.Substring(0, videoAnimatedOverlayFileName.Length - 2);

                    // Built-in overlay previews are JPEG files in a shared Previews folder, not
                    // PNGs named by id.
                    return System.IO.Path.Combine(folder, "Previews", videoAnimatedOverlayFileNameWithoutOrientation + ".jpg");
                }
            }

            // Default for user assets of every type not returned above, including virtual
            // attendant images and user digital props.
            return System.IO.Path.Combine(GetAssetV7PreviewFolderForAssetType(assetType), assetId + ".png");
        }

        /// <summary>
        /// Returns the Previews path under the V7 type folder; the Previews folder itself is not
        /// created here.
        /// </summary>
        public static string GetAssetV7PreviewFolderForAssetType(BoothAssetTypeEnum assetType)
        {
            return System.IO.Path.Combine(GetAssetV7FolderForAssetType(assetType), "Previews");
        }


        /// <summary>
        /// Same mapping as GetAssetFolderForAssetType, with the same on-demand creation, logged
        /// creation failure and null result for unmapped types; GetAssetV7PreviewFolderForAssetType
        /// builds on this one.
        /// </summary>
        public static string GetAssetV7FolderForAssetType(BoothAssetTypeEnum assetType)
        {
            string assetFolder = null;
            switch (assetType)
            {
                case BoothAssetTypeEnum.GIFOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGIFOverlays);
                    break;
                case BoothAssetTypeEnum.GreenScreenBackground:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGreenScreenBackgrounds);
                    break;
                case BoothAssetTypeEnum.GreenScreenOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForGreenScreenOverlays);
                    break;
                case BoothAssetTypeEnum.LUTFile:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForLUTFiles);
                    break;
                case BoothAssetTypeEnum.MP3FileForVideoSoundTrack:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForMP3FileForVideoSoundTrack);
                    break;
                case BoothAssetTypeEnum.SayCheeseImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForSayCheeseImages);
                    break;
                case BoothAssetTypeEnum.StartScreenImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartScreenImages);
                    break;
                case BoothAssetTypeEnum.VideoForPreRollAndPostRoll:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVideosForPreRollAndPostRoll);
                    break;
                case BoothAssetTypeEnum.VideoImageOverlay:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVideoOverlays);
                    break;
                case BoothAssetTypeEnum.MediaForVirtualAttendant:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartVirtualAttendant);
                    break;
                case BoothAssetTypeEnum.DigitalProp:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartDigitalProps);
                    break;
                case BoothAssetTypeEnum.Watermark:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForStartWatermarks);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayLandscape:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysLandscape);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlayPortrait:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysPortrait);
                    break;
                case BoothAssetTypeEnum.VideoAnimatedOverlaySquare:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAnimatedVideoOverlaysSquare);
                    break;
                case BoothAssetTypeEnum.AIPortraitReferenceImage:
                    assetFolder = System.IO.Path.Combine(AppDirectories.UserAssets, AssetFolderForAIPortraitReferenceImages);
                    break;
                default:
                    return null;
            }

            if (!string.IsNullOrEmpty(assetFolder))
            {
                if (!System.IO.Directory.Exists(assetFolder))
                {
                    try
                    {
                        DirectoryUtility.CreateDirectoryAndMakeSureItExists(assetFolder);
                    }
                    catch (System.Exception exc)
                    {
                        log.Error("Fatal error. Cannot create asset folder: " + assetFolder, exc);
                    }
                }
            }

            return assetFolder;
        }
    }
}
