/*
 * Keeps a per-event folder of AI portrait preset thumbnails on disk in step with the current
 * preset list, and adds two small settings helpers. PreCacheAIPresetThumbnails downloads each
 * preset's ImageUrl into the event's thumbnail cache folder, naming files with
 * EventAssetsManager.GetCachedFileNameFromUrl. CleanUpStaleCachedAIPresetThumbnails deletes files
 * in that folder whose names no preset URL maps to, so both methods must use the same naming.
 * DownloadMissingPresetThumbnailsToEventFolder pairs presets with asset ids by index and fetches
 * missing ones into the event's asset paths. All three return early without a non-empty Id, and
 * they log failures instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Helpers.Classes.EventPreferences;
using Helpers.Survey;
using log4net;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        /// <summary>
        /// Files are matched by name only, ignoring case. A file in the cache folder is kept only
        /// if some current preset's ImageUrl maps to that exact name. With an empty preset list, or
        /// presets that all lack an ImageUrl, every file in the folder is deleted. Any failure,
        /// including a null list, is logged and swallowed.
        /// </summary>
        private void CleanUpStaleCachedAIPresetThumbnails(List<LBAIPortraitPreset> currentPresets)
        {
            try
            {
                if (string.IsNullOrEmpty(Id))
                    return;

                var cacheFolder = EventAssetsManager.GetAIPresetThumbnailCacheFolder(Id);
                if (!Directory.Exists(cacheFolder))
                    return;

                var validFileNames = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var preset in currentPresets)
                {
                    if (string.IsNullOrEmpty(preset.ImageUrl))
                        continue;
                    var fileName = EventAssetsManager.GetCachedFileNameFromUrl(preset.ImageUrl);
                    // A URL that yields no cache name protects no file.
                    if (fileName != null)
                        validFileNames.Add(fileName);
                }

                foreach (var filePath in Directory.GetFiles(cacheFolder))
                {
                    var fileName = Path.GetFileName(filePath);
                    if (!validFileNames.Contains(fileName))
                    {
                        try
                        {
                            // A failed delete is logged and the loop moves on, so one file that
                            // cannot be deleted does not stop the cleanup of the rest.
                            File.Delete(filePath);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warn("Failed to delete stale cached AI preset thumbnail: " + filePath, ex);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Warn("Failed to clean up stale cached AI preset thumbnails", ex);
            }
        }

        /// <summary>
        /// Returns at once. The downloads run on a thread-pool task that the method does not await,
        /// so files can appear after it returns. Id and the filtered preset list are read before
        /// the task starts, so the task works on the event id and a list made at the time of the
        /// call.
        /// </summary>
        private void PreCacheAIPresetThumbnails(List<LBAIPortraitPreset> presets)
        {
            if (string.IsNullOrEmpty(Id))
                return;

            var eventId = Id;
            var presetsToCache = presets.Where(p => !string.IsNullOrEmpty(p.ImageUrl)).ToList();

            if (presetsToCache.Count == 0)
                return;

            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var cacheFolder = EventAssetsManager.GetAIPresetThumbnailCacheFolder(eventId);

                    if (!Directory.Exists(cacheFolder))
                        Directory.CreateDirectory(cacheFolder);

                    foreach (var preset in presetsToCache)
                    {
                        try
                        {
                            // Uses the same naming as the cleanup method, so a file cached here is
                            // kept there as long as its preset remains.
                            var cachedFileName = EventAssetsManager.GetCachedFileNameFromUrl(preset.ImageUrl);
                            if (cachedFileName == null)
                                continue;

                            var cachedPath = Path.Combine(cacheFolder, cachedFileName);

                            // Existing files are not downloaded again. Because writes go through a
                            // temp file and a rename, a file at cachedPath is always a finished
                            // download.
                            if (File.Exists(cachedPath))
                                continue;

                            // Retry logic for transient failures
                            for (int attempt = 1; attempt <= 3; attempt++)
                            {
                                try
                                {
                                    var bytes = await _aiPresetThumbnailHttpClient.GetByteArrayAsync(preset.ImageUrl);

                                    // Write to a temp file first, then rename to avoid partial files
                                    var tempPath = cachedPath + ".tmp";
                                    // A failed write also lands in the catch below, so it is
                                    // retried together with the download.
                                    File.WriteAllBytes(tempPath, bytes);
                                    // overwrite replaces any file that reached cachedPath after
                                    // the existence check above.
                                    File.Move(tempPath, cachedPath, overwrite: true);
                                    break;
                                }
                                catch (System.Exception ex)
                                {
                                    // A failure waits 1000 * attempt ms before the next try: 1000
                                    // ms after attempt 1 and 2000 ms after attempt 2. A third
                                    // failure is only logged, and the preset is given up.
                                    if (attempt == 3)
                                    {
                                        Log.Warn("Failed to pre-cache AI preset thumbnail after 3 attempts: " + preset.ImageUrl, ex);
                                    }
                                    else
                                    {
                                        await System.Threading.Tasks.Task.Delay(1000 * attempt);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warn("Failed to pre-cache AI preset thumbnail: " + preset.ImageUrl, ex);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warn("Failed to pre-cache AI preset thumbnails", ex);
                }
            });
        }

        /// <summary>Built-in ids use this prefix; they must not be pre-cached under the event folder.</summary>
        internal static bool IsAIPortraitsBuiltInAssetId(string assetId)
        {
            return !string.IsNullOrEmpty(assetId) &&
                   assetId.StartsWith(EventPreferences.LBEventPreferences.AIPortraitsBuiltInAssetUrlPrefix, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Downloads any missing preset thumbnails to the event folder as a fallback.
        /// This ensures that if a publish doesn't include a preset thumbnail (or upload failed),
        /// the desktop app can still get it from the web.
        /// </summary>
        private void DownloadMissingPresetThumbnailsToEventFolder(List<LBAIPortraitPreset> presets, List<string> imageAssetIds)
        {
            if (string.IsNullOrEmpty(Id))
                return;

            var eventId = Id;

            // Unlike the pre-cache method, the task reads the passed lists directly instead of a
            // filtered copy, and it makes one download attempt per preset.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    for (int i = 0; i < presets.Count; i++)
                    {
                        var preset = presets[i];
                        // Only presets whose ImageUrl is a URL can be fetched; the others are
                        // skipped.
                        if (!EventAsset.IsAssetIdAUrl(preset.ImageUrl))
                            continue;

                        // Presets and asset ids are paired by position. A preset past the end of
                        // imageAssetIds gets no id and is skipped; for example, 3 presets with 2
                        // ids leave the preset at index 2 undone.
                        var assetId = i < imageAssetIds.Count ? imageAssetIds[i] : null;
                        if (string.IsNullOrEmpty(assetId) || IsAIPortraitsBuiltInAssetId(assetId))
                            continue;

                        // The target is the event's regular asset path for that id, not the
                        // thumbnail cache folder.
                        var fullPath = EventAssetsManager.GetAssetFullPathForAssetId(eventId, assetId);

                        // Skip if already exists
                        if (File.Exists(fullPath))
                            continue;

                        // Download from web
                        try
                        {
                            var bytes = await _aiPresetThumbnailHttpClient.GetByteArrayAsync(preset.ImageUrl);

                            // The asset's folder is created when needed. Path.GetDirectoryName can
                            // return null or empty, which is why it is checked before use.
                            var directory = Path.GetDirectoryName(fullPath);
                            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                                Directory.CreateDirectory(directory);

                            var tempPath = fullPath + ".tmp";
                            File.WriteAllBytes(tempPath, bytes);
                            File.Move(tempPath, fullPath, overwrite: true);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warn("Failed to download missing preset thumbnail to event folder: " + preset.ImageUrl, ex);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warn("Failed to download missing preset thumbnails to event folder", ex);
                }
            });
        }

        public void MigrateSettingsToVersion81()
        {
            // Copies SecondaryColor into ThemeColor and overwrites whatever ThemeColor held.
            ThemeColor = SecondaryColor;
        }


        /// <summary>
        /// One logger, named after the declaring type, is shared by all Settings instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object Locker = new object();

        /// <summary>Dedicated client for AI preset thumbnail pre-caching.</summary>
        private static readonly System.Net.Http.HttpClient _aiPresetThumbnailHttpClient = new System.Net.Http.HttpClient
        {
            Timeout = System.TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Parses a survey question type string (from Settings) to the QuestionType enum.
        /// </summary>
        public static Helpers.Survey.QuestionType ParseSurveyQuestionType(string type)
        {
            // The match is exact and case-sensitive, as with any C# string switch. "Email Address"
            // and "Phone Number" are accepted as alternate spellings. Null, empty or unknown text
            // falls to default and yields ShortAnswer, so the method does not throw.
            switch (type)
            {
                case SurveyQuestionTypeLongAnswer:
                    return Helpers.Survey.QuestionType.LongAnswer;
                case SurveyQuestionTypeMultipleChoice:
                    return Helpers.Survey.QuestionType.MultipleChoice;
                case SurveyQuestionTypeEmail:
                case "Email Address":
                    return Helpers.Survey.QuestionType.Email;
                case SurveyQuestionTypePhone:
                case "Phone Number":
                    return Helpers.Survey.QuestionType.Phone;
                case SurveyQuestionTypeShortAnswer:
                default:
                    return Helpers.Survey.QuestionType.ShortAnswer;
            }
        }
    }
}
