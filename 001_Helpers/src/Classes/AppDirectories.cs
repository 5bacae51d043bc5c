/*
 * Central table of the folders and files the program reads and writes, each built with
 * Path.Combine from one of three roots: the configured images path (per-event media and CSV
 * exports), the per-user application-data folder (templates, assets, settings, caches, logs) or
 * the install folder (bundled content). Nothing is cached, because every property recomputes its
 * path on each access. Event-scoped paths therefore follow AppSettings.Instance as soon as its
 * images path or event directory name changes. Only AppData and GoogleFontsCacheDirectory create
 * their folders, so callers must create any other folder before writing into it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Helpers.Classes
{
    public class AppDirectories
    {
        /// <summary>
        /// Builds on AppData, so reading it creates both the application-data folder and the fonts
        /// subfolder if either is missing.
        /// </summary>
        public static string GoogleFontsCacheDirectory
        {
            get
            {
                var dir = Path.Combine(AppData, "GoogleFonts");

                if (!Directory.Exists(dir))
                {
                    DirectoryUtility.CreateDirectoryAndMakeSureItExists(dir);
                }

                return dir;
            }
        }

        /// <summary>
        /// Root of the current event's media; images path C:\Photos with event name Party gives
        /// C:\Photos\Party, the same base that Prints, Animated, Singles and GreenScreen use.
        /// </summary>
        public static string EventDirectory => Path.Combine(AppSettings.Instance.ImagesPath, AppSettings.Instance.EventMediaDirectoryName);

        public static string Originals =>
            GetOriginalsFolderForEventName(AppSettings.Instance.EventMediaDirectoryName);

        /// <summary>
        /// Accepts any event name, not only the current one, so other events' folders can be
        /// located; Party under C:\Photos gives C:\Photos\Party\Originals.
        /// </summary>
        public static string GetOriginalsFolderForEventName(string eventName)
            => Path.Combine(AppSettings.Instance.ImagesPath, eventName, "Originals");



        public static string Videos =>
            GetVideosFolderForEventName(AppSettings.Instance.EventMediaDirectoryName);

        public static string GetVideosFolderForEventName(string eventName)
            => Path.Combine(AppSettings.Instance.ImagesPath, eventName, "Videos");

        public static string HighResolutionEditedVideos =>
            GetHighResolutionEditedVideosFolderForEventName(AppSettings.Instance.EventMediaDirectoryName);

        /// <summary>
        /// Nests under the event's Videos folder using the subfolder name held by VideoUtility, so
        /// the result moves with both the event and that name.
        /// </summary>
        public static string GetHighResolutionEditedVideosFolderForEventName(string eventName) => Path.Combine(GetVideosFolderForEventName(eventName), VideoUtility.HighResolutionEditedVideosSubFolder);

        public static string OriginalVideos =>
            GetOriginalVideosFolderForEventName(AppSettings.Instance.EventMediaDirectoryName);

        /// <summary>
        /// Built from the images path directly rather than through GetVideosFolderForEventName, yet
        /// gives the same nesting: C:\Photos\Party\Videos\Originals.
        /// </summary>
        public static string GetOriginalVideosFolderForEventName(string eventName) => Path.Combine(AppSettings.Instance.ImagesPath,  eventName, "Videos", "Originals");





        public static string Prints => Path.Combine(AppSettings.Instance.ImagesPath, AppSettings.Instance.EventMediaDirectoryName, "Prints");

        public static string Animated => Path.Combine(AppSettings.Instance.ImagesPath, AppSettings.Instance.EventMediaDirectoryName, "Animated");

        public static string Singles => Path.Combine(AppSettings.Instance.ImagesPath, AppSettings.Instance.EventMediaDirectoryName, "Singles");

        public static string GreenScreen => Path.Combine(AppSettings.Instance.ImagesPath, AppSettings.Instance.EventMediaDirectoryName, "GreenScreen");

        public static string OldEventSettings => Path.Combine(AppSettings.Instance.ImagesPath, "Settings");

        /// <summary>
        /// A bare relative folder name; combine it with a parent, as PrintsThumb does, before using
        /// it as a path.
        /// </summary>
        public static string ThumbDirectory => "thumb";

        public static string PrintsThumb => Path.Combine(Prints, ThumbDirectory);

        public static string QrPrints => Path.Combine(Prints, "Qr");

        public static string UserTemplates => Path.Combine(AppData, "Templates");

        public static string UserStartScreenTemplates => Path.Combine(AppData, "StartScreenTemplates");

        public static string UserCaptureScreenTemplates => Path.Combine(AppData, "CaptureScreenTemplates");

        public static string UserSharingScreenTemplates => Path.Combine(AppData, "SharingScreenTemplates");



        public static string OldUserTemplates => Path.Combine(AppSettings.Instance.ImagesPath, "Templates");

        public static string UserAssets => Path.Combine(AppData, "Assets");

        public static string EventAssets => Path.Combine(AppData, "EventAssets");

        public static string UserAssetsTrashCan
        {
            get { return Path.Combine(AppData, "AssetsTrashCan"); }
        }
        public static string EventSettingsV7 => Path.Combine(AppData, "Settings");

        public static string EventSettings => Path.Combine(AppData, "EventSettings");

        public static string Cache => Path.Combine(AppData, "Cache");

        public static string Temp => Path.Combine(AppData, "Temp");

        public static string Squeue => Path.Combine(AppData, "Squeue4");


        public static string Boomerang => Path.Combine(AppData, "Boomerang");

        public static string Logs => Path.Combine(AppData, "Logs");


        /// <summary>
        /// Per-user roaming application folder; every AppData-based path relies on this getter
        /// creating the folder when it is absent, and the check runs on each access.
        /// </summary>
        public static string AppData
        {
            get
            {
                var appData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "dslrBooth");

                if (!Directory.Exists(appData))
                {
                    DirectoryUtility.CreateDirectoryAndMakeSureItExists(appData);
                }

                return appData;
            }
        }

        public static string Contents => Path.Combine(InstallFolder, "content");

        public static string VideoAnimatedOverlaysContent => Path.Combine(Contents, "VideoAnimatedOverlays");
        
        public static string VirtualAttendantContent => Path.Combine(Contents, "VirtualAttendant");

        /// <summary>
        /// Path.Combine with a single argument returns it unchanged, so this is the domain's base
        /// directory, the root for all bundled content.
        /// </summary>
        public static string InstallFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory);

        public static string DigitalPropFolder => Path.Combine(Contents, "DigitalProps");

        public static string LocalizationFolder
        {
            get
            {
                var basedir = Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName;

                var installedLocFolder = Path.Combine(Contents, "Localization");

                return installedLocFolder;
            }
        }

        public static string TestVideoThumb => Path.Combine(Contents, "preview-video.jpg");

        public static string TestImage => Path.Combine(Contents, "TestImage.jpg");

        public static string AttachmentImage => Path.Combine(Contents, "attachment-icon.png");

        /// <summary>
        /// Returns an empty string when there is no entry assembly, so callers must handle an empty
        /// path; otherwise the whole path, install folder included, is lowercased.
        /// </summary>
        public static string DefaultTemplates
        {
            get
            {
                if (Assembly.GetEntryAssembly() == null)
                { return "";}
                return Path.Combine(InstallFolder, "content\\Templates").ToLower();
            }
        }


        public static string SharingCsvFile => Path.Combine(AppSettings.Instance.ImagesPath, "dslrBooth_shares.csv");

        /// <summary>
        /// Per-event variant of SharingCsvFile that places the event id before the extension, so id
        /// 42 gives a file ending in _shares_42.csv.
        /// </summary>
        public static string GetSharingCsvFileForEvent(string eventId)
            => Path.Combine(AppSettings.Instance.ImagesPath, "dslrBooth_shares_" + eventId + ".csv");

        public static string SurveyCsvFile => Path.Combine(AppSettings.Instance.ImagesPath, "dslrBooth_Surveys.csv");



        public static string Vips64DllsPath => Path.Combine(InstallFolder, "exe", "vips");

        public static string EffectsContent => Path.Combine(Contents, "Effects");

        /// <summary>
        /// A single file path rather than a folder.
        /// </summary>
        public static string SubscriptionCache => Path.Combine(AppData, "sessions.cache");

    }
}
