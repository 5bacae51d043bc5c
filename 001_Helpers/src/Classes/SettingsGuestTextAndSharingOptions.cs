/*
 * Holds guest-facing texts, capture and live-view options, beautify and AI switches, green-screen,
 * sharing, video and upload settings as bindable properties on the Settings class. Nearly every
 * setter stores its backing field and then calls NotifyPropertyChanged with the property's name as
 * a string literal, so renaming a property means also editing that literal. Derived properties,
 * most of them marked JsonIgnore, compute their value from stored ones, and the setters they
 * depend on also raise notifications for them. Some setters cascade: beautify switches chain into
 * the live-view beautify flag, and each session-type flag runs
 * EnablePhotoModeIfNoSessionTypeSelected after its field changes. A few setters reshape input,
 * such as the video length floor and the sharpen-profile name.
 */
using Newtonsoft.Json;
using Helpers.Localization;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Helpers.Classes
{
	public partial class Settings : BaseFieldClass
	{
		#region TEXT
		/// <summary>
		/// Each text property below follows one pattern: the setter stores the string as given,
		/// with no null or empty check, and then raises a notification under the property's own
		/// name, which bindings must use exactly.
		/// </summary>
		public string TextBackButtonOnSurvey
		{
			get
			{
				return this._textBackButtonOnSurvey;
			}

			set
			{
				this._textBackButtonOnSurvey = value;
				this.NotifyPropertyChanged( "TextBackButtonOnSurvey" );
			}
		}
		public string TextQuestionOnSurvey
		{
			get
			{
				return this._textQuestionOnSurvey;
			}

			set
			{
				this._textQuestionOnSurvey = value;
				this.NotifyPropertyChanged( "TextQuestionOnSurvey" );
			}
		}
		public string TextDownloadingVideo
		{
			get
			{
				return this._textDownloadingVideo;
			}

			set
			{
				this._textDownloadingVideo = value;
				this.NotifyPropertyChanged( "TextDownloadingVideo" );
			}
		}
		public string TextPrinting
		{
			get
			{
				return this._textPrinting;
			}

			set
			{
				this._textPrinting = value;
				this.NotifyPropertyChanged( "TextPrinting" );
			}
		}
		public string TextIAgree
		{
			get
			{
				return this._textIAgree;
			}

			set
			{
				this._textIAgree = value;
				this.NotifyPropertyChanged( "TextIAgree" );
			}
		}
		public string TextCancelSession
		{
			get
			{
				return this._textCancelSession;
			}

			set
			{
				this._textCancelSession = value;
				this.NotifyPropertyChanged( "TextCancelSession" );
			}
		}
		public string TextDisclaimerWarning
		{
			get
			{
				return this._textDisclaimerWarning;
			}

			set
			{
				this._textDisclaimerWarning = value;
				this.NotifyPropertyChanged( "TextDisclaimerWarning" );
			}
		}
		public string TextClearSignature
		{
			get
			{
				return this._textClearSignature;
			}

			set
			{
				this._textClearSignature = value;
				this.NotifyPropertyChanged( "TextClearSignature" );
			}
		}
		public string TextAcceptSignature
		{
			get
			{
				return this._textAcceptSignature;
			}

			set
			{
				this._textAcceptSignature = value;
				this.NotifyPropertyChanged( "TextAcceptSignature" );
			}
		}
		public string TextAreaToSign
		{
			get
			{
				return this._textAreaToSign;
			}

			set
			{
				this._textAreaToSign = value;
				this.NotifyPropertyChanged( "TextAreaToSign" );
			}
		}
		public string TextStartSessionOnBoothGuestControl
		{
			get
			{
				return this._textStartSessionOnBoothGuestControl;
			}

			set
			{
				this._textStartSessionOnBoothGuestControl = value;
				this.NotifyPropertyChanged( "TextStartSessionOnBoothGuestControl" );
			}
		}
		public string TextScanWithYourCameraAppToControlFromYourPhone
		{
			get
			{
				return this._textScanWithYourCameraAppToControlFromYourPhone;
			}

			set
			{
				this._textScanWithYourCameraAppToControlFromYourPhone = value;
				this.NotifyPropertyChanged( "TextScanWithYourCameraAppToControlFromYourPhone" );
			}
		}
		public string TextNextButtonOnGreenScreenBackgroundSelection
		{
			get
			{
				return this._textNextButtonOnGreenScreenBackgroundSelection;
			}
			set
			{
				this._textNextButtonOnGreenScreenBackgroundSelection = value;
				this.NotifyPropertyChanged( "TextNextButtonOnGreenScreenBackgroundSelection" );
			}
		}
		/// <summary>
		/// The name order differs from the Text* properties, but the notification string still
		/// matches this property's own name, which is what bindings listen for.
		/// </summary>
		public string ChooseTemplateText
		{
			get
			{
				return this._chooseTemplateText;
			}
			set
			{
				this._chooseTemplateText = value;
				this.NotifyPropertyChanged( "ChooseTemplateText" );
			}
		}

		public string ChooseEffectText
		{
			get
			{
				return this._chooseEffectText;
			}
			set
			{
				this._chooseEffectText = value;
				this.NotifyPropertyChanged( "ChooseEffectText" );
			}
		}

		public string TextRetake
		{
			get
			{
				return this._textRetake;
			}
			set
			{
				this._textRetake = value;
				this.NotifyPropertyChanged( "TextRetake" );
			}
		}
		public string TextDeleteSessionConfirmation
		{
			get
			{
				return this._textDeleteSessionConfirmation;
			}
			set
			{
				this._textDeleteSessionConfirmation = value;
				this.NotifyPropertyChanged( "TextDeleteSessionConfirmation" );
			}
		}
		public string TextDeleteSessionConfirmationYesButton
		{
			get
			{
				return this._textDeleteSessionConfirmationYesButton;
			}
			set
			{
				this._textDeleteSessionConfirmationYesButton = value;
				this.NotifyPropertyChanged( "TextDeleteSessionConfirmationYesButton" );
			}
		}
		public string TextDeleteSessionConfirmationNoButton
		{
			get
			{
				return this._textDeleteSessionConfirmationNoButton;
			}
			set
			{
				this._textDeleteSessionConfirmationNoButton = value;
				this.NotifyPropertyChanged( "TextDeleteSessionConfirmationNoButton" );
			}
		}

		/// <summary>
		/// From here the region also holds feature switches, not only texts; they follow the same
		/// store-then-notify pattern unless noted.
		/// </summary>
		public bool IsDigitalPropsChecked
		{
			get
			{
				return this._isDigitalPropsChecked;
			}
			set
			{
				this._isDigitalPropsChecked = value;
				this.NotifyPropertyChanged( "IsDigitalPropsChecked" );
			}
		}

		/// <summary>
		/// Derived view of IsBeautifyFilterEnabled for a two-option control; JsonIgnore keeps it
		/// out of JSON so the stored state lives only in IsBeautifyFilterEnabled. The getter
		/// ignores _isBeautifyFilterOff and reads the enabled flag directly, so only a true value
		/// has an effect: setting true turns the filter off, while setting false stores false and
		/// changes nothing else. Both option names are then notified so the paired control
		/// refreshes.
		/// </summary>
		[JsonIgnore]
		public bool IsBeautifyFilterOff
		{
			get => !this.IsBeautifyFilterEnabled; set
			{
				this._isBeautifyFilterOff = value;
				if (this._isBeautifyFilterOff)
				{
					this.IsBeautifyFilterEnabled = false;
				}

				this.NotifyPropertyChanged("IsBeautifyFilterOff");
				this.NotifyPropertyChanged("IsBeautifyFilterOn");
			}
		}

		/// <summary>
		/// Mirror of IsBeautifyFilterOff: only true is acted on, turning the filter on through
		/// IsBeautifyFilterEnabled; false is stored in _isBeautifyFilterOn but the getter never
		/// reads that field. Example: setting true on a disabled filter calls the enabled setter,
		/// which notifies IsBeautifyFilterEnabled, and then both option names are notified here.
		/// </summary>
		[JsonIgnore]
		public bool IsBeautifyFilterOn
		{
			get => this.IsBeautifyFilterEnabled; set
			{
				this._isBeautifyFilterOn = value;
				if (this._isBeautifyFilterOn)
				{
					this.IsBeautifyFilterEnabled = true;
				}

				this.NotifyPropertyChanged("IsBeautifyFilterOff");
				this.NotifyPropertyChanged("IsBeautifyFilterOn");
			}
		}

		/// <summary>
		/// Stored state behind the beautify on/off pair. Disabling also forces
		/// IsBeautifyFilterOnLiveViewEnabled to false through that property's setter, which
		/// notifies its own pair, so live-view beautify cannot stay on while the filter is off.
		/// Enabling leaves the live-view flag as it was.
		/// </summary>
		public bool IsBeautifyFilterEnabled 
		{ 
			get => this._isBeautifyFilterEnabled; 
			set 
			{
				this._isBeautifyFilterEnabled = value;
				this.NotifyPropertyChanged("IsBeautifyFilterEnabled");

				if (!this._isBeautifyFilterEnabled)
				{
					this.IsBeautifyFilterOnLiveViewEnabled = false;
				}
			} 
		}

		/// <summary>
		/// The setter also notifies the Disabled name because that property is computed from this
		/// one and has no field of its own.
		/// </summary>
		public bool IsAIBackgroundRemovalInLiveViewEnabled 
		{
			get => this._isAIBackgroundRemovalInLiveViewEnabled; 
			set
			{
				this._isAIBackgroundRemovalInLiveViewEnabled = value;
				this.NotifyPropertyChanged("IsAIBackgroundRemovalInLiveViewEnabled");
				this.NotifyPropertyChanged("IsAIBackgroundRemovalInLiveViewDisabled");
			} 
		}

		/// <summary>
		/// Inverse view for bindings that need the negated flag; its setter writes through the
		/// Enabled property, so both notifications come from one place. JsonIgnore keeps only the
		/// Enabled form in JSON.
		/// </summary>
		[JsonIgnore]
		public bool IsAIBackgroundRemovalInLiveViewDisabled 
		{ 
			get => !this.IsAIBackgroundRemovalInLiveViewEnabled; 
			set
			{
				this.IsAIBackgroundRemovalInLiveViewEnabled = !value;
			}
		}

		/// <summary>
		/// Can be turned off indirectly when IsBeautifyFilterEnabled is set to false; the setter
		/// notifies the Disabled name for the same reason as the AI background removal pair.
		/// </summary>
		public bool IsBeautifyFilterOnLiveViewEnabled
		{
			get => this._isBeautifyFilterOnLiveViewEnabled; set
			{
				this._isBeautifyFilterOnLiveViewEnabled = value;
				this.NotifyPropertyChanged("IsBeautifyFilterOnLiveViewEnabled");
				this.NotifyPropertyChanged("IsBeautifyFilterOnLiveViewDisabled");
			}
		}


		/// <summary>
		/// Negated view with no field; writing true here sets IsBeautifyFilterOnLiveViewEnabled to
		/// false.
		/// </summary>
		[JsonIgnore]
		public bool IsBeautifyFilterOnLiveViewDisabled
		{
			get => !this.IsBeautifyFilterOnLiveViewEnabled; set
			{
				this.IsBeautifyFilterOnLiveViewEnabled = !value;
			}
		}

		/// <summary>
		/// Stored as given; the setter applies no range check.
		/// </summary>
		public int BeautifyFilterLevel
		{
			get => this._beautifyFilterLevel; set
			{
				this._beautifyFilterLevel = value;
				this.NotifyPropertyChanged("BeautifyFilterLevel");
			}
		}

		public bool IsAIPortraitsEnabled
		{
			get => this._isAIPortraitsEnabled;
			set
			{
				this._isAIPortraitsEnabled = value;
				this.NotifyPropertyChanged("IsAIPortraitsEnabled");
			}
		}

		public bool ShowSkipAiPortraitButton
		{
			get => this._showSkipAiPortraitButton; set
			{
				this._showSkipAiPortraitButton = value;
				this.NotifyPropertyChanged("ShowSkipAiPortraitButton");
			}
		}

		/// <summary>
		/// List properties replace the reference on set; changes made inside an existing list raise
		/// no notification from this class, so callers must assign a new list for bindings to see a
		/// change.
		/// </summary>
		public List<Helpers.Classes.EventPreferences.LBAIPortraitPreset> AIPortraitPresets
		{
			get => this._aiPortraitPresets; set
			{
				this._aiPortraitPresets = value;
				this.NotifyPropertyChanged("AIPortraitPresets");
			}
		}

		public List<string> AIPortraitPresetImageAssetIds
		{
			get => this._aiPortraitPresetImageAssetIds; set
			{
				this._aiPortraitPresetImageAssetIds = value;
				this.NotifyPropertyChanged("AIPortraitPresetImageAssetIds");
			}
		}

		public Helpers.Classes.EventPreferences.LBAIPortraitsCustomTexts AIPortraitsCustomTexts
		{
			get => this._aiPortraitsCustomTexts; set
			{
				this._aiPortraitsCustomTexts = value;
				this.NotifyPropertyChanged("AIPortraitsCustomTexts");
			}
		}

		/// <summary>
		/// Output and capture flags below use the plain store-then-notify pattern with no
		/// cross-property effects.
		/// </summary>
		public bool IsWatermarkChecked
		{
			get
			{
				return this._isWatermarkChecked;
			}
			set
			{
				this._isWatermarkChecked = value;
				this.NotifyPropertyChanged( "IsWatermarkChecked" );
			}
		}
		public bool IsPrintChecked
		{
			get
			{
				return this._IsPrintChecked;
			}
			set
			{
				this._IsPrintChecked = value;
				this.NotifyPropertyChanged( "IsPrintChecked" );
			}
		}
		public bool IsOriginalsChecked
		{
			get
			{
				return this._IsOriginalsChecked;
			}
			set
			{
				this._IsOriginalsChecked = value;
				this.NotifyPropertyChanged( "IsOriginalsChecked" );
			}
		}
		public bool IsGIFsChecked
		{
			get
			{
				return this._IsGIFsChecked;
			}
			set
			{
				this._IsGIFsChecked = value;
				this.NotifyPropertyChanged( "IsGIFsChecked" );
			}
		}
		public bool IsVideosChecked
		{
			get
			{
				return this._IsVideosChecked;
			}
			set
			{
				this._IsVideosChecked = value;
				this.NotifyPropertyChanged( "IsVideosChecked" );
			}
		}
		public bool TriggerCameraAutomatically
		{
			get
			{
				return this._triggerCameraAutomatically;
			}
			set
			{
				this._triggerCameraAutomatically = value;
				this.NotifyPropertyChanged( "TriggerCameraAutomatically" );
			}
		}
		/// <summary>
		/// Also notifies IsLiveViewDuringCountdownEnabled, which is a read-only alias of this flag
		/// and has no notification of its own.
		/// </summary>
		public bool EnableLiveview
		{
			get
			{
				return this._enableLiveview;
			}
			set
			{
				this._enableLiveview = value;
				this.NotifyPropertyChanged( "EnableLiveview" );
				this.NotifyPropertyChanged( "IsLiveViewDuringCountdownEnabled" );
			}
		}

		/// <summary>
		/// Read-only alias; it only refreshes in bindings because the EnableLiveview setter names
		/// it.
		/// </summary>
		public bool IsLiveViewDuringCountdownEnabled { get => this.EnableLiveview; }

		public bool GreenscreenEnable
		{
			get
			{
				return this._greenscreenEnable;
			}
			set
			{
				this._greenscreenEnable = value;
				this.NotifyPropertyChanged( "GreenscreenEnable" );
			}
		}

		public bool IsAIBackgroundRemovalEnabled
		{
			get
			{
				return this._isAIBackgroundRemovalEnabled;
			}
			set
			{
				this._isAIBackgroundRemovalEnabled = value;
				this.NotifyPropertyChanged( "IsAIBackgroundRemovalEnabled" );
			}
		}

		public bool LiveViewGreenscreenEnable
		{
			get
			{
				return this._liveViewGreenscreenEnable;
			}
			set
			{
				this._liveViewGreenscreenEnable = value;
				this.NotifyPropertyChanged( "LiveViewGreenscreenEnable" );
			}
		}
		/// <summary>
		/// Stored as given; the setter applies no range check, and MaxPhotoReviewTimeInSeconds
		/// further down is a separate fixed value.
		/// </summary>
		public int SecondsDisplayPhotos
		{
			get
			{
				return this._secondsDisplayPhotos;
			}
			set
			{
				this._secondsDisplayPhotos = value;
				this.NotifyPropertyChanged( "SecondsDisplayPhotos" );
			}
		}
		public bool IsForceWindowsVirtualKeyboardToShowEnabled
		{
			get
			{
				return this._isForceWindowsVirtualKeyboardToShowEnabled;
			}
			set
			{
				this._isForceWindowsVirtualKeyboardToShowEnabled = value;
				this.NotifyPropertyChanged( "IsForceWindowsVirtualKeyboardToShowEnabled" );
			}
		}
		/// <summary>
		/// Changing the effect setting also notifies IsLUTFilterEnabled, whose value is derived
		/// from it.
		/// </summary>
		public Enums.EffectSettingEnum EffectSetting { get => this._effectSetting; 
			set
			{
				this._effectSetting = value;
				this.NotifyPropertyChanged( "EffectSetting" );
				this.NotifyPropertyChanged("IsLUTFilterEnabled");
			}
		}
		/// <summary>
		/// Rotation decides whether several size labels read as landscape or portrait, so the
		/// setter notifies every derived label and size text by name. GifAndBoomerang is informed
		/// through a null-conditional call, which does nothing while that object is null; adding a
		/// new rotation-dependent property means adding its name to this list.
		/// </summary>
		public int LiveViewRotation
		{
			get
			{
				return this._liveViewRotation;
			}
			set
			{
				this._liveViewRotation = value;
				this.NotifyPropertyChanged( "LiveViewRotation" );
				this.NotifyPropertyChanged( "VideoSizeLabel_1280x720_or_720x1280" );
				this.NotifyPropertyChanged("VideoSizeLabel_1920x1080_or_1080x1920");
				this.NotifyPropertyChanged("VideoSizeLabel_720x720");
				this.NotifyPropertyChanged("VideoSizeLabel_1080x1080");
				this.NotifyPropertyChanged("GifSizeLabel_720x480_or_480x720");
				this.NotifyPropertyChanged("GifSizeLabel_1080x720_or_720x1080");
				this.NotifyPropertyChanged("GifSizeLabel_720x720");
				this.NotifyPropertyChanged( "GifWidthAfterRotation" );
				this.NotifyPropertyChanged( "GifHeightAfterRotation" );
				this.NotifyPropertyChanged( "RecommendedSizeTextForGifOverlay" );
				this.NotifyPropertyChanged( "RecommendedSizeTextForSlowMoOverlays" );
				this.NotifyPropertyChanged( "RecommendedSizeTextForVideo" );
				
				this.GifAndBoomerang?.NotifyRotationChanged();
			}
		}
		/// <summary>
		/// Square labels do not depend on rotation, but they are still notified when rotation
		/// changes; they come straight from the localized SettingsText singleton.
		/// </summary>
		[JsonIgnore]
		public string VideoSizeLabel_720x720
		{
			get
			{
				return SettingsText.Instance.SettingsVideoLabel_Square_720p;
			}
		}
		[JsonIgnore]
		public string VideoSizeLabel_1080x1080
		{
			get
			{
				return SettingsText.Instance.SettingsVideoLabel_Square_1080p;
			}
		}
		/// <summary>
		/// Picks the 9x16 wording for the 90 and 270 rotation constants and the landscape wording
		/// for everything else. Example: a LiveViewRotation equal to LiveViewRotation270 returns
		/// the 720p 9x16 label, while any value not matching a case label falls to default and gets
		/// the landscape label.
		/// </summary>
		[JsonIgnore]
		public string VideoSizeLabel_1280x720_or_720x1280
		{
			get
			{
				switch (this.LiveViewRotation)
				{
					case Settings.LiveViewRotation90:
					case Settings.LiveViewRotation270:
						return SettingsText.Instance.SettingsVideoLabel_Rectangle_720p_9x16;
					case Settings.LiveViewRotationNone:
					// The default branch shares the LiveViewRotationNone result, so unexpected
					// rotation values never throw and never produce an empty label.
					default:
						return SettingsText.Instance.SettingsVideoLabel_Rectangle_720p;
				}
			}
		}
		/// <summary>
		/// Same rotation rule as the 720p label, for the 1080p pair.
		/// </summary>
		[JsonIgnore]
		public string VideoSizeLabel_1920x1080_or_1080x1920
		{
			get
			{
				switch (this.LiveViewRotation)
				{
					case Settings.LiveViewRotation90:
					case Settings.LiveViewRotation270:
						return SettingsText.Instance.SettingsVideoLabel_Rectangle_1080p_9x16;
					case Settings.LiveViewRotationNone:
					default:
						return SettingsText.Instance.SettingsVideoLabel_Rectangle_1080p;
				}
			}
		}
		public bool ClipLiveviewToTemplate
		{
			get
			{
				return this._clipLiveviewToTemplate;
			}
			set
			{
				this._clipLiveviewToTemplate = value;
				this.NotifyPropertyChanged( "ClipLiveviewToTemplate" );
			}
		}
		public bool LiveviewMirror
		{
			get
			{
				return this._liveviewMirror;
			}
			set
			{
				this._liveviewMirror = value;
				this.NotifyPropertyChanged( "LiveviewMirror" );
			}
		}

		/// <summary>
		/// Read-only alias of LiveViewStartScreen; the LiveViewStartScreen setter notifies it.
		/// </summary>
		public bool IsLiveViewOnStartScreenEnabled
		{
			get => this.LiveViewStartScreen;
		}

		public bool LiveViewStartScreen
		{
			get
			{
				return this._liveViewStartScreen;
			}
			set
			{
				this._liveViewStartScreen = value;
				this.NotifyPropertyChanged( "LiveViewStartScreen" );
				this.NotifyPropertyChanged( "IsLiveViewOnStartScreenEnabled" );
			}
		}

		/// <summary>
		/// Setter also notifies NotIsShowTemplateDuringLiveViewEnabled, the negated read-only view
		/// below.
		/// </summary>
		public bool IsShowTemplateDuringLiveViewEnabled
		{
			get => this._isShowTemplateDuringLiveViewEnabled; set
			{
				this._isShowTemplateDuringLiveViewEnabled = value;
				this.NotifyPropertyChanged("IsShowTemplateDuringLiveViewEnabled");
				this.NotifyPropertyChanged("NotIsShowTemplateDuringLiveViewEnabled");
			}
		}

		/// <summary>
		/// Negated read-only view; it has no JsonIgnore, unlike the other derived properties in
		/// this file.
		/// </summary>
		public bool NotIsShowTemplateDuringLiveViewEnabled
		{
			get => !this.IsShowTemplateDuringLiveViewEnabled; 
		}

		public int StartScreenStretch
		{
			get
			{
				return this._startScreenStretch;
			}
			set
			{
				this._startScreenStretch = value;
				this.NotifyPropertyChanged( "StartScreenStretch" );
			}
		}
		public string StartScreenColor
		{
			get
			{
				return this._startScreenColor;
			}
			set
			{
				this._startScreenColor = value;
				this.NotifyPropertyChanged( "StartScreenColor" );
			}
		}
		
		/// <summary>
		/// Fixed opaque white in #AARRGGBB form, not stored or serialized.
		/// </summary>
		[JsonIgnore]
		public string ButtonFontColor
		{
			get
			{
				return "#FFFFFFFF";
			}
		}
		/// <summary>
		/// Notifies ThemeColorContrastingColor too, because that value is recomputed from this
		/// string on every read.
		/// </summary>
		public string ThemeColor
		{
			get
			{
				return this._themeColor;
			}
			set
			{
				this._themeColor = value;
				this.NotifyPropertyChanged( "ThemeColor" );
				this.NotifyPropertyChanged( "ThemeColorContrastingColor" );
			}
		}
		/// <summary>
		/// Computed on each get by ColorHelper.GetContrastingARGBColor from the current ThemeColor;
		/// JsonIgnore keeps it out of JSON.
		/// </summary>
		[JsonIgnore]
		public string ThemeColorContrastingColor
		{
			get
			{
				return ColorHelper.GetContrastingARGBColor( this.ThemeColor );
			}
		}

		/// <summary>
		/// Unlike its neighbours, this setter raises no change notification; bindings see a new
		/// value only when they read the property again.
		/// </summary>
		public string SecondaryColor
		{
			get
			{
				return this._secondaryColor;
			}
			set
			{
				this._secondaryColor = value;
			}
		}
		public int SecondsFirstShots
		{
			get
			{
				return this._secondsFirstShots;
			}
			set
			{
				this._secondsFirstShots = value;
				this.NotifyPropertyChanged( "SecondsFirstShots" );
			}
		}

		/// <summary>
		/// Fixed bounds exposed as properties; JsonIgnore keeps them out of JSON. Changing a bound
		/// here does not clamp values that are already stored.
		/// </summary>
		[JsonIgnore]
		public int MaxBeforePhotosCountdownInSeconds { get => 30; }
		[JsonIgnore]
		public double MinSlowMoOr360LengthInSeconds { get => 1; }
		[JsonIgnore]
		public int MinVideoMaxLengthInSeconds { get => 5; }
		[JsonIgnore]
		public int MinVideoOutputQuality { get => 1; }
		[JsonIgnore]
		public int MaxVideoOutputQuality { get => 8; }
		[JsonIgnore]
		public int MaxPhotoReviewTimeInSeconds { get => 30;  }
		/// <summary>
		/// Countdown and clip-count setters store values as given; no bound from the fixed
		/// properties above is applied here.
		/// </summary>
		public int CountdownBeforeVideo1InSeconds
		{
			get
			{
				return this._countdownBeforeVideo1InSeconds;
			}
			set
			{
				this._countdownBeforeVideo1InSeconds = value;
				this.NotifyPropertyChanged( "CountdownBeforeVideo1InSeconds" );
			}
		}
		public int CountdownBeforeNextVideosInSeconds
		{
			get
			{
				return this._countdownBeforeNextVideosInSeconds;
			}
			set
			{
				this._countdownBeforeNextVideosInSeconds = value;
				this.NotifyPropertyChanged( "CountdownBeforeNextVideosInSeconds" );
			}
		}
		public int NumberOfVideoClips
		{
			get
			{
				return this._numberOfVideoClips;
			}
			set
			{
				this._numberOfVideoClips = value;
				this.NotifyPropertyChanged( "NumberOfVideoClips" );
			}
		}
		public bool UseEmail
		{
			get
			{
				return this._useEmail;
			}
			set
			{
				this._useEmail = value;
				this.NotifyPropertyChanged( "UseEmail" );
			}
		}
		public bool MaskEmail
		{
			get
			{
				return this._MaskEmail;
			}
			set
			{
				this._MaskEmail = value;
				this.NotifyPropertyChanged( "MaskEmail" );
			}
		}
		/// <summary>
		/// Runtime-only flag: JsonIgnore keeps it out of JSON, so it starts from its field default
		/// on each load.
		/// </summary>
		[JsonIgnore]
		public bool OpenVirtualKeyboard
		{
			get
			{
				return this._openVirtualKeyboard;
			}
			set
			{
				this._openVirtualKeyboard = value;
				this.NotifyPropertyChanged( "OpenVirtualKeyboard" );
			}
		}
		public bool StartInFullscreen
		{
			get
			{
				return this._startInFullscreen;
			}
			set
			{
				this._startInFullscreen = value;
				this.NotifyPropertyChanged( "StartInFullscreen" );
			}
		}
		public bool UseQrCode
		{
			get
			{
				return this._useQrCode;
			}
			set
			{
				this._useQrCode = value;
				this.NotifyPropertyChanged( "UseQrCode" );
			}
		}

		#region GREENSCREEN


		/// <summary>
		/// Holds the settings used for flash capture; the non-flash counterpart is kept separately
		/// below. Both start as null until assigned.
		/// </summary>
		Classes.GreenScreenSettings _greenScreenFlashSettings = null;
		public Classes.GreenScreenSettings GreenScreenFlashSettings
		{
			get { return this._greenScreenFlashSettings; }
			set
			{
				this._greenScreenFlashSettings = value;
				this.NotifyPropertyChanged( "GreenScreenFlashSettings" );
			}
		}
		
		
		Classes.GreenScreenSettings _greenScreenNonFlashSettings = null;
		public Classes.GreenScreenSettings GreenScreenNonFlashSettings
		{
			get { return this._greenScreenNonFlashSettings; }
			set
			{
				this._greenScreenNonFlashSettings = value;
				this.NotifyPropertyChanged( "GreenScreenNonFlashSettings" );
			}
		}
		#endregion GREENSCREEN





		#region SHARING
		public bool SharingHideDoneButton
		{
			get
			{
				return this._sharingHideDoneButton;
			}
			set
			{
				this._sharingHideDoneButton = value;
				this.NotifyPropertyChanged( "SharingHideDoneButton" );
			}
		}
		public bool SharingShowOriginals
		{
			get
			{
				return this._sharingShowOriginals;
			}
			set
			{
				this._sharingShowOriginals = value;
				this.NotifyPropertyChanged( "SharingShowOriginals" );
			}
		}
		public bool SharingShowLabels
		{
			get
			{
				return this._sharingShowLabels;
			}
			set
			{
				this._sharingShowLabels = value;
				this.NotifyPropertyChanged( "SharingShowLabels" );
			}
		}
		#endregion SHARING
		#region * GreenScreen Settings *
		/// <summary>
		/// Flips between automatic and manual green-screen background; ManualGSBackground is the
		/// negation and has no field of its own.
		/// </summary>
		public bool AutoGSBackground
		{
			get
			{
				return this._autoGsBackground;
			}
			set
			{
				// The guard skips both notifications when the value is unchanged, so assigning the
				// same value raises no events.
				if (this._autoGsBackground != value)
				{
					this._autoGsBackground = value;
					this.NotifyPropertyChanged( "AutoGSBackground" );
					this.NotifyPropertyChanged( "ManualGSBackground" );
				}
			}
		}

		/// <summary>
		/// Read-only; to switch to manual mode set AutoGSBackground to false.
		/// </summary>
		public bool ManualGSBackground
		{
			get
			{
				return !this._autoGsBackground;
			}
		}

		public int GreenScreenSize
		{
			get
			{
				return this._greenScreenSize;
			}
			set
			{
				this._greenScreenSize = value;
				this.NotifyPropertyChanged( "GreenScreenSize" );
			}
		}

		#endregion GreenScreen Settings
		#region ONLINE
		public bool OnlinePrevNextButton
		{
			get
			{
				return this._onlinePrevNextButton;
			}
			set
			{
				this._onlinePrevNextButton = value;
				this.NotifyPropertyChanged( "OnlinePrevNextButton" );
			}
		}
		#endregion ONLINE
		#region TESTING ++++++++++++++
		/// <summary>
		/// Counts how many of four session modes are on and reports true for zero or one. Example:
		/// video and photo both enabled gives a count of 2, so it returns false; only the boomerang
		/// flag on gives 1, so true. IsAutomaticAnimatedGIFGenerationEnabled is not counted.
		/// </summary>
		public bool IsSingleBooth()
		{
			int count = 0;
			if (this.IsSlowMoOr360ModeEnabled)
			{
				count++;
			}
			if (this.IsVideo)
			{
				count++;
			}
			if (this.IsOnlyGIF)
			{
				count++;
			}
			if (this.IsPhotoModeEnabled)
			{
				count++;
			}
			return count <= 1;
		}

		/// <summary>
		/// Alias of IsBoomerang in both directions, so it adds no separate state and is counted
		/// once in IsSingleBooth.
		/// </summary>
		public bool IsSlowMoOr360ModeEnabled { get => this.IsBoomerang; set => this.IsBoomerang = value; }

		/// <summary>
		/// The setter stores the field before calling EnablePhotoModeIfNoSessionTypeSelected, so
		/// that call sees the new value; the alias name is notified here because the alias has no
		/// setter logic of its own.
		/// </summary>
		public bool IsBoomerang
		{
			get
			{
				return this._IsBoomerang;
			}
			set
			{
				this._IsBoomerang = value;
				// Each session-type setter below runs the same call after storing its field, so
				// the value read back after a set can be influenced by that call.
				this.EnablePhotoModeIfNoSessionTypeSelected();
				this.NotifyPropertyChanged( "IsBoomerang" );
				this.NotifyPropertyChanged( "IsSlowMoOr360ModeEnabled" );
			}
		}
		
		public bool IsVideo
		{
			get
			{
				return this._IsVideo;
			}
			set
			{
				this._IsVideo = value;
				this.EnablePhotoModeIfNoSessionTypeSelected();
				this.NotifyPropertyChanged( "IsVideo" );
			}
		}
		public bool IsOnlyGIF
		{
			get
			{
				return this._IsOnlyGIF;
			}
			set
			{
				this._IsOnlyGIF = value;
				this.EnablePhotoModeIfNoSessionTypeSelected();
				this.NotifyPropertyChanged( "IsOnlyGIF" );
			}
		}

		/// <summary>
		/// Photo mode runs the same check after its own change, so the value read back after
		/// setting it can differ from the value written if that call changes it.
		/// </summary>
		public bool IsPhotoModeEnabled
		{
			get
			{
				return this._isPhotoModeEnabled;
			}
			set
			{
				this._isPhotoModeEnabled = value;
				this.EnablePhotoModeIfNoSessionTypeSelected();
				this.NotifyPropertyChanged( "IsPhotoModeEnabled" );
			}
		}
		/// <summary>
		/// Also runs EnablePhotoModeIfNoSessionTypeSelected, though this flag is not one of the
		/// four modes counted by IsSingleBooth.
		/// </summary>
		public bool IsAutomaticAnimatedGIFGenerationEnabled
		{
			get
			{
				return this._isAutomaticAnimatedGIFGenerationEnabled;
			}
			set
			{
				this._isAutomaticAnimatedGIFGenerationEnabled = value;
				this.EnablePhotoModeIfNoSessionTypeSelected();
				this.NotifyPropertyChanged( "IsAutomaticAnimatedGIFGenerationEnabled" );
			}
		}
		public bool IsBoothGuestControlEnabled
		{
			get
			{
				return this._isBoothGuestControlEnabled;
			}
			set
			{
				this._isBoothGuestControlEnabled = value;
				this.NotifyPropertyChanged( "IsBoothGuestControlEnabled" );
			}
		}
		public bool GIFOptionTextVisibility
		{
			get
			{
				return this._GIFOptionTextVisibility;
			}
			set
			{
				this._GIFOptionTextVisibility = value;
				this.NotifyPropertyChanged( "GIFOptionTextVisibility" );
			}
		}
		public bool GifReverse
		{
			get
			{
				return this._gifReverse;
			}
			set
			{
				this._gifReverse = value;
				this.NotifyPropertyChanged( "GifReverse" );
			}
		}

		#endregion TESTING
		#region POST PROCESS
		public bool PostProcessEnable
		{
			get
			{
				return this._PostProcessEnable;
			}
			set
			{
				this._PostProcessEnable = value;
				this.NotifyPropertyChanged( "PostProcessEnable" );
			}
		}
		/// <summary>
		/// Stored as a plain string; the setter does not check that the path exists.
		/// </summary>
		public string PostProcessExe
		{
			get
			{
				return this._PostProcessExe;
			}
			set
			{
				this._PostProcessExe = value;
				this.NotifyPropertyChanged( "PostProcessExe" );
			}
		}
		#endregion POST PROCESS
		#region FACEBOOK
		/// <summary>
		/// Sharing settings from here on store values as given with no format or length checks,
		/// including tokens and country codes, and all are included in JSON.
		/// </summary>
		public bool FacebookPageEnabled
		{
			get
			{
				return this._facebookPageEnabled;
			}
			set
			{
				this._facebookPageEnabled = value;
				this.NotifyPropertyChanged( "FacebookPageEnabled" );
			}
		}
		public FacebookPage FacebookPageName
		{
			get
			{
				return this._facebookPageName;
			}
			set
			{
				this._facebookPageName = value;
				this.NotifyPropertyChanged( "FacebookPageName" );
			}
		}

		public string FacebookPageAlbumName
		{
			get
			{
				return this._facebookPageAlbumName;
			}
			set
			{
				this._facebookPageAlbumName = value;
				this.NotifyPropertyChanged( "FacebookPageAlbumName" );
			}
		}
		public string FacebookAccessToken
		{
			get
			{
				return this._facebookAccessToken;
			}
			set
			{
				this._facebookAccessToken = value;
				this.NotifyPropertyChanged( "FacebookAccessToken" );
			}
		}
		public bool FacebookPageRequireApproval
		{
			get
			{
				return this._facebookPageRequireApproval;
			}
			set
			{
				this._facebookPageRequireApproval = value;
				this.NotifyPropertyChanged( "FacebookPageRequireApproval" );
			}
		}
		public string FacebookPageApprovalText
		{
			get
			{
				return this._facebookPageApprovalText;
			}
			set
			{
				this._facebookPageApprovalText = value;
				this.NotifyPropertyChanged( "FacebookPageApprovalText" );
			}
		}
		public string FacebookPageApprovalYesButtonText
		{
			get
			{
				return this._facebookPageApprovalYesButtonText;
			}
			set
			{
				this._facebookPageApprovalYesButtonText = value;
				this.NotifyPropertyChanged( "FacebookPageApprovalYesButtonText" );
			}
		}
		public string FacebookPageApprovalNoButtonText
		{
			get
			{
				return this._facebookPageApprovalNoButtonText;
			}
			set
			{
				this._facebookPageApprovalNoButtonText = value;
				this.NotifyPropertyChanged( "FacebookPageApprovalNoButtonText" );
			}
		}
		#endregion FACEBOOK
		#region SMS
		public string SmsCountryCode
		{
			get
			{
				return this._smsCountryCode;
			}
			set
			{
				this._smsCountryCode = value;
				this.NotifyPropertyChanged( "SmsCountryCode" );
			}
		}
		public bool UseSms
		{
			get
			{
				return this._useSms;
			}
			set
			{
				this._useSms = value;
				this.NotifyPropertyChanged( "UseSms" );
			}
		}
		
		public string SmsMessage
		{
			get
			{
				return this._smsMessage;
			}
			set
			{
				this._smsMessage = value;
				this.NotifyPropertyChanged( "SmsMessage" );
			}
		}

		public string SmsFromNumber
		{
			get
			{
				return this._smsFromNumber;
			}
			set
			{
				this._smsFromNumber = value;
				this.NotifyPropertyChanged( "SmsFromNumber" );
			}
		}

		public string SmsTwilioSid
		{
			get
			{
				return this._smsTwilioSid;
			}
			set
			{
				this._smsTwilioSid = value;
				this.NotifyPropertyChanged( "SmsTwilioSid" );
			}
		}

		public string SmsTwilioToken
		{
			get
			{
				return this._smsTwilioToken;
			}
			set
			{
				this._smsTwilioToken = value;
				this.NotifyPropertyChanged( "SmsTwilioToken" );
			}
		}
		#endregion SMS
		#region TWITTER
		public bool TwitterEnable
		{
			get
			{
				return this._twitterEnable;
			}
			set
			{
				this._twitterEnable = value;
				this.NotifyPropertyChanged( "TwitterEnable" );
			}
		}
		
		public string TwitterMessage
		{
			get
			{
				return this._twitterMessage;
			}
			set
			{
				this._twitterMessage = value;
				this.NotifyPropertyChanged( "TwitterMessage" );
			}
		}
		#endregion TWITTER

		#region WhatsApp
		public bool IsWhatsAppSharingEnabled
		{
			get
			{
				return this._isWhatsAppSharingEnabled;
			}
			set
			{
				this._isWhatsAppSharingEnabled = value;
				this.NotifyPropertyChanged( "IsWhatsAppSharingEnabled" );
			}
		}

		public string WhatsAppMessage
		{
			get
			{
				return this._whatsAppMessage;
			}
			set
			{
				this._whatsAppMessage = value;
				this.NotifyPropertyChanged( "WhatsAppMessage" );
			}
		}
		public string WhatsAppCountryCode
		{
			get
			{
				return this._whatsAppCountryCode;
			}
			set
			{
				this._whatsAppCountryCode = value;
				this.NotifyPropertyChanged( "WhatsAppCountryCode" );
			}
		}
		#endregion WhatsApp
		/// <summary>
		/// Enforces a floor of 2 and no ceiling. Example: setting 0 or 1 stores 2; setting 5 stores
		/// 5. The notification is raised even when the stored value differs from the value written.
		/// </summary>
		public int VideoMaxLength
		{
			get
			{
				return this._videoMaxLength;
			}
			set
			{
                if (value < 2)
                {
                    this._videoMaxLength = 2;
                }
                else
                {
                    this._videoMaxLength = value;
                }

				this.NotifyPropertyChanged( "VideoMaxLength" );
			}
		}

		/// <summary>
		/// Builds the label by replacing the {duration} placeholder in the localized template with
		/// VideoMaxLength; if the template lacks the placeholder, the text is returned unchanged.
		/// </summary>
		[JsonIgnore]
		public string TestVideoMinLengthText
		{
			get => GlobalText.Instance.SettingsVideoLabel_Min_duration_seconds.Replace( "{duration}", this.VideoMaxLength.ToString() );
		}

		/// <summary>
		/// Computed from BoomerangLength in seconds, doubled when reverse playback is on. Example:
		/// a length of 2.5 with reverse enabled gives 2.5 × 1000 × 2 = 5000; without reverse, 2500.
		/// The cast to int truncates any fraction of a millisecond.
		/// </summary>
		[JsonIgnore]
		public int TotalVideoLengthInMilliseconds
		{
			get
			{
				// The reverse flag is read from Settings.Instance, not from this object, so on a
				// non-singleton Settings the length and the reverse flag can come from different
				// objects.
				int playbackPassCount = (Settings.Instance.IsReverseVideoEnabled ? 2 : 1);
				return (int)(this.BoomerangLength * 1000.0 * playbackPassCount);
			}
		}

		public string VideoOverlay
		{
			get
			{
				return this._videoOverlay;
			}
			set
			{
				this._videoOverlay = value;
				this.NotifyPropertyChanged( "VideoOverlay" );
			}
		}
		#region FTP
		/// <summary>
		/// Upload settings store values as given; the credentials are plain strings and are
		/// included in JSON.
		/// </summary>
		public bool FtpEnabled
		{
			get
			{
				return this._ftpEnabled;
			}
			set
			{
				this._ftpEnabled = value;
				this.NotifyPropertyChanged( "FtpEnabled" );
			}
		}

		public string FtpServer
		{
			get
			{
				return this._ftpServer;
			}
			set
			{
				this._ftpServer = value;
				this.NotifyPropertyChanged( "FtpServer" );
			}
		}

		public string FtpUser
		{
			get
			{
				return this._ftpUser;
			}
			set
			{
				this._ftpUser = value;
				this.NotifyPropertyChanged( "FtpUser" );
			}
		}

		public string FtpPass
		{
			get
			{
				return this._ftpPass;
			}
			set
			{
				this._ftpPass = value;
				this.NotifyPropertyChanged( "FtpPass" );
			}
		}
		#endregion FTP

		public string SelectedEffect
		{
			get
			{
				return this._selectedEffect;
			}
			set
			{
				this._selectedEffect = value;
				this.NotifyPropertyChanged( "SelectedEffect" );
			}
		}

		/// <summary>
		/// Enum-typed option; any value of the enum type is accepted as given.
		/// </summary>
		public Helpers.Enums.VirtualKeyboardOptionEnum SelectedVirtualKeyboardOption
		{
			get
			{
				return this._selectedVirtualKeyboardOption;
			}

			set
			{
				this._selectedVirtualKeyboardOption = value;
				this.NotifyPropertyChanged( "SelectedVirtualKeyboardOption" );
			}
		}

		/// <summary>
		/// Normalizes every name that GetSharpenProfileEnumByName maps to SharpenProfileEnum.None
		/// into SharpenProfileForDropdown.NoneProfileName, so the None case is always stored under
		/// that single name. Other names are stored unchanged.
		/// </summary>
		public string SelectedSharpenProfile
		{
			get
			{
				return this._selectedSharpenProfile;
			}
			set
			{
				if (SharpenProfileForDropdown.GetSharpenProfileEnumByName(value) == Enums.SharpenProfileEnum.None)
				{
					this._selectedSharpenProfile = SharpenProfileForDropdown.NoneProfileName;
				}
				else
				{
                    this._selectedSharpenProfile = value;
                }
				this.NotifyPropertyChanged( "SelectedSharpenProfile" );
			}
		}
		public int ThumbnailLocationIndex
		{
			get
			{
				return this._thumbnailLocationIndex;
			}
			set
			{
				this._thumbnailLocationIndex = value;
				this.NotifyPropertyChanged( "ThumbnailLocationIndex" );
			}
		}
		/// <summary>
		/// Stored as given; zero or negative counts are not rejected here.
		/// </summary>
		public int GifNumberPhotos
		{
			get
			{
				return this._gifNumberPhotos;
			}
			set
			{
				this._gifNumberPhotos = value;
				this.NotifyPropertyChanged( "GifNumberPhotos" );
			}
		}
		#endregion ======
	}
}
