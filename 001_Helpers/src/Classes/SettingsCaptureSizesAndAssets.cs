/*
 * Holds the per-event capture and asset options of the shared Settings object: GIF and boomerang
 * frame timing, output sizes for video and GIF, screen template ids, asset ids with their resolved
 * file paths, and survey, disclaimer and trigger options, with Init filling in defaults. Most
 * setters raise a change notification for their own property and also for the computed properties
 * that read them, so bound views refresh derived values. Properties marked JsonIgnore are computed
 * or runtime-only and are left out of Newtonsoft.Json serialization. Width and height swap when
 * LiveViewRotation is 90 or 270, and the size labels read those swapped values through
 * Settings.Instance.
 */
using Helpers.Classes.EventPreferences;
using Helpers.Survey;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Helpers.Classes
{
    public partial class Settings : BaseFieldClass
    {
        /// <summary>
        /// Backing value for the GIF frame delay. It may hold any integer, because only the getter
        /// clamps it into 50..500.
        /// </summary>
        int _gifDelayBetweenFrames = 500;
        public int GifDelayBetweenFrames
        {
            get
            {
                // Clamping happens on read and is written back into the field, so the first read
                // after an out-of-range set makes the stored value legal. For example, setting
                // 1000 and then reading returns 500 and stores 500; setting 10 then reading
                // returns 50.
                if (_gifDelayBetweenFrames > 500)
                {
                    _gifDelayBetweenFrames = 500;
                }
                else if (_gifDelayBetweenFrames < 50)
                {
                    _gifDelayBetweenFrames = 50;
                }
                return _gifDelayBetweenFrames;
            }
            // Stores the raw value without clamping. Listeners that receive the notification and
            // then read the property get the clamped value from the getter.
            set
            {
                _gifDelayBetweenFrames = value;
                NotifyPropertyChanged(nameof(GifDelayBetweenFrames));
            }
        }

        /// <summary>
        /// Boomerang frame delay, kept in 25..500 in the same read-time way as the GIF delay, with
        /// a default of 50.
        /// </summary>
        int _boomerangDelayBetweenFrames = 50;
        public int BoomerangDelayBetweenFrames
        {
            get
            {
                // Same clamp-on-read pattern: a stored 10 reads back as 25, and a stored 900 reads
                // back as 500. In both cases the field is overwritten.
                if (_boomerangDelayBetweenFrames > 500)
                {
                    _boomerangDelayBetweenFrames = 500;
                }
                else if (_boomerangDelayBetweenFrames < 25)
                {
                    _boomerangDelayBetweenFrames = 25;
                }
                return _boomerangDelayBetweenFrames;
            }
            set
            {
                _boomerangDelayBetweenFrames = value;
                NotifyPropertyChanged(nameof(BoomerangDelayBetweenFrames));
            }
        }

        /// <summary>
        /// Boomerang length, rounded by the setter to the nearest half unit. Other properties
        /// derive from it, and those are notified whenever it changes.
        /// </summary>
        double _boomerangLength = 1;
        public double BoomerangLength
        {
            get
            {
                return _boomerangLength;
            }
            set
            {
                // Doubling, rounding to a whole number and halving snaps the value to a multiple
                // of 0.5. Math.Round uses round-half-to-even by default, so 1.3 becomes 1.5 (2.6
                // rounds to 3), 1.25 becomes 1.0 (2.5 rounds to 2), and 1.75 becomes 2.0 (3.5
                // rounds to 4).
                _boomerangLength = Math.Round(value * 2) / 2;
                NotifyPropertyChanged(nameof(BoomerangLength));
                // These properties read BoomerangLength, so each one is notified here. Without
                // these calls, bindings to them would keep showing values based on the old length.
                NotifyPropertyChanged(nameof(IsBoomerangLengthGreaterThanOne));
                NotifyPropertyChanged(nameof(TotalVideoLengthInMilliseconds));
                NotifyPropertyChanged(nameof(TestVideoMinLengthText));
            }
        }

        /// <summary>
        /// Derived flag for views: true only when the rounded length is strictly above 1, so 1.0
        /// gives false and 1.5 gives true.
        /// </summary>
        [JsonIgnore]
        public bool IsBoomerangLengthGreaterThanOne
        {
            get
            {
                return BoomerangLength > 1;
            }
        }

        /// <summary>
        /// Defaults match the HD_1280x720 case below, so the size is consistent even before the
        /// VideoResolution setter first runs.
        /// </summary>
        Int32 _videoResolutionWidth = 1280;
        Int32 _videoResolutionHeight = 720;
        VideoResolutionEnum _videoResolution = VideoResolutionEnum.HD_1280x720;
        public VideoResolutionEnum VideoResolution
        {
            get
            {
                return _videoResolution;
            }
            set
            {
                // The preset chosen here is the single source for the output width and height.
                // Writing VideoResolutionWidth or VideoResolutionHeight directly afterwards
                // changes the size without changing this enum.
                _videoResolution = value;

                // Each preset maps to a fixed pixel size, for example FullHD_1920x1080 gives 1920
                // by 1080. Any unlisted enum value falls back to 1280 by 720.
                switch (_videoResolution)
                {
                    case VideoResolutionEnum.HD_1280x720:
                        VideoResolutionWidth = 1280;
                        VideoResolutionHeight = 720;
                        break;
                    case VideoResolutionEnum.FullHD_1920x1080:
                        VideoResolutionWidth = 1920;
                        VideoResolutionHeight = 1080;
                        break;
                    case VideoResolutionEnum.Square_720x720:
                        VideoResolutionWidth = 720;
                        VideoResolutionHeight = 720;
                        break;
                    case VideoResolutionEnum.Square_1080x1080:
                        VideoResolutionWidth = 1080;
                        VideoResolutionHeight = 1080;
                        break;
                    default:
                        VideoResolutionWidth = 1280;
                        VideoResolutionHeight = 720;
                        break;
                }
                // The width and height setters raise no notifications themselves, so the texts
                // built from them are refreshed from this setter.
                NotifyPropertyChanged(nameof(VideoResolution));
                NotifyPropertyChanged(nameof(VideoResolutionWarningText));
                NotifyPropertyChanged(nameof(RecommendedSizeTextForVideo));
            }
        }

        /// <summary>
        /// Fills the {width} and {height} placeholders of the localized size label with the
        /// rotation-adjusted output size, using invariant culture. It reads Settings.Instance
        /// rather than this object, so on any other instance it still describes the shared
        /// settings.
        /// </summary>
        [JsonIgnore]
        public string RecommendedSizeTextForVideo
        {
            get
            {
                return Helpers.Localization.SettingsText.Instance.SettingsVideoLabel_W_width_H_height.Replace("{width}", Settings.Instance.VideoResolutionWidthAfterRotation.ToString(CultureInfo.InvariantCulture)).Replace("{height}", Settings.Instance.VideoResolutionHeightAfterRotation.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// GifWidth and GifHeight raise no change notifications, and neither does the GifSize
        /// setter for this label. Callers call this after changing the GIF size or the rotation so
        /// the bound label updates.
        /// </summary>
        public void RefreshRecommendedSizeTextForGifOverlay()
        {
            NotifyPropertyChanged(nameof(RecommendedSizeTextForGifOverlay));
        }

        [JsonIgnore]
        public string RecommendedSizeTextForGifOverlay
        {
            get
            {
                return Helpers.Localization.SettingsText.Instance.SettingsVideoLabel_W_width_H_height.Replace("{width}", Settings.Instance.GifWidthAfterRotation.ToString(CultureInfo.InvariantCulture)).Replace("{height}", Settings.Instance.GifHeightAfterRotation.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Forces a refresh of the slow-motion overlay size label. That label reads sizes from
        /// GifAndBoomerang, whose changes do not notify this object.
        /// </summary>
        public void RefreshRecommendedSizeTextForSlowMoOverlays()
        {
            NotifyPropertyChanged(nameof(RecommendedSizeTextForSlowMoOverlays));
        }

        /// <summary>
        /// Explicit refresh for the video size label. It is needed when LiveViewRotation changes,
        /// because that label depends on the rotation but is only notified from the VideoResolution
        /// setter.
        /// </summary>
        public void RefreshRecommendedSizeTextForVideo()
        {
            NotifyPropertyChanged(nameof(RecommendedSizeTextForVideo));
        }

        /// <summary>
        /// Builds the same kind of size label as the video one, from the rotation-adjusted
        /// boomerang size of the shared GifAndBoomerang settings.
        /// </summary>
        [JsonIgnore]
        public string RecommendedSizeTextForSlowMoOverlays
        {
            get
            {
                return Helpers.Localization.SettingsText.Instance.SettingsVideoLabel_W_width_H_height.Replace("{width}", Settings.Instance.GifAndBoomerang.BoomerangWidthAfterRotation.ToString(CultureInfo.InvariantCulture)).Replace("{height}", Settings.Instance.GifAndBoomerang.BoomerangHeightAfterRotation.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Width of the GIF as seen after rotation. A quarter turn either way swaps the axes.
        /// </summary>
        [JsonIgnore]
        public int GifWidthAfterRotation
        {
            get
            {
                // Only the 90 and 270 constants swap the axes; every other rotation value returns
                // the stored width. Example: Rectangle720p rotated 90 reports 720 wide and 1280
                // high.
                switch (LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        return GifHeight;
                    default:
                        return GifWidth;
                }
            }
        }

        /// <summary>
        /// Counterpart of GifWidthAfterRotation: it returns the stored width when rotated by a
        /// quarter turn, otherwise the stored height.
        /// </summary>
        [JsonIgnore]
        public int GifHeightAfterRotation
        {
            get
            {
                switch (LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        return GifWidth;
                    default:
                        return GifHeight;
                }
            }
        }

        /// <summary>
        /// Builds the localized warning about the final video size by replacing its two
        /// placeholders with the rotation-adjusted output width and height of this instance.
        /// </summary>
        [JsonIgnore]
        public string VideoResolutionWarningText
        {
            get
            {
                return Helpers.Localization.GlobalText.Instance.Warning_Message_Final_video_dimensions_will_be_videoResolutionWidth_x_videoResolutionHeight_Pre_roll_Post_roll_and_overlay_should_be_the_same_size_or_they_will_be_cropped.Replace("{videoResolutionWidth}", VideoResolutionWidthAfterRotation.ToString()).Replace("{videoResolutionHeight}", VideoResolutionHeightAfterRotation.ToString());
            }
        }

        /// <summary>
        /// Preset GIF shape. Setting it overwrites GifWidth and GifHeight, so any explicit size
        /// assigned before it is lost, while one assigned after it is kept.
        /// </summary>
        private Enums.GifModeEnum _GifSize;
        public Enums.GifModeEnum GifSize
        {
            get { return _GifSize; }
            set
            {
                _GifSize = value;
                // Maps each preset to pixel sizes. Rectangle1080x720 is the one preset that is
                // neither 16:9 nor square, and unknown values fall back to 1280 by 720.
                switch (_GifSize)
                {
                    case Enums.GifModeEnum.Rectangle720p:
                        GifWidth = 1280;
                        GifHeight = 720;
                        break;
                    case Enums.GifModeEnum.Rectangle1080p:
                        GifWidth = 1920;
                        GifHeight = 1080;
                        break;
                    case Enums.GifModeEnum.Square720p:
                        GifWidth = 720;
                        GifHeight = 720;
                        break;
                    case Enums.GifModeEnum.Square1080p:
                        GifWidth = 1080;
                        GifHeight = 1080;
                        break;
                    case Enums.GifModeEnum.Rectangle1080x720:
                        GifWidth = 1080;
                        GifHeight = 720;
                        break;
                    default:
                        GifWidth = 1280;
                        GifHeight = 720;
                        break;
                }
                // Only GifSize itself is notified here. The GIF size label needs
                // RefreshRecommendedSizeTextForGifOverlay to update.
                NotifyPropertyChanged(nameof(GifSize));
            }
        }

        /// <summary>
        /// Plain storage without notification. It is normally set through GifSize, and direct
        /// writes are not announced to bindings.
        /// </summary>
        public int GifHeight
        {
            get { return _GifHeight; }
            set { _GifHeight = value; }
        }


        public int GifWidth
        {
            get { return _GifWidth; }
            set { _GifWidth = value; }
        }
        /// <summary>
        /// Raw output height before rotation, normally written by the VideoResolution setter. It
        /// raises no notification.
        /// </summary>
        public Int32 VideoResolutionHeight
        {
            get
            {
                return _videoResolutionHeight;
            }
            set
            {
                _videoResolutionHeight = value;
            }
        }

        public Int32 VideoResolutionWidth
        {
            get
            {
                return _videoResolutionWidth;
            }
            set
            {
                _videoResolutionWidth = value;
            }
        }

        /// <summary>
        /// Output width after rotation: for 90 or 270 it returns the stored height, so 1920x1080
        /// rotated 270 reports 1080 wide.
        /// </summary>
        [JsonIgnore]
        public Int32 VideoResolutionWidthAfterRotation
        {
            get
            {
                switch (LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        return VideoResolutionHeight;
                    default:
                        return VideoResolutionWidth;
                }
            }
        }

        /// <summary>
        /// Output height after rotation, returning the stored width for a quarter turn either way.
        /// </summary>
        [JsonIgnore]
        public Int32 VideoResolutionHeightAfterRotation
        {
            get
            {
                switch (LiveViewRotation)
                {
                    case Settings.LiveViewRotation90:
                    case Settings.LiveViewRotation270:
                        return VideoResolutionWidth;
                    default:
                        return VideoResolutionHeight;
                }
            }
        }

        /// <summary>
        /// Identifier of the template for the start screen. The capture and sharing screens below
        /// store theirs the same way, and each change is announced.
        /// </summary>
        string _startScreenTemplateId;
        public string StartScreenTemplateId
        {
            get
            {
                return _startScreenTemplateId;
            }
            set
            {
                _startScreenTemplateId = value;
                NotifyPropertyChanged(nameof(StartScreenTemplateId));
            }
        }

        string _captureScreenTemplateId;
        public string CaptureScreenTemplateId
        {
            get
            {
                return _captureScreenTemplateId;
            }
            set
            {
                _captureScreenTemplateId = value;
                NotifyPropertyChanged(nameof(CaptureScreenTemplateId));
            }
        }

        string _sharingScreenTemplateId;
        public string SharingScreenTemplateId
        {
            get
            {
                return _sharingScreenTemplateId;
            }
            set
            {
                _sharingScreenTemplateId = value;
                NotifyPropertyChanged(nameof(SharingScreenTemplateId));
            }
        }

        /// <summary>
        /// Auto-properties like this one raise no notification when replaced. Init assigns an empty
        /// list so a new instance never starts with null here.
        /// </summary>
        public List<string> AvailableDefaultEffects
        {
            get;
            set;
        }

        public List<string> AvailableCustomEffectsAssetsIds
        {
            get;
            set;
        }

        public List<VideoTimeline> VideoTimelines
        {
            get;
            set;
        }

        bool _isReverseVideoEnabled = false;
        public bool IsReverseVideoEnabled
        {
            get
            {
                return _isReverseVideoEnabled;
            }
            set
            {
                _isReverseVideoEnabled = value;
                NotifyPropertyChanged(nameof(IsReverseVideoEnabled));
            }
        }

        bool _flipHorizontal = false;
        public bool FlipHorizontal
        {
            get
            {
                return _flipHorizontal;
            }
            set
            {
                _flipHorizontal = value;
                NotifyPropertyChanged(nameof(FlipHorizontal));
            }
        }

        bool _isStartCaptureWhenMotionIsDetectedEnabled = false;
        public bool IsStartCaptureWhenMotionIsDetectedEnabled
        {
            get
            {
                return _isStartCaptureWhenMotionIsDetectedEnabled;
            }
            set
            {
                _isStartCaptureWhenMotionIsDetectedEnabled = value;
                NotifyPropertyChanged(nameof(IsStartCaptureWhenMotionIsDetectedEnabled));
            }
        }

        bool _is360SlowMotionVideoTypeSelected = false;
        public bool Is360SlowMotionVideoTypeSelected
        {
            get
            {
                return _is360SlowMotionVideoTypeSelected;
            }
            set
            {
                _is360SlowMotionVideoTypeSelected = value;
                NotifyPropertyChanged(nameof(Is360SlowMotionVideoTypeSelected));
            }
        }

        /// <summary>
        /// Set to an empty list by Init. Replacing the list is not announced to bindings.
        /// </summary>
        public List<GreenScreenBackground> GreenScreenBackgrounds
        {
            get;
            set;
        }
        /// <summary>
        /// The survey questions live in an observable collection, so additions and removals are
        /// reported by the collection itself. The setter only announces that the whole collection
        /// was replaced.
        /// </summary>
        AsyncObservableCollection<SurveyQuestion> _surveyQuestions;
        public AsyncObservableCollection<SurveyQuestion> SurveyQuestions
        {
            get
            {
                return _surveyQuestions;
            }
            set
            {
                _surveyQuestions = value;
                NotifyPropertyChanged(nameof(SurveyQuestions));
            }
        }

        bool _surveyEnabled;
        public bool SurveyEnabled
        {
            get
            {
                return _surveyEnabled;
            }
            set
            {
                _surveyEnabled = value;
                NotifyPropertyChanged(nameof(SurveyEnabled));
            }
        }

        bool _disclaimerDisplay;
        public bool DisclaimerDisplay
        {
            get
            {
                return _disclaimerDisplay;
            }
            set
            {
                _disclaimerDisplay = value;
                NotifyPropertyChanged(nameof(DisclaimerDisplay));
            }
        }

        string _disclaimerText;
        public string DisclaimerText
        {
            get
            {
                return _disclaimerText;
            }
            set
            {
                _disclaimerText = value;
                NotifyPropertyChanged(nameof(DisclaimerText));
            }
        }
        string _triggerapplication;
        public string TriggerApplication
        {
            get
            {
                return _triggerapplication;
            }
            set
            {
                _triggerapplication = value;
                NotifyPropertyChanged(nameof(TriggerApplication));
            }
        }

        string _triggerUrl;
        public string TriggerUrl
        {
            get
            {
                return _triggerUrl;
            }
            set
            {
                _triggerUrl = value;
                NotifyPropertyChanged(nameof(TriggerUrl));
            }
        }

        /// <summary>
        /// Virtual attendant media. Init loads a default set from the application's content folder.
        /// </summary>
        SettingVirtualAttendant _virtualAttendant;
        public SettingVirtualAttendant VirtualAttendant
        {
            get
            {
                return _virtualAttendant;
            }
            set
            {
                _virtualAttendant = value;
                NotifyPropertyChanged(nameof(VirtualAttendant));
            }
        }

        bool _isFlashScreenEnabled;
        public bool IsFlashScreenEnabled
        {
            get
            {
                return _isFlashScreenEnabled;
            }
            set
            {
                _isFlashScreenEnabled = value;
                NotifyPropertyChanged(nameof(IsFlashScreenEnabled));
            }
        }

        /// <summary>
        /// Nested GIF and boomerang options. Changes inside the object do not reach this class's
        /// listeners, so the slow-motion label has its own refresh method.
        /// </summary>
        SettingsGifAndBoomerang _gifAndBoomerang;
        public SettingsGifAndBoomerang GifAndBoomerang
        {
            get
            {
                return _gifAndBoomerang;
            }
            set
            {
                _gifAndBoomerang = value;
                NotifyPropertyChanged(nameof(GifAndBoomerang));
            }
        }

        SettingsPayments _payments;
        public SettingsPayments Payments
        {
            get
            {
                return _payments;
            }
            set
            {
                _payments = value;
                NotifyPropertyChanged(nameof(Payments));
            }
        }

        /// <summary>
        /// Runtime-only flag excluded from JSON, so it is never persisted and Init resets it to
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool ActiveDragDrop
        {
            get;
            set;
        }

        private bool _isRetakeButtonEnabled;
        public bool IsRetakeButtonEnabled
        {
            get
            {
                return _isRetakeButtonEnabled;
            }
            set
            {
                _isRetakeButtonEnabled = value;
                NotifyPropertyChanged(nameof(IsRetakeButtonEnabled));
            }
        }

        bool _enableUpload;
        public bool EnableUpload
        {
            get
            {
                return _enableUpload;
            }
            set
            {
                _enableUpload = value;
                NotifyPropertyChanged(nameof(EnableUpload));
            }
        }

        /// <summary>
        /// Asset id for the start screen image. Its setter also announces
        /// StartScreenImageAssetFullPath, because that path is computed from this id.
        /// </summary>
        string _startScreenImageAssetId;
        public string StartScreenImageAssetId
        {
            get
            {
                return _startScreenImageAssetId;
            }
            set
            {
                _startScreenImageAssetId = value;
                NotifyPropertyChanged(nameof(StartScreenImageAssetId));
                NotifyPropertyChanged(nameof(StartScreenImageAssetFullPath));
            }
        }

        string _sayCheeseImageAssetId;
        public string SayCheeseImageAssetId
        {
            get
            {
                return _sayCheeseImageAssetId;
            }
            set
            {
                _sayCheeseImageAssetId = value;
                NotifyPropertyChanged(nameof(SayCheeseImageAssetId));
                NotifyPropertyChanged(nameof(SayCheeseImageAssetFullPath));
            }
        }

        /// <summary>
        /// The soundtrack id works like the other single-asset ids: a change announces the id and
        /// its derived full path.
        /// </summary>
        string _videoMp3SoundTrackAssetId;
        public string VideoMp3SoundTrackAssetId
        {
            get
            {
                return _videoMp3SoundTrackAssetId;
            }
            set
            {
                _videoMp3SoundTrackAssetId = value;
                NotifyPropertyChanged(nameof(VideoMp3SoundTrackAssetId));
                NotifyPropertyChanged(nameof(VideoMp3SoundTrackAssetFullPath));
            }
        }

        string _preRollVideoAssetId;
        public string PreRollVideoAssetId
        {
            get
            {
                return _preRollVideoAssetId;
            }
            set
            {
                _preRollVideoAssetId = value;
                NotifyPropertyChanged(nameof(PreRollVideoAssetId));
                NotifyPropertyChanged(nameof(PreRollVideoAssetFullPath));
            }
        }

        string _postRollVideoAssetId;
        public string PostRollVideoAssetId
        {
            get
            {
                return _postRollVideoAssetId;
            }
            set
            {
                _postRollVideoAssetId = value;
                NotifyPropertyChanged(nameof(PostRollVideoAssetId));
                NotifyPropertyChanged(nameof(PostRollVideoAssetFullPath));
            }
        }

        string _videoOverlayAssetId;
        public string VideoOverlayAssetId
        {
            get
            {
                return _videoOverlayAssetId;
            }
            set
            {
                _videoOverlayAssetId = value;
                NotifyPropertyChanged(nameof(VideoOverlayAssetId));
                NotifyPropertyChanged(nameof(VideoOverlayAssetFullPath));
            }
        }

        string _watermarkAssetId;
        public string WatermarkAssetId
        {
            get
            {
                return _watermarkAssetId;
            }
            set
            {
                _watermarkAssetId = value;
                NotifyPropertyChanged(nameof(WatermarkAssetId));
                NotifyPropertyChanged(nameof(WatermarkAssetFullPath));
            }
        }

        /// <summary>
        /// Replacing the list is announced; adding to or removing from the existing list is not.
        /// </summary>
        List<string> _gifOverlayAssetIds;
        public List<string> GifOverlayAssetIds
        {
            get
            {
                return _gifOverlayAssetIds;
            }
            set
            {
                _gifOverlayAssetIds = value;
                NotifyPropertyChanged(nameof(GifOverlayAssetIds));
            }
        }

        public List<string> DigitalPropsAssetIds
        {
            get;
            set;
        }

        /// <summary>
        /// Stored style name. Setting it also announces IsCustomDigitalPropsStyle, which is
        /// computed from this field.
        /// </summary>
        string _digitalPropsStyle;
        public string DigitalPropsStyle
        {
            get
            {
                return _digitalPropsStyle;
            }
            set
            {
                _digitalPropsStyle = value;
                NotifyPropertyChanged("DigitalPropsStyle");
                NotifyPropertyChanged("IsCustomDigitalPropsStyle");
            }
        }

        [JsonIgnore]
        public bool IsCustomDigitalPropsStyle
        {
            get
            {
                // Case-insensitive match, so "custom" or "CUSTOM" also count. A null style gives
                // false, and the default "Default" gives false.
                return string.Equals(_digitalPropsStyle, "Custom", StringComparison.OrdinalIgnoreCase);
            }
        }

        public List<string> VideoMp3SoundTrackAssetIds
        {
            get;
            set;
        }

        public List<string> VideoImageOverlayAssetIds
        {
            get;
            set;
        }

        /// <summary>
        /// Overlay settings for animated video overlays; Init starts this as an empty list.
        /// </summary>
        public List<VideoAnimatedOverlayAssetConfiguration> VideoAnimatedOverlayAssetConfigurations
        {
            get;
            set;
        }

        public List<string> FavoriteTemplateIds
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves the stored asset id to a file path for this event's Id. A null or empty id
        /// returns an empty string without calling EventAssetsManager, so callers test for empty
        /// rather than null. The full paths below follow the same rule.
        /// </summary>
        [JsonIgnore]
        public string StartScreenImageAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(StartScreenImageAssetId))
                {
                    return string.Empty;
                }
                // The lookup uses this instance's Id, so the path follows whichever event these
                // settings belong to.
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, StartScreenImageAssetId);
            }
        }

        [JsonIgnore]
        public string SayCheeseImageAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(SayCheeseImageAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, SayCheeseImageAssetId);
            }
        }

        [JsonIgnore]
        public string VideoMp3SoundTrackAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(VideoMp3SoundTrackAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, VideoMp3SoundTrackAssetId);
            }
        }

        [JsonIgnore]
        public string PreRollVideoAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(PreRollVideoAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, PreRollVideoAssetId);
            }
        }

        [JsonIgnore]
        public string PostRollVideoAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(PostRollVideoAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, PostRollVideoAssetId);
            }
        }

        [JsonIgnore]
        public string VideoOverlayAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(VideoOverlayAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, VideoOverlayAssetId);
            }
        }

        [JsonIgnore]
        public string WatermarkAssetFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(WatermarkAssetId))
                {
                    return string.Empty;
                }
                return EventAssetsManager.GetAssetFullPathForAssetId(Id, WatermarkAssetId);
            }
        }

        /// <summary>
        /// Where this event's settings file is stored, computed from this instance's Id each time
        /// it is read.
        /// </summary>
        [JsonIgnore]
        public string SettingsFileFullPath
        {
            get
            {
                return GetSettingsFullPathForEventId(this.Id);
            }
        }

        bool _isUploadOriginalPhotosEnabled = true;
        public bool IsUploadOriginalPhotosEnabled
        {
            get
            {
                return _isUploadOriginalPhotosEnabled;
            }
            set
            {
                _isUploadOriginalPhotosEnabled = value;
                NotifyPropertyChanged(nameof(IsUploadOriginalPhotosEnabled));
            }
        }

        bool _isSkipSharingScreenEnabled;
        public bool IsSkipSharingScreenEnabled
        {
            get
            {
                return _isSkipSharingScreenEnabled;
            }
            set
            {
                _isSkipSharingScreenEnabled = value;
                NotifyPropertyChanged(nameof(IsSkipSharingScreenEnabled));
            }
        }

        /// <summary>
        /// Every construction runs Init, so each field starts at its default. When Newtonsoft.Json
        /// creates an object through this constructor, the values read from JSON then replace those
        /// defaults.
        /// </summary>
        public Settings()
        {
            Init();
        }
        /// <summary>
        /// Resets this object to factory defaults. Every list and nested settings object is
        /// replaced with a new one, so references held elsewhere still point to the old instances.
        /// </summary>
        public void Init()
        {
            // Marks a freshly built object with the current schema version constant.
            SchemaVersion = SchemaVersionForV81;
            ActiveDragDrop = false;
            SecondsFirstShots = 5;
            SecondsBetweenShots = 5;
            SecondsBetweenGroups = 30;
            SecondsDisplayPhotos = 3;
            ShowThumbs = true;
            HideCancelButton = false;
            StartScreenSpaceToStart = true;
            StartScreenTouchToStart = true;
            PrintAutomatically = true;
            PrintsMax = 3;
            PrintWindowMax = 5;
            MaxPrintsPerEvent = 5000;
            IsPrintToBothPrintersEnabled = false;
            PrintsHideAfterMax = false;
            TextChooseBackground = "Choose a background";
            TextSelectAnEffect = "Choose an effect";
            textAutoFocus = "Camera was unable to focus. Please set camera and/or lens to manual focus and try again.";
            textEmailQueued = "Email Queued";
            textSmsQueued = "SMS Queued";
            TextWhatsAppQueued = "WhatsApp Queued";
            TextStart = "";
            TextPrint = string.Empty;
            TextEmail = SurveyQuestionTypeEmail;
            TextEnterEmail = "Enter email";
            TextSendEmail = "Send email";
            TextHowManyCopies = string.Empty;
            TextCopies = string.Empty;
            TextScanWithYourMobilePhone = "Scan with your mobile phone";
            TextConnectToWifi = "Connect to Wifi";
            TextDeleteButtonOnDigitalProps = "Delete";
            TextNextButtonOnDigitalProps = "Next";

            TextNextButtonOnTemplateSelection = "Next";
            TextNextButtonOnChooseAnEffect = "Next";

            TextSendSMS = "Send SMS";
            TextSendWhatsApp = "Send";
            TextEnterPhoneNumber = "Enter phone number";
            TextSms = "SMS";
            TextWhatsApp = "WhatsApp";
            TextTwitter = "Twitter";
            TextScanQR = "Scan QR";
            TextDisclaimerHeader = "Do you agree with the terms?";
            TextDone = "Done";
            TextProcessingVideo = "Processing Video";
            TextPhoto = "Photo";
            TextPhotos = "Photos";
            TextBoomerang = "Boomerang";
            TextSlowMoOr360 = "360/Slow-mo";
            TextGIF = "GIF";
            TextPrintOnly = "Print";
            TextPrintAndGIF = "Print & GIF";
            TextVideo = "Video";
            TextNext = "Next";
            TextThankYou = "Thank You";
            TextPleaseScanTheQRCodeAgain = "The session is not valid anymore. Please, scan the QR code again.";
            TextAnotherDeviceHasStartedASession = "Another device has started a session.";
            TextSkipButton = "Skip";
            TextContinueOnBooth = "Continue on Booth";
            TextBackButtonOnSurvey = "Previous";
            TextNextButtonOnSurvey = "Next";
            TextQuestionOnSurvey = "Question";
            TextPrinting = string.Empty;
            TextDownloadingVideo = "Downloading Video";
            TextIAgree = "I agree";
            TextCancelSession = "Cancel session";
            ChooseTemplateText = "Choose a template";
            ChooseEffectText = "Choose an effect";
            TextClearSignature = "Clear signature";
            TextAcceptSignature = "Accept signature";
            TextAreaToSign = @"USE YOUR FINGER TO SIGN BELOW";
            TextFinish = "Done";
            TextLock = "Lock";
            TextStartSessionOnBoothGuestControl = "Start session";
            TextScanWithYourCameraAppToControlFromYourPhone = "Scan with your camera app to control from your phone";
            TextNextButtonOnGreenScreenBackgroundSelection = "Next";
            TextRetake = "Retake";

            TextDeleteSessionConfirmation = "Are you sure you want to delete this session?";
            TextDeleteSessionConfirmationYesButton = "Yes";
            TextDeleteSessionConfirmationNoButton = "No";
            TextRecording = "Recording...";
            TextDownloading = "Downloading...";
            TextProcessing = "Processing...";
            TextConnectingToGoPro = "Connecting to GoPro...";

            IsDigitalPropsChecked = false;
            IsWatermarkChecked = false;
            IsPrintChecked = true;
            IsOriginalsChecked = true;
            IsGIFsChecked = true;
            IsVideosChecked = true;
            TriggerCameraAutomatically = true;
            EnableLiveview = true;
            GreenscreenEnable = false;
            LiveViewGreenscreenEnable = false;
            PrintButtonVisible = true;
            EffectSetting = Enums.EffectSettingEnum.No;
            LiveViewRotation = Settings.LiveViewRotationNone;
            ClipLiveviewToTemplate = true;
            LiveviewMirror = true;
            StartScreenStretch = 3;
            StartScreenColor = "#FF262626";
            ThemeColor = "#FFce345b";
            SecondaryColor = "#FFFFFFFF";
            UseEmail = true;
            MaskEmail = false;
            PostProcessEnable = false;
            PostProcessExe = "";
            StartInFullscreen = false;
            // Separate green screen settings are kept for shots with flash and without flash, each
            // starting from its own defaults.
            GreenScreenFlashSettings = new GreenScreenSettings();
            GreenScreenNonFlashSettings = new GreenScreenSettings();
            UseSms = true;
            SmsMessage = "Here is your photo";
            UseQrCode = true;
            OnlinePrevNextButton = true;
            AutoGSBackground = true;
            // The default email body keeps {image} and {share_icon} as literal tokens inside its
            // HTML.
            EmailSettings = new EmailSettings { User = "", DefaultBody = "<h2>Here is your photo</h2>{image} <br>\n {share_icon}", DefaultSubject = @"Here is your photo" };
            GreenScreenBackgrounds = new List<GreenScreenBackground>();
            VideoTimelines = new List<VideoTimeline>();
            SharingButtonLocation = SharingButtonLocationRight;
            SharingHideDoneButton = false;
            SharingShowOriginals = true;
            SharingShowLabels = true;
            EnableUpload = true;
            GifReverse = false;
            IsOnlyGIF = true;
            IsPhotoModeEnabled = true;
            IsAutomaticAnimatedGIFGenerationEnabled = true;
            IsSlowMoOr360ModeEnabled = true;
            IsVideo = true;
            GIFOptionTextVisibility = true;
            FacebookPageEnabled = false;
            FacebookPageApprovalText = "Would you like to allow sending this photo to: [NameOfFacebookPage] on Facebook?";
            FacebookPageRequireApproval = false;
            FacebookAccessToken = "";
            TwitterEnable = true;
            TwitterMessage = "";
            ThumbnailLocationIndex = ThumbnailLocationBottom;
            ShowBrowseButton = true;
            GifNumberPhotos = 4;
            // Assigned through the clamping properties. The GIF and boomerang defaults fall inside
            // their ranges (500 in 50..500 and 50 in 25..500), so reading them back gives the same
            // numbers.
            GifDelayBetweenFrames = 500;
            BoomerangDelayBetweenFrames = 50;
            BoomerangLength = 1;
            // Assigning the preset also fills GifWidth and GifHeight with 1280 by 720.
            GifSize = Enums.GifModeEnum.Rectangle720p;
            SurveyQuestions = new AsyncObservableCollection<SurveyQuestion>();
            // The release text keeps {Name of Organization} as a literal token, and paragraphs are
            // separated by CRLF pairs.
            DisclaimerText = "I hereby grant the {Name of Organization} permission to use my likeness in a photograph, video, or other digital media (“photo”) in any and all of its publications, including web-based publications, without payment or other consideration.\r\n\r\nI understand and agree that all photos will become the property of the {Name of Organization} and will not be returned.\r\n\r\nI hereby irrevocably authorize the {Name of Organization} to edit, alter, copy, exhibit, publish, or distribute these photos for any lawful purpose. In addition, I waive any right to inspect or approve the finished product wherein my likeness appears. Additionally, I waive any right to royalties or other compensation arising or related to the use of the photo.\r\n\r\nI hereby hold harmless, release, and forever discharge the {Name of Organization} from all claims, demands, and causes of action which I, my heirs, representatives, executors, administrators, or any other persons acting on my behalf or on behalf of my estate have or may have by reason of this authorization.\r\n\r\nI HAVE READ AND UNDERSTAND THE ABOVE PHOTO RELEASE.";
            DisclaimerDisplay = false;
            // Reads media from a folder under the virtual attendant content directory, so each
            // construction touches the file system.
            VirtualAttendant = SettingVirtualAttendant.LoadMediaFromFolder(Path.Combine(AppDirectories.VirtualAttendantContent, "Audio - American Female"));
            VideoMaxLength = 10;
            // Assigning the preset sets the 1280 by 720 output size and raises the size label
            // notifications.
            VideoResolution = VideoResolutionEnum.HD_1280x720;
            VideoOverlay = String.Empty;
            CountdownBeforeVideo1InSeconds = 5;
            CountdownBeforeNextVideosInSeconds = 5;
            NumberOfVideoClips = 1;
            // The default keyboard depends on the running OS: Windows 10 or later uses the system
            // keyboard option, and older systems use the other enum choice.
            if (ProcessUtility.IsWindows10OrHigher())
            {
                SelectedVirtualKeyboardOption = Enums.VirtualKeyboardOptionEnum.Windows10UseWindows10Keyboard;
            }
            else
            {
                SelectedVirtualKeyboardOption = Enums.VirtualKeyboardOptionEnum.Windows7UseDslrBoothKeyboard;
            }
            IsForceWindowsVirtualKeyboardToShowEnabled = false;
            IsBeautifyFilterEnabled = false;
            IsBeautifyFilterOnLiveViewEnabled = false;
            FlipHorizontal = false;
            // These button captions come from the localization text instance rather than from
            // fixed English strings like the other texts.
            FacebookPageApprovalYesButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalYesButtonText;
            FacebookPageApprovalNoButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalNoButtonText;
            SelectedSharpenProfile = SharpenProfileForDropdown.StandardProfileName;
            IsBoothGuestControlEnabled = false;
            AvailableDefaultEffects = new List<string>();
            AvailableCustomEffectsAssetsIds = new List<string>();
            FavoriteTemplateIds = new List<string>();
            DigitalPropsAssetIds = new List<string>();
            DigitalPropsStyle = "Default";
            VideoMp3SoundTrackAssetIds = new List<string>();
            VideoImageOverlayAssetIds = new List<string>();
            VideoAnimatedOverlayAssetConfigurations = new List<VideoAnimatedOverlayAssetConfiguration>();
            GifOverlayAssetIds = new List<string>();
            VideoOutputQuality = 5;
            IsFlashScreenEnabled = true;
            // Font defaults sit in separate public methods, so the start and sharing buttons can
            // be reset alone without running the rest of Init.
            SetDefaultValuesForStartSessionButtonsFont();
            SetDefaultValuesForSharingScreenButtonsFont();
            AreWelcomeScreenBoothIconsEnabled = true;
            GifAndBoomerang = new SettingsGifAndBoomerang();
            IsUploadOriginalPhotosEnabled = true;
            WhatsAppCountryCode = "1";
            WhatsAppMessage = "Here is your photo";
            Payments = new SettingsPayments();
            IsAIPortraitsEnabled = false;
            AIPortraitPresets = new List<LBAIPortraitPreset>();
            AIPortraitPresetImageAssetIds = new List<string>();
            AIPortraitsCustomTexts = new LBAIPortraitsCustomTexts();
        }

        /// <summary>
        /// Resets the start session button font to Arial at size 25.
        /// </summary>
        public void SetDefaultValuesForStartSessionButtonsFont()
        {
            StartSessionButtonsFontFamily = "Arial";
            StartSessionButtonsFontSize = 25d;
        }

        /// <summary>
        /// Resets the sharing screen button font to Arial at size 25.
        /// </summary>
        public void SetDefaultValuesForSharingScreenButtonsFont()
        {
            SharingButtonsFontFamily = "Arial";
            SharingButtonsFontSize = 25d;
        }

        /// <summary>
        /// Copies the shared settings' Id, not this instance's Id, into the app settings as the
        /// current event and saves it.
        /// </summary>
        void SetEventIdToCurrentSettingsIdAndSaveAppSettings()
        {
            // A null or empty Id skips both the assignment and the save, so the stored event id is
            // never replaced with a blank.
            if (!string.IsNullOrEmpty(Settings.Instance.Id))
            {
                AppSettings.Instance.EventId = Settings.Instance.Id;
                AppSettings.Instance.Save();
            }
        }

        /// <summary>
        /// Uses the local computer's NetBIOS name from Environment.MachineName as the device name.
        /// </summary>
        public static string GetDeviceName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Records this machine as the last device to update these settings.
        /// </summary>
        public void SetLastUpdatedDeviceToThisOne()
        {
            LastUpdatedDevice = GetDeviceName();
        }
    }
}
