/*
 * Stores the virtual attendant configuration for a session. Each stage (start screen, countdown,
 * effect selection, signing, during and after processing, end of session) has an asset id and a
 * rotation value. Two ordered lists hold the clips used before the countdown and after capture.
 * Only the ids and rotations are serialized. The full-path properties are excluded from JSON and
 * resolve their id through EventAssetsManager for the current AppSettings event each time they are
 * read. LoadMediaFromFolder builds an instance from a legacy media.json, and
 * MigrateV7AssetIdsToCurrentFormat rewrites older built-in ids in place. IsAssetBeingUsed checks a
 * given id against every slot.
 */
using Helpers.Localization;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Helpers.Classes
{
    public class SettingVirtualAttendant : BaseFieldClass
    {
        /// <summary>
        /// Used only by LoadMediaFromFolder, to record the exceptions that method catches and does
        /// not rethrow.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initial value of Folder. For built-in settings Folder holds a bare folder name like this
        /// one; for custom settings LoadMediaFromFolder stores the full path instead.
        /// </summary>
        public const string DefaultVirtualAttendantFolderName = @"Audio - American Female";

        private string _folder = DefaultVirtualAttendantFolderName;
        
        public string Folder
        {
            get { return _folder; }
            // Raises the change notification on every assignment, even when the new value equals
            // the old one.
            set
            {
                _folder = value;                
                NotifyPropertyChanged("Folder");
            }
        }

        public bool Enable { get; set; }

        /// <summary>
        /// Index i of this list pairs with index i of BeforeCountdownAssetRotateValues.
        /// LoadMediaFromFolder adds to both lists together so the two stay the same length.
        /// </summary>
        public List<string> BeforeCountdownAssetIds { get; set; }
        
        public List<int> BeforeCountdownAssetRotateValues { get; set; }

        /// <summary>
        /// Paired by index with AfterCaptureAssetRotateValues, in the same way as the
        /// before-countdown lists.
        /// </summary>
        public List<string> AfterCaptureAssetIds { get; set; }
        
        public List<int> AfterCaptureAssetRotateValues { get; set; }


        /// <summary>
        /// Each single slot is an id plus a rotation. The id may stay null when the slot is unused,
        /// and the rotation then keeps its default of 0.
        /// </summary>
        public string StartScreenAssetId { get; set; }

        public int StartScreenAssetRotate { get; set; }
        
        /// <summary>
        /// Recomputed on every read from the current event id, so it follows event changes and is
        /// never written to the settings JSON.
        /// </summary>
        [JsonIgnore]
        public string StartScreenAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, StartScreenAssetId);
            }
        }
        
        /// <summary>
        /// LoadMediaFromFolder never fills this slot, so it is only set by code outside that
        /// method.
        /// </summary>
        public string CountdownVideoAssetId { get; set; }
        
        public int CountdownVideoAssetRotate { get; set; }

        [JsonIgnore]
        public string CountdownVideoAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, CountdownVideoAssetId);
            }
        }
        
        public string SelectAnEffectAssetId { get; set; }
        
        public int SelectAnEffectAssetRotate { get; set; }

        [JsonIgnore]
        public string SelectAnEffectAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, SelectAnEffectAssetId);
            }
        }

        public string SignYourPhotosAssetId { get; set; }
        
        public int SignYourPhotosAssetRotate { get; set; }

        [JsonIgnore]
        public string SignYourPhotosAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, SignYourPhotosAssetId);
            }
        }
        
        public string DuringProcessingAssetId { get; set; }
        
        public int DuringProcessingAssetRotate { get; set; }

        [JsonIgnore]
        public string DuringProcessingAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, DuringProcessingAssetId);
            }
        }

        public string AfterProcessingAssetId { get; set; }
        
        public int AfterProcessingAssetRotate { get; set; }

        [JsonIgnore]
        public string AfterProcessingAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, AfterProcessingAssetId);
            }
        }

        public string EndOfSessionAssetId { get; set; }

        public int EndOfSessionAssetRotate { get; set; }

        [JsonIgnore]
        public string EndOfSessionAssetFullPath
        {
            get
            {
                return EventAssetsManager.GetAssetFullPathForAssetId(AppSettings.Instance.EventId, EndOfSessionAssetId);
            }
        }
        
        /// <summary>
        /// Set to true by the constructor, and left untouched by LoadMediaFromFolder.
        /// </summary>
        public bool AfterCaptureRandom { get; set; }
        
        public bool BeforeCountdownRandom { get; set; }

        /// <summary>
        /// Rewrites the seven single slots and every entry of both lists in place. Rotation lists
        /// are not touched, so the index pairing between ids and rotations is preserved. Both id
        /// lists must be non-null; the constructor and CreateLists provide empty ones.
        /// </summary>
        public void MigrateV7AssetIdsToCurrentFormat()
        {
            StartScreenAssetId = MigrateAssetIdIfNeeded(StartScreenAssetId);
            CountdownVideoAssetId = MigrateAssetIdIfNeeded(CountdownVideoAssetId);
            SelectAnEffectAssetId = MigrateAssetIdIfNeeded(SelectAnEffectAssetId);
            SignYourPhotosAssetId = MigrateAssetIdIfNeeded(SignYourPhotosAssetId);
            DuringProcessingAssetId = MigrateAssetIdIfNeeded(DuringProcessingAssetId);
            AfterProcessingAssetId = MigrateAssetIdIfNeeded(AfterProcessingAssetId);
            EndOfSessionAssetId = MigrateAssetIdIfNeeded(EndOfSessionAssetId);

            for (int i = 0; i < BeforeCountdownAssetIds.Count; i++)
            {
                BeforeCountdownAssetIds[i] = MigrateAssetIdIfNeeded(BeforeCountdownAssetIds[i]);
            }

            for (int i = 0; i < AfterCaptureAssetIds.Count; i++)
            {
                AfterCaptureAssetIds[i] = MigrateAssetIdIfNeeded(AfterCaptureAssetIds[i]);
            }
        }

        private static string MigrateAssetIdIfNeeded(string assetId)
        {
            // Null, empty and ids not recognized as old built-in ids are returned unchanged, so
            // custom assets pass through as they are.
            if (string.IsNullOrEmpty(assetId) || !Asset.IsAssetV7IdForVirtualAttendantBuiltInAsset(assetId))
            {
                return assetId;
            }

            // The old id is split into its folder and file name, and the current built-in id is
            // rebuilt from those two parts.
            string folderName = Asset.GetVirtualAttendantFolderNameFromV7Id(assetId);
            string fileName = Asset.GetVirtualAttendantFileNameFromV7Id(assetId);
            return EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, fileName);
        }
        
        /// <summary>
        /// Upper bounds for the sizes of the two list slots. They are static fields shared by all
        /// instances.
        /// </summary>
        public static int MaxBeforeCountdownAssets = 20;
        public static int MaxAfterCaptureAssets = 20;
        
        /// <summary>
        /// A new instance starts enabled, with both random flags on, empty lists, default folder
        /// and null single-slot ids.
        /// </summary>
        public SettingVirtualAttendant()
        {
            Enable = true;
            CreateLists();

            BeforeCountdownRandom = true;
            AfterCaptureRandom = true;
        }        


        /// <summary>
        /// Replaces all four lists with new empty ones, discarding any ids and rotations already
        /// held.
        /// </summary>
        public void CreateLists()
        {
            BeforeCountdownAssetIds = new List<string>();
            BeforeCountdownAssetRotateValues = new List<int>();
            
            AfterCaptureAssetIds = new List<string>();
            AfterCaptureAssetRotateValues = new List<int>();
        }
        
        /// <summary>
        /// Defaults to 0 and raises a change notification on every set.
        /// </summary>
        private int _countdownVideoLengthInMilliseconds = 0;
        public int CountdownVideoLengthInMilliseconds
        {
            get => _countdownVideoLengthInMilliseconds;
            set
            {
                _countdownVideoLengthInMilliseconds = value;
                NotifyPropertyChanged("CountdownVideoLengthInMilliseconds");
            }
        }
               
        /// <summary>
        /// Always returns an instance, never null. If media.json is absent, the result is a fresh
        /// default instance. If reading or parsing throws, the error is logged and whatever had
        /// been filled in before the failure is returned.
        /// </summary>
        public static SettingVirtualAttendant LoadMediaFromFolder(string folder)
        {
            SettingVirtualAttendant result = new SettingVirtualAttendant();

            try
            {
                string folderMediaFile = Path.Combine(folder, "media.json");

                if (File.Exists(folderMediaFile))
                {
                    string json = File.ReadAllText(folderMediaFile);
                    
                    LegacyVirtualAttendantSettings legacyVirtualAttendantSettings = JsonConvert.DeserializeObject<LegacyVirtualAttendantSettings>(json);
                    
                    // determine if this is a builtin asset or a custom setting
                    bool isBuiltInSetting = false;

                    // Built-in detection is a substring test on the path. For example, a path
                    // ending in the built-in content directory followed by "Audio - American
                    // Female" gives Folder "Audio - American Female". Any other folder keeps its
                    // full path, and no asset ids are filled in for it, so the result carries only
                    // Folder and defaults.
                    if (folder.Contains(AppDirectories.VirtualAttendantContent))
                    {
                        result.Folder = Path.GetFileName(folder);
                        isBuiltInSetting = true;
                    }
                    else
                    {
                        result.Folder = folder;
                    }
                    
                    if (isBuiltInSetting)
                    {                        
                        // Built-in asset ids are made from this bare folder name plus the legacy
                        // file name.
                        string folderName = result.Folder;
                        
                        // Single assets: Create if not null or empty
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.StartScreen))
                        {
                            result.StartScreenAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.StartScreen);
                            result.StartScreenAssetRotate = 0; // Default rotation for built-in assets
                        }
                        
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.SelectAnEffect))
                        {
                            result.SelectAnEffectAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.SelectAnEffect);
                            result.SelectAnEffectAssetRotate = 0;
                        }
                        
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.SignYourPhotos))
                        {
                            result.SignYourPhotosAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.SignYourPhotos);
                            result.SignYourPhotosAssetRotate = 0;
                        }
                        
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.DuringProcessing))
                        {
                            result.DuringProcessingAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.DuringProcessing);
                            result.DuringProcessingAssetRotate = 0;
                        }
                        
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.AfterProcessing))
                        {
                            result.AfterProcessingAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.AfterProcessing);
                            result.AfterProcessingAssetRotate = 0;
                        }
                        
                        if (!string.IsNullOrEmpty(legacyVirtualAttendantSettings.EndOfSession))
                        {
                            result.EndOfSessionAssetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, legacyVirtualAttendantSettings.EndOfSession);
                            result.EndOfSessionAssetRotate = 0;
                        }
                        
                        // List assets                        
                        result.BeforeCountdownAssetIds = new List<string>();
                        result.BeforeCountdownAssetRotateValues = new List<int>();
                        // Both lists were just replaced, so entries are not appended to old ones.
                        // Empty legacy entries are skipped, and a rotation of 0 is added with each
                        // id so the indexes stay aligned. For example, legacy ["a.mp4", "",
                        // "b.mp4"] gives two ids and rotations [0, 0].
                        foreach (var asset in legacyVirtualAttendantSettings.BeforeCountdown)
                        {
                            if (!string.IsNullOrEmpty(asset))
                            {
                                string assetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, asset);
                                result.BeforeCountdownAssetIds.Add(assetId);
                                result.BeforeCountdownAssetRotateValues.Add(0);
                            }
                        }
                        
                        result.AfterCaptureAssetIds = new List<string>();
                        result.AfterCaptureAssetRotateValues = new List<int>();
                        // Same handling as the before-countdown list: empty entries skipped,
                        // rotation 0 added per id.
                        foreach (var asset in legacyVirtualAttendantSettings.AfterCapture)
                        {
                            if (!string.IsNullOrEmpty(asset))
                            {
                                string assetId = EventAsset.GenerateVirtualAttendantBuiltInEventAssetId(folderName, asset);
                                result.AfterCaptureAssetIds.Add(assetId);
                                result.AfterCaptureAssetRotateValues.Add(0);
                            }
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers cannot tell a failed load
                // from a folder with no media.json.
                log.Error("Error to media data", ex);
            }

            return result;
        }

        public bool IsAssetBeingUsed(string assetId)
        {
            // Uses exact, case-sensitive string equality against both lists and all seven single
            // slots; rotations and Folder play no part. Passing null returns true whenever any
            // single slot is still null.
            return AfterCaptureAssetIds.Contains(assetId) ||
                BeforeCountdownAssetIds.Contains(assetId) ||
                AfterProcessingAssetId == assetId ||
                CountdownVideoAssetId == assetId ||
                DuringProcessingAssetId == assetId ||
                EndOfSessionAssetId == assetId ||
                SelectAnEffectAssetId == assetId ||
                SignYourPhotosAssetId == assetId ||
            StartScreenAssetId == assetId;
        }
    }
}
