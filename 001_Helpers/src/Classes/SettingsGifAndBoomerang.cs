/*
 * Holds the GIF, boomerang and slow-motion options as a bindable settings object: most setters
 * store a value and then raise NotifyPropertyChanged with the property's name. Choosing
 * BoomerangSize fills BoomerangWidth and BoomerangHeight from a fixed table. The AfterRotation
 * properties and the size labels swap dimensions according to Settings.Instance.LiveViewRotation.
 * These rotation-dependent values are computed on each read and are excluded from JSON.
 * NotifyRotationChanged must be called when the rotation changes so that bindings refresh.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.XPath;
using Helpers.Enums;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class SettingsGifAndBoomerang : BaseFieldClass
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The timing values are plain ints with no range check. Any value, zero or negative
        /// included, is stored as given.
        /// </summary>
        private int _gifSecondsFirstShots;
        private int _gifSecondsBetweenShots;
        private int _gifSecondsDisplayPhotos;
        private int _countdownBeforeBoomerangInSeconds;
        private List<string> _boomerangOverlayAssetIds;
        private GifModeEnum _boomerangSize;
        private int _boomerangHeight;
        private int _boomerangWidth;
        private string _slowMoPreRollVideoAssetId;
        private string _slowMoPostRollVideoAssetId;

        public int GifSecondsFirstShots
        {
            get
            {
                return _gifSecondsFirstShots;
            }
            set
            {
                _gifSecondsFirstShots = value;
                NotifyPropertyChanged("GifSecondsFirstShots");
            }
        }

        public int GifSecondsBetweenShots
        {
            get
            {
                return _gifSecondsBetweenShots;
            }
            set
            {
                _gifSecondsBetweenShots = value;
                NotifyPropertyChanged("GifSecondsBetweenShots");
            }
        }

        public int GifSecondsDisplayPhotos
        {
            get
            {
                return _gifSecondsDisplayPhotos;
            }
            set
            {
                _gifSecondsDisplayPhotos = value;
                NotifyPropertyChanged("GifSecondsDisplayPhotos");
            }
        }

        public int CountdownBeforeBoomerangInSeconds
        {
            get
            {
                return _countdownBeforeBoomerangInSeconds;
            }
            set
            {
                _countdownBeforeBoomerangInSeconds = value;
                NotifyPropertyChanged("CountdownBeforeBoomerangInSeconds");
            }
        }

        public List<string> BoomerangOverlayAssetIds
        {
            get { return _boomerangOverlayAssetIds; }
            set
            {
                // The list reference is replaced, not copied. Adding to or removing from the list
                // itself raises no notification.
                _boomerangOverlayAssetIds = value;
                NotifyPropertyChanged("BoomerangOverlayAssetIds");
            }
        }

        public GifModeEnum BoomerangSize
        {
            get { return _boomerangSize; }
            set
            {
                // Setting the size also overwrites BoomerangWidth and BoomerangHeight, and their
                // setters raise the change notifications. Any width or height set earlier is lost.
                _boomerangSize = value;
                SetBoomerangWidthAndHeightBasedOnItsSize();
            }
        }

        public int BoomerangHeight
        {
            get { return _boomerangHeight; }
            set
            {
                _boomerangHeight = value;
                NotifyPropertyChanged("BoomerangHeight");
            }
        }

        public int BoomerangWidth
        {
            get { return _boomerangWidth; }
            set
            {
                _boomerangWidth = value;
                NotifyPropertyChanged("BoomerangWidth");
            }
        }

        /// <summary>
        /// Maps each size to pixel dimensions; for example, Square1080p gives 1080x1080. Any other
        /// value falls back to 1280x720, the same as Rectangle720p. It assigns through the
        /// properties, so each call notifies both BoomerangWidth and BoomerangHeight.
        /// </summary>
        public void SetBoomerangWidthAndHeightBasedOnItsSize()
        {
            switch (BoomerangSize)
            {
                case GifModeEnum.Rectangle720p:
                    BoomerangWidth = 1280;
                    BoomerangHeight = 720;
                    break;
                case GifModeEnum.Rectangle1080p:
                    BoomerangWidth = 1920;
                    BoomerangHeight = 1080;
                    break;
                case GifModeEnum.Square720p:
                    BoomerangWidth = 720;
                    BoomerangHeight = 720;
                    break;
                case GifModeEnum.Square1080p:
                    BoomerangWidth = 1080;
                    BoomerangHeight = 1080;
                    break;
                default:
                    BoomerangWidth = 1280;
                    BoomerangHeight = 720;
                    break;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this derived value out of saved settings.
        /// </summary>
        [JsonIgnore]
        public int BoomerangWidthAfterRotation
        {
            get
            {
                // Rotations 1 and 3 swap the axes; 0, 2 and any other value keep them. Example:
                // with 1920x1080 and rotation 1, this returns 1080.
                switch (Settings.Instance.LiveViewRotation)
                {
                    case 0: return BoomerangWidth;
                    case 1: return BoomerangHeight;
                    case 2: return BoomerangWidth;
                    case 3: return BoomerangHeight;
                    default: return BoomerangWidth;
                }
            }
        }

        [JsonIgnore]
        public int BoomerangHeightAfterRotation
        {
            get
            {
                // Mirror of BoomerangWidthAfterRotation: with 1920x1080 and rotation 3, this
                // returns 1920.
                switch (Settings.Instance.LiveViewRotation)
                {
                    case 0: return BoomerangHeight;
                    case 1: return BoomerangWidth;
                    case 2: return BoomerangHeight;
                    case 3: return BoomerangWidth;
                    default: return BoomerangHeight;
                }
            }
        }

        [JsonIgnore]
        public string BoomerangSizeLabel_720x480_or_480x720
        {
            get
            {
                // Returns a fixed label that follows the same rule: "480x720" for rotation 1 or 3,
                // and "720x480" otherwise. It does not read BoomerangWidth or BoomerangHeight.
                switch (Settings.Instance.LiveViewRotation)
                {
                    case 0: return "720x480";
                    case 1: return "480x720";
                    case 2: return "720x480";
                    case 3: return "480x720";
                    default: return "720x480";
                }
            }
        }

        [JsonIgnore]
        public string BoomerangSizeLabel_1080x720_or_720x1080
        {
            get
            {
                // Same rule as the other label: "720x1080" for rotation 1 or 3, and "1080x720"
                // otherwise.
                switch (Settings.Instance.LiveViewRotation)
                {
                    case 0: return "1080x720";
                    case 1: return "720x1080";
                    case 2: return "1080x720";
                    case 3: return "720x1080";
                    default: return "1080x720";
                }
            }
        }

        [JsonIgnore]
        public string BoomerangSizeLabel_720x720
        {
            // A square label does not change with rotation, but NotifyRotationChanged still raises
            // a notification for it.
            get { return "720x720"; }
        }

        /// <summary>
        /// The slow-motion asset lists are plain auto-properties and raise no change notification
        /// when they are replaced.
        /// </summary>
        public List<string> SlowMoMp3SoundTrackAssetIds { get; set; }


        public List<string> SlowMoImageOverlayAssetIds { get; set; }

        public List<string> SlowMoAnimatedOverlayAssetIds { get; set; }

        public string SlowMoPreRollVideoAssetId
        {
            get { return _slowMoPreRollVideoAssetId; }
            set
            {
                _slowMoPreRollVideoAssetId = value;
                NotifyPropertyChanged("SlowMoPreRollVideoAssetId");
            }
        }

        public string SlowMoPostRollVideoAssetId
        {
            get { return _slowMoPostRollVideoAssetId; }
            set
            {
                _slowMoPostRollVideoAssetId = value;
                NotifyPropertyChanged("SlowMoPostRollVideoAssetId");
            }
        }

        /// <summary>
        /// The rotation-dependent properties have no setters, so this method is what tells bindings
        /// to read them again after LiveViewRotation changes.
        /// </summary>
        public void NotifyRotationChanged()
        {
            NotifyPropertyChanged("BoomerangWidthAfterRotation");
            NotifyPropertyChanged("BoomerangHeightAfterRotation");
            NotifyPropertyChanged("BoomerangSizeLabel_720x480_or_480x720");
            NotifyPropertyChanged("BoomerangSizeLabel_1080x720_or_720x1080");
            NotifyPropertyChanged("BoomerangSizeLabel_720x720");
        }

        public SettingsGifAndBoomerang()
        {
            // The lists start empty rather than null, so a new instance can be added to at once.
            // The setters can still replace them later, including with null.
            BoomerangOverlayAssetIds = new List<string>();
            SlowMoImageOverlayAssetIds = new List<string>();
            SlowMoMp3SoundTrackAssetIds = new List<string>();
            SlowMoAnimatedOverlayAssetIds = new List<string>();
        }
    }
}
