using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Helpers.Enums;
using Helpers.Survey;
using log4net;
using Newtonsoft.Json;

namespace Helpers.Classes
{
	/// <summary>
	/// v4/v7/v8.0 settings shape. Used as a deserialization target when migrating
	/// a settings.txt file. The parameterless constructor seeds the legacy in-memory defaults.
	/// </summary>
	[Serializable]
	public class LegacySettings : BaseFieldClass
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets the email settings.
		/// </summary>
		/// <value>The email settings.</value>
		public EmailSettings EmailSettings { get; set; }

		/// <summary>
		/// Gets or sets the seconds between groups.
		/// </summary>
		/// <value>The seconds between groups.</value>
		public int SecondsBetweenGroups { get; set; }

		/// <summary>
		/// Gets or sets the seconds between shots.
		/// </summary>
		/// <value>The seconds between shots.</value>
		public int SecondsBetweenShots { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [hide cancel button].
		/// </summary>
		/// <value><c>true</c> if [hide cancel button]; otherwise, <c>false</c>.</value>
		public bool HideCancelButton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show thumbs].
		/// </summary>
		/// <value><c>true</c> if [show thumbs]; otherwise, <c>false</c>.</value>
		public bool ShowThumbs { get; set; }

		/// <summary>
		/// Gets or sets the sharing button location.
		/// </summary>
		/// <value>The sharing button location.</value>
		public int SharingButtonLocation { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [print button visible].
		/// </summary>
		/// <value><c>true</c> if [print button visible]; otherwise, <c>false</c>.</value>
		public bool PrintButtonVisible { get; set; }

		/// <summary>
		/// The user can designate a printer to use for the booth.
		/// </summary>
		/// <value>The name of the printer.</value>
		public string PrinterName { get; set; }

		/// <summary>
		/// For dual printer feature, the user can designate the second printer name for printing to.
		/// </summary>
		/// <value>The name of the printer 2.</value>
		public string PrinterName2 { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [print automatically].
		/// </summary>
		/// <value><c>true</c> if [print automatically]; otherwise, <c>false</c>.</value>
		public bool PrintAutomatically { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [print auto rotate].
		/// </summary>
		/// <value><c>true</c> if [print auto rotate]; otherwise, <c>false</c>.</value>
		public bool PrintAutoRotate { get; set; }

		/// <summary>
		/// If the user prints then this is a preferences to print to both printers.
		/// </summary>
		/// <value><c>true</c> if [print to both printers]; otherwise, <c>false</c>.</value>
		public bool PrintToBothPrinters { get; set; }

		/// <summary>
		/// Gets or sets the print limit. User can still manually print, but it's a max over the printWindow (number of seconds)
		/// </summary>
		/// <value>The print limit.</value>
		public int PrintsMax { get; set; }

		/// <summary>
		/// Gets or sets the print limit.
		/// </summary>
		/// <value>The print limit.</value>
		public int PrintWindowMax { get; set; }

		/// <summary>
		/// Gets or sets the max amount of prints per event. each event is 24 hours.
		/// </summary>
		public int MaxPrintsPerEvent { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [print hide after max].
		/// </summary>
		/// <value><c>true</c> if [print hide after max]; otherwise, <c>false</c>.</value>
		public bool PrintsHideAfterMax { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show browse button on the photos page].
		/// </summary>
		/// <value><c>true</c> if [show browse button]; otherwise, <c>false</c>.</value>
		public bool ShowBrowseButton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [start screen touch to start].
		/// </summary>
		/// <value><c>true</c> if [start screen touch to start]; otherwise, <c>false</c>.</value>
		public bool StartScreenTouchToStart { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [start screen space to start].
		/// </summary>
		/// <value><c>true</c> if [start screen space to start]; otherwise, <c>false</c>.</value>
		public bool StartScreenSpaceToStart { get; set; }

		/// <summary>
		/// Gets or sets the layout.
		/// </summary>
		/// <value>The layout.</value>
		public string Layout { get; set; }

		/// <summary>
		/// Gets or sets the last opened template id.
		/// </summary>
		/// <value>The last opened template id.</value>
		public string LastOpenedTemplateId { get; set; }

		/// <summary>
		/// Gets or sets the choice template.
		/// </summary>
		public int ChoiceTemplate { get; set; }

		/// <summary>
		/// Gets or sets the text start.
		/// </summary>
		/// <value>The text start.</value>
		public string TextStart { get; set; }

		/// <summary>
		/// Gets or sets the text print.
		/// </summary>
		/// <value>The text print.</value>
		public string TextPrint { get; set; }

		/// <summary>
		/// Gets or sets the text email.
		/// </summary>
		/// <value>The text email.</value>
		public string TextEmail { get; set; }

		/// <summary>
		/// Gets or sets the text enter email.
		/// </summary>
		/// <value>The text enter email.</value>
		public string TextEnterEmail { get; set; }

		/// <summary>
		/// Gets or sets the text send email.
		/// </summary>
		/// <value>The text send email.</value>
		public string TextSendEmail { get; set; }

		/// <summary>
		/// Gets or sets the text how many copies.
		/// </summary>
		/// <value>The text how many copies.</value>
		public string TextHowManyCopies { get; set; }

		/// <summary>
		/// Gets or sets the text copies.
		/// </summary>
		/// <value>The text copies.</value>
		public string TextCopies { get; set; }

		/// <summary>
		/// Gets or sets the text scan with your mobile phone.
		/// </summary>
		public string TextScanWithYourMobilePhone { get; set; }

		/// <summary>
		/// Gets or sets the delete button text on the digital props feature.
		/// </summary>
		public string TextDeleteButtonOnDigitalProps { get; set; }

		/// <summary>
		/// Gets or sets the next button text on the digital props feature.
		/// </summary>
		public string TextNextButtonOnDigitalProps { get; set; }

		/// <summary>
		/// Gets or sets the text enter phone number.
		/// </summary>
		/// <value>The text enter phone number.</value>
		public string TextEnterPhoneNumber { get; set; }

		/// <summary>
		/// Gets or sets the text SMS.
		/// </summary>
		/// <value>The text SMS.</value>
		public string TextSendSMS { get; set; }

		/// <summary>
		/// Gets or sets the text SMS.
		/// </summary>
		/// <value>The text SMS.</value>
		public string TextSms { get; set; }

		/// <summary>
		/// Gets or sets the text twitter.
		/// </summary>
		/// <value>The text twitter.</value>
		public string TextTwitter { get; set; }

		/// <summary>
		/// Gets or sets the text scan QR.
		/// </summary>
		/// <value>The text scan QR.</value>
		public string TextScanQR { get; set; }

		/// <summary>
		/// Gets or sets the text disclaimer header.
		/// </summary>
		/// <value>The text disclaimer header.</value>
		public string TextDisclaimerHeader { get; set; }

		/// <summary>
		/// Gets or sets the text done.
		/// </summary>
		/// <value>The text done.</value>
		public string TextDone { get; set; }

		/// <summary>
		/// Gets or sets the text finish.
		/// </summary>
		/// <value>The text finish.</value>
		public string TextFinish { get; set; }

		/// <summary>
		/// Gets or sets the text choose background.
		/// </summary>
		/// <value>The text choose background.</value>
		public string TextChooseBackground { get; set; }

		/// <summary>
		/// Gets or sets the text select an effect.
		/// </summary>
		/// <value>The text select an effect.</value>
		public string TextSelectAnEffect { get; set; }

		/// <summary>
		/// Gets or sets the text auto focus.
		/// </summary>
		/// <value>The text auto focus.</value>
		public string textAutoFocus { get; set; }

		/// <summary>
		/// Gets or sets the text sms queued.
		/// </summary>
		/// <value>The text sms queued.</value>
		public string textSmsQueued { get; set; }

		/// <summary>
		/// Gets or sets the text email queued.
		/// </summary>
		/// <value>The text email queued.</value>
		public string textEmailQueued { get; set; }

		/// <summary>
		/// Gets or sets the text processing video.
		/// </summary>
		/// <value>The text processing video.</value>
		public string TextProcessingVideo { get; set; }

		/// <summary>
		/// Gets or sets the text photo.
		/// </summary>
		/// <value>The text photo.</value>
		public string TextPhoto { get; set; }

		/// <summary>
		/// Gets or sets the text photos.
		/// </summary>
		/// <value>The text photos.</value>
		public string TextPhotos { get; set; }

		/// <summary>
		/// DEPRECATED: this is not tied to a language selection. Edit the screen template's Label box for the
		/// SlowMoOr360 element instead.
		/// </summary>
		[Obsolete("Edit Settings.TextSlowMoOr360 via the screen template editor's Label box; this field exists only for v7-format migration.")]
		public string TextBoomerang { get; set; }

		/// <summary>
		/// DEPRECATED: this is not tied to a language selection. Edit the screen template's Label box for the
		/// OnlyGif element instead.
		/// </summary>
		[Obsolete("Edit Settings.TextGIF via the screen template editor's Label box; this field exists only for v7-format migration.")]
		public string TextGIF { get; set; }

		/// <summary>
		/// DEPRECATED: this is not tied to a language selection. Edit the screen template's Label box for the
		/// onlyPrint element instead.
		/// </summary>
		[Obsolete("Edit Settings.TextPrintOnly via the screen template editor's Label box; this field exists only for v7-format migration.")]
		public string TextPrintOnly { get; set; }

		/// <summary>
		/// Gets or sets the text print and GIF.
		/// </summary>
		/// <value>The text print and GIF.</value>
		[Obsolete("Edit Settings.TextPrintAndGIF via the language settings; this field exists only for v7-format migration.")]
		public string TextPrintAndGIF { get; set; }

		/// <summary>
		/// DEPRECATED: this is not tied to a language selection. Edit the screen template's Label box for the
		/// onlyVideo element instead.
		/// </summary>
		[Obsolete("Edit Settings.TextVideo via the screen template editor's Label box; this field exists only for v7-format migration.")]
		public string TextVideo { get; set; }

		/// <summary>
		/// Gets or sets the text next.
		/// </summary>
		/// <value>The text next.</value>
		public string TextNext { get; set; }

		/// <summary>
		/// Gets or sets the text thank you.
		/// </summary>
		/// <value>The text thank you.</value>
		public string TextThankYou { get; set; }

		/// <summary>
		/// Gets or sets the text please scan the QR code again.
		/// </summary>
		/// <value>The text please scan the QR code again.</value>
		public string TextPleaseScanTheQRCodeAgain { get; set; }

		/// <summary>
		/// Gets or sets the text another device has started a session.
		/// </summary>
		/// <value>The text another device has started a session.</value>
		public string TextAnotherDeviceHasStartedASession { get; set; }

		/// <summary>
		/// Gets or sets the text skip button.
		/// </summary>
		/// <value>The text skip button.</value>
		public string TextSkipButton { get; set; }

		/// <summary>
		/// Gets or sets the text continue on booth.
		/// </summary>
		/// <value>The text continue on booth.</value>
		public string TextContinueOnBooth { get; set; }

		/// <summary>
		/// Gets or sets the text next button on survey.
		/// </summary>
		/// <value>The text next button on survey.</value>
		public string TextNextButtonOnSurvey { get; set; }

		/// <summary>
		/// Gets or sets the text back button on survey.
		/// </summary>
		/// <value>The text back button on survey.</value>
		public string TextBackButtonOnSurvey { get; set; }

		/// <summary>
		/// Gets or sets the text question on survey.
		/// </summary>
		/// <value>The text question on survey.</value>
		public string TextQuestionOnSurvey { get; set; }

		/// <summary>
		/// Gets or sets the text downloading video.
		/// </summary>
		/// <value>The text downloading video.</value>
		public string TextDownloadingVideo { get; set; }

		/// <summary>
		/// Gets or sets the text printing.
		/// </summary>
		/// <value>The text printing.</value>
		public string TextPrinting { get; set; }

		/// <summary>
		/// Gets or sets the text i agree.
		/// </summary>
		/// <value>The text i agree.</value>
		public string TextIAgree { get; set; }

		/// <summary>
		/// Gets or sets the text cancel session.
		/// </summary>
		/// <value>The text cancel session.</value>
		public string TextCancelSession { get; set; }

		/// <summary>
		/// Gets or sets the clear signature text. v7.8.0.0
		/// </summary>
		/// <value>The clear signature text.</value>
		public string TextClearSignature { get; set; }

		/// <summary>
		/// Gets or sets the accept signature text. v7.8.0.0
		/// </summary>
		/// <value>The accept signature text.</value>
		public string TextAcceptSignature { get; set; }

		/// <summary>
		/// Gets or sets the area to sign text. v7.8.0.0
		/// </summary>
		/// <value>The area to sign text.</value>
		public string TextAreaToSign { get; set; }

		/// <summary>
		/// Gets or sets the text start session on booth guest control.
		/// </summary>
		/// <value>The text start session on booth guest control.</value>
		public string TextStartSessionOnBoothGuestControl { get; set; }

		/// <summary>
		/// Gets or sets the text scan with your camera app to control from your phone.
		/// </summary>
		/// <value>The text scan with your camera app to control from your phone.</value>
		public string TextScanWithYourCameraAppToControlFromYourPhone { get; set; }

		/// <summary>
		/// Gets or sets the text that appears on the screen for choose template.
		/// </summary>
		/// <value>The choose template text.</value>
		public string ChooseTemplateText { get; set; }

		/// <summary>
		/// Gets or sets the text that appears on the screen for choose effect.
		/// </summary>
		/// <value>The choose effect text.</value>
		public string ChooseEffectText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is digital props checked.
		/// </summary>
		/// <value><c>true</c> if this instance is digital props checked; otherwise, <c>false</c>.</value>
		public bool IsDigitalPropsChecked { get; set; }

		/// <summary>
		/// Gets or sets the digital props style.
		/// </summary>
		/// <value>The digital props style.</value>
		public string DigitalPropsStyle { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [beautify filter is enabled]. v7.1.0.0 related
		/// </summary>
		/// <value><c>true</c> if [beautify filter is enabled]; otherwise, <c>false</c>.</value>
		public bool IsBeautifyFilterEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [beautify filter on live view is enabled]. v7.1.0.0 related
		/// </summary>
		/// <value><c>true</c> if [beautify filter on live view is enabled]; otherwise, <c>false</c>.</value>
		public bool IsBeautifyFilterOnLiveViewEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating the level of the beauty filter. v7.1.0.0 related
		/// </summary>
		/// <value>The beautify filter level.</value>
		public int BeautifyFilterLevel { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is watermark checked.
		/// </summary>
		/// <value><c>true</c> if this instance is watermark checked; otherwise, <c>false</c>.</value>
		public bool IsWatermarkChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is print checked.
		/// </summary>
		/// <value><c>true</c> if this instance is print checked; otherwise, <c>false</c>.</value>
		public bool IsPrintChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is originals checked.
		/// </summary>
		/// <value><c>true</c> if this instance is originals checked; otherwise, <c>false</c>.</value>
		public bool IsOriginalsChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is GIFs checked.
		/// </summary>
		/// <value><c>true</c> if this instance is GIFs checked; otherwise, <c>false</c>.</value>
		public bool IsGIFsChecked { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is videos checked.
		/// </summary>
		/// <value><c>true</c> if this instance is videos checked; otherwise, <c>false</c>.</value>
		public bool IsVideosChecked { get; set; }

		/// <summary>
		/// Gets or sets the digital props.
		/// </summary>
		/// <value>The digital props.</value>
		public string PathToDigitalProps { get; set; }

		/// <summary>
		/// Gets or sets the watermark.
		/// </summary>
		/// <value>The watermark.</value>
		public string PathToWatermark { get; set; }

		/// <summary>
		/// Gets or sets the final prints folder.
		/// </summary>
		/// <value>The final prints folder.</value>
		public string PathSecondCopyFinalPrints { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [trigger camera automatically].
		/// </summary>
		/// <value><c>true</c> if [trigger camera automatically]; otherwise, <c>false</c>.</value>
		public bool TriggerCameraAutomatically { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [enable liveview].
		/// </summary>
		/// <value><c>true</c> if [enable liveview]; otherwise, <c>false</c>.</value>
		public bool EnableLiveview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [greenscreen enable].
		/// </summary>
		/// <value><c>true</c> if [greenscreen enable]; otherwise, <c>false</c>.</value>
		public bool GreenscreenEnable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [liveview greenscreen enable].
		/// </summary>
		public bool LiveViewGreenscreenEnable { get; set; }

		/// <summary>
		/// Gets or sets the seconds to display the photos.
		/// </summary>
		/// <value>The seconds display photos.</value>
		public int SecondsDisplayPhotos { get; set; }

		/// <summary>
		/// Gets or sets the effect used while capturing.
		/// </summary>
		/// <value>The effect setting.</value>
		public EffectSettingEnum EffectSetting { get; set; }

		/// <summary>
		/// Gets or sets the full path of custom effects folder.
		/// </summary>
		public string CustomEffectsFolder { get; set; }

		/// <summary>
		/// Gets or sets the liveview rotation. Multiples of 90 degrees.
		/// </summary>
		public int LiveViewRotation { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [clip liveview to template].
		/// </summary>
		/// <value><c>true</c> if [clip liveview to template]; otherwise, <c>false</c>.</value>
		public bool ClipLiveviewToTemplate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [liveview mirror]. v7.9.0.0
		/// </summary>
		/// <value><c>true</c> if [liveview mirror]; otherwise, <c>false</c>.</value>
		public bool LiveviewMirror { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [liveview start screen]. v7.9.0.0
		/// </summary>
		/// <value><c>true</c> if [liveview start screen]; otherwise, <c>false</c>.</value>
		public bool LiveViewStartScreen { get; set; }

		/// <summary>
		/// Gets or sets the resolutions for the webcams, same numbers as the canon.
		/// </summary>
		public int WebcamResolution { get; set; }

		/// <summary>
		/// Gets or sets the webcam video input id.
		/// </summary>
		public string SelectedWebcamVideoInputId { get; set; }

		/// <summary>
		/// Gets or sets the webcam audio input id.
		/// </summary>
		public string SelectedWebcamAudioInputId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [canon auto exposure]. v7.4.0.0
		/// </summary>
		/// <value><c>true</c> if [canon auto exposure]; otherwise, <c>false</c>.</value>
		public bool CanonAutoExposure { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [canon delay]. v7.4.0.0
		/// </summary>
		/// <value><c>true</c> if [canon delay]; otherwise, <c>false</c>.</value>
		public bool CanonDelay { get; set; }

		/// <summary>
		/// Gets or sets the say cheese photo.
		/// </summary>
		/// <value>The say cheese photo.</value>
		public string SayCheesePhoto { get; set; }

		/// <summary>
		/// Gets or sets the start screen image.
		/// </summary>
		/// <value>The start screen image.</value>
		public string StartScreenImage { get; set; }

		/// <summary>
		/// Gets or sets the start screen stretch.
		/// </summary>
		/// <value>The start screen stretch, v7.6.0.0 default is 3, was uniform, now Uniform To Fill</value>
		public int StartScreenStretch { get; set; }

		/// <summary>
		/// Gets or sets the color of the start screen.
		/// </summary>
		/// <value>The color of the start screen.</value>
		public string StartScreenColor { get; set; }

		/// <summary>
		/// Gets or sets the button font color.
		/// </summary>
		/// <value>The button font color.</value>
		public string ButtonFontColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the theme.
		/// </summary>
		/// <value>The color of the theme.</value>
		public string ThemeColor { get; set; }

		/// <summary>
		/// Get or sets the secondary theme color
		/// </summary>
		public string SecondaryColor { get; set; }

		/// <summary>
		/// Gets or sets the seconds before first shot.
		/// </summary>
		/// <value>The seconds before first shot.</value>
		public int SecondsFirstShots { get; set; }

		/// <summary>
		/// Gets or sets the number of seconds before the first video to record
		/// </summary>
		/// <value>The seconds.</value>
		public int CountdownBeforeVideo1InSeconds { get; set; }

		/// <summary>
		/// Gets or sets the number of seconds before all subsequent videos to record (not video #1)
		/// </summary>
		/// <value>The seconds.</value>
		public int CountdownBeforeNextVideosInSeconds { get; set; }

		/// <summary>
		/// The number of video clips to record per user's video capture request
		/// </summary>
		public int NumberOfVideoClips { get; set; }

		/// <summary>
		/// Gets or sets the MP3 sound track on video file.
		/// </summary>
		/// <value>The MP3 sound track.</value>
		public string VideoMp3SoundTrack { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether email is enabled.
		/// </summary>
		/// <value><c>true</c> if [use email]; otherwise, <c>false</c>.</value>
		public bool UseEmail { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [mask email]. v5.0.0.0
		/// </summary>
		/// <value><c>true</c> if [mask email]; otherwise, <c>false</c>.</value>
		public bool MaskEmail { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [start in fullscreen].
		/// </summary>
		/// <value><c>true</c> if [start in fullscreen]; otherwise, <c>false</c>.</value>
		public bool StartInFullscreen { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use QR code].
		/// </summary>
		/// <value><c>true</c> if [use QR code]; otherwise, <c>false</c>.</value>
		public bool UseQrCode { get; set; }

		/// <summary>
		/// Gets or sets the green screen flash settings.
		/// </summary>
		public GreenScreenSettings GreenScreenFlashSettings { get; set; }

		/// <summary>
		/// Gets or sets the non flash green screen settings.
		/// </summary>
		public GreenScreenSettings GreenScreenNonFlashSettings { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sharing hide done button].
		/// </summary>
		public bool SharingHideDoneButton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sharing show originals].
		/// </summary>
		public bool SharingShowOriginals { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sharing show labels].
		/// </summary>
		/// <value>The sharing show labels.</value>
		public bool SharingShowLabels { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [automatic green screen backgrounds].
		/// </summary>
		public bool AutoGSBackground { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [manual green screen backgrounds].
		/// </summary>
		public bool ManualGSBackground { get; set; }

		/// <summary>
		/// Gets or sets the size of the green screen.
		/// </summary>
		public int GreenScreenSize { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [prev next button show on finalprints]. v7.8.0.0
		/// </summary>
		/// <value><c>true</c> if [online prev next button]; otherwise, <c>false</c>.</value>
		public bool OnlinePrevNextButton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is boomerang.
		/// </summary>
		public bool IsBoomerang { get; set; }

		/// <summary>
		/// Gets or sets the boomerang delay between frames. v5.0.0.0
		/// </summary>
		public int BoomerangDelayBetweenFrames { get; set; }

		/// <summary>
		/// Gets or sets how long the boomerang should be. v5.0.0.0
		/// </summary>
		public double BoomerangLength { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is video.
		/// </summary>
		public bool IsVideo { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is only GIF.
		/// </summary>
		public bool IsOnlyGIF { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this [is photo mode enabled]. v7.2.0.0
		/// </summary>
		public bool IsPhotoModeEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this [is automatic animated GIF generation enabled]. v7.2.0.0
		/// </summary>
		public bool IsAutomaticAnimatedGIFGenerationEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this [is booth guest control enabled]. v7.1.2.0
		/// </summary>
		public bool IsBoothGuestControlEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is GIF text visibility.
		/// </summary>
		public bool GIFOptionTextVisibility { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [GIF reverse].
		/// </summary>
		public bool GifReverse { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [post process enable]. v5.3.0.0
		/// </summary>
		/// <value><c>true</c> if [post process enable]; otherwise, <c>false</c>.</value>
		public bool PostProcessEnable { get; set; }

		/// <summary>
		/// Gets or sets the app/script to run after printing. v5.3.0.0
		/// </summary>
		/// <value>The post process exe.</value>
		public string PostProcessExe { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [facebook page enabled].
		/// </summary>
		public bool FacebookPageEnabled { get; set; }

		/// <summary>
		/// Gets or sets the name of the facebook page.
		/// </summary>
		public FacebookPage FacebookPageName { get; set; }

		/// <summary>
		/// Gets or sets the name of the facebook page album.
		/// </summary>
		public string FacebookPageAlbumName { get; set; }

		/// <summary>
		/// Gets or sets the facebook access token.
		/// </summary>
		public string FacebookAccessToken { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [facebook page require approval].
		/// </summary>
		public bool FacebookPageRequireApproval { get; set; }

		/// <summary>
		/// Gets or sets the facebook page approval text.
		/// </summary>
		public string FacebookPageApprovalText { get; set; }

		/// <summary>
		/// Gets or sets the facebook page approval yes button text.
		/// </summary>
		public string FacebookPageApprovalYesButtonText { get; set; }

		/// <summary>
		/// Gets or sets the facebook page approval no button text.
		/// </summary>
		public string FacebookPageApprovalNoButtonText { get; set; }

		/// <summary>
		/// Gets or sets the SMS country code.
		/// </summary>
		public string SmsCountryCode { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use SMS].
		/// </summary>
		public bool UseSms { get; set; }

		/// <summary>
		/// Gets or sets the SMS message.
		/// </summary>
		public string SmsMessage { get; set; }

		/// <summary>
		/// Gets or sets the SMS from number.
		/// </summary>
		public string SmsFromNumber { get; set; }

		/// <summary>
		/// Gets or sets the SMS twilio SID.
		/// </summary>
		public string SmsTwilioSid { get; set; }

		/// <summary>
		/// Gets or sets the SMS twilio token.
		/// </summary>
		public string SmsTwilioToken { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [enable twitter]. v5.1.0.0
		/// </summary>
		public bool TwitterEnable { get; set; }

		/// <summary>
		/// Gets or sets the twitter message.
		/// </summary>
		public string TwitterMessage { get; set; }

		/// <summary>
		/// Gets or sets the GIF overlays.
		/// </summary>
		public List<string> GifOverlays { get; set; }

		/// <summary>
		/// Gets or sets the number of photos for a gif.
		/// </summary>
		public int GifNumberPhotos { get; set; }

		/// <summary>
		/// Gets or sets the delay between frames used when creating a GIF.
		/// </summary>
		public int GifDelayBetweenFrames { get; set; }

		/// <summary>
		/// Gets or sets the max length of video that can be recorded.
		/// </summary>
		public int VideoMaxLength { get; set; }

		/// <summary>
		/// Gets or sets the pre roll video.
		/// </summary>
		public string PreRollVideo { get; set; }

		/// <summary>
		/// Gets or sets the post roll video.
		/// </summary>
		public string PostRollVideo { get; set; }

		/// <summary>
		/// Gets or sets the video overlay.
		/// </summary>
		public string VideoOverlay { get; set; }

		/// <summary>
		/// Get the last processed video info instance material that was processed by the booth app.
		/// </summary>
		public VideoInfo LastProcessedVideoInfo { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [FTP enabled].
		/// </summary>
		public bool FtpEnabled { get; set; }

		/// <summary>
		/// Gets or sets the FTP server.
		/// </summary>
		public string FtpServer { get; set; }

		/// <summary>
		/// Gets or sets the FTP user.
		/// </summary>
		public string FtpUser { get; set; }

		/// <summary>
		/// Gets or sets the FTP pass.
		/// </summary>
		public string FtpPass { get; set; }

		/// <summary>
		/// Gets or sets the default image effect to apply.
		/// </summary>
		/// <value>The selected effect.</value>
		public string SelectedEffect { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [enable webcam].
		/// </summary>
		public bool EnableWebcam { get; set; }

		/// <summary>
		/// Gets or sets the selected virtual keyboard option
		/// </summary>
		public VirtualKeyboardOptionEnum SelectedVirtualKeyboardOption { get; set; }

		/// <summary>
		/// Gets or sets the selected sharpen profile. v7.9.0.0
		/// </summary>
		public string SelectedSharpenProfile { get; set; }

		/// <summary>
		/// Gets or sets the thumbnail location index.
		/// </summary>
		/// <value>The thumbnail location index.</value>
		public int ThumbnailLocationIndex { get; set; }

		/// <summary>
		/// Gets or sets the list of effects included with DslrBooth.
		/// </summary>
		public List<string> AvailableDefaultEffects { get; set; }

		/// <summary>
		/// Gets or sets the list of custom effects installed.
		/// </summary>
		public List<CustomEffectData> AvailableCustomEffects { get; set; }

		/// <summary>
		/// Gets or sets the list of available custom effect assets ids.
		/// </summary>
		public List<string> AvailableCustomEffectsAssetsIds { get; set; }

		/// <summary>
		/// v4 green screen background list.
		/// </summary>
		public List<LegacyGreenScreenBackground> GreenScreenBackgrounds { get; set; }

		/// <summary>
		/// Gets or sets the survey questions.
		/// </summary>
		/// <value>The survey questions.</value>
		public List<SurveyQuestion> SurveyQuestions { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [survey enabled].
		/// </summary>
		/// <value><c>true</c> if [survey enabled]; otherwise, <c>false</c>.</value>
		public bool SurveyEnabled { get; set; }

		/// <summary>
		/// Gets or sets the size of the survey font.
		/// </summary>
		/// <value>The size of the survey font.</value>
		public int SurveyFontSize { get; set; }

		/// <summary>
		/// Gets or sets the unlock button opacity.
		/// </summary>
		/// <value>The unlock button opacity.</value>
		public int UnlockButtonOpacity { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [disclaimer display].
		/// </summary>
		/// <value><c>true</c> if [disclaimer display]; otherwise, <c>false</c>.</value>
		public bool DisclaimerDisplay { get; set; }

		/// <summary>
		/// Gets or sets the disclaimer text.
		/// </summary>
		/// <value>The disclaimer text.</value>
		public string DisclaimerText { get; set; }

		/// <summary>
		/// Gets or sets the trigger application.
		/// </summary>
		/// <value>The trigger application.</value>
		public string TriggerApplication { get; set; }

		/// <summary>
		/// Gets or sets the trigger URL.
		/// </summary>
		/// <value>The trigger URL.</value>
		public string TriggerUrl { get; set; }

		/// <summary>
		/// Gets or sets the print scale.
		/// </summary>
		/// <value>The print scale.</value>
		public int PrintScale { get; set; }

		/// <summary>
		/// Gets or sets the print margin top.
		/// </summary>
		/// <value>The print margin top.</value>
		public int PrintMarginTop { get; set; }

		/// <summary>
		/// Gets or sets the print margin left.
		/// </summary>
		/// <value>The print margin left.</value>
		public int PrintMarginLeft { get; set; }

		/// <summary>
		/// Gets or sets the print2 scale.
		/// </summary>
		/// <value>The print2 scale.</value>
		public int Print2Scale { get; set; }

		/// <summary>
		/// Gets or sets the print2 margin top.
		/// </summary>
		/// <value>The print2 margin top.</value>
		public int Print2MarginTop { get; set; }

		/// <summary>
		/// Gets or sets the print2 margin left.
		/// </summary>
		/// <value>The print2 margin left.</value>
		public int Print2MarginLeft { get; set; }

		/// <summary>
		/// Gets or sets the virtual attendant settings.
		/// </summary>
		/// <value>The virtual attendant settings.</value>
		public LegacyVirtualAttendantSettings VirtualAttendant { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [upload].
		/// </summary>
		/// <value><c>true</c> if [upload]; otherwise, <c>false</c>.</value>
		public bool EnableUpload { get; set; }

		/// <summary>
		/// Gets or sets the start screen image asset id.
		/// </summary>
		/// <value>The start screen image asset id.</value>
		public string StartScreenImageAssetId { get; set; }

		/// <summary>
		/// Gets or sets the say cheese image asset id.
		/// </summary>
		/// <value>The say cheese image asset id.</value>
		public string SayCheeseImageAssetId { get; set; }

		/// <summary>
		/// Gets or sets the video MP3 sound track asset id.
		/// </summary>
		/// <value>The video MP3 sound track asset id.</value>
		public string VideoMp3SoundTrackAssetId { get; set; }

		/// <summary>
		/// Gets or sets the pre roll video asset id.
		/// </summary>
		/// <value>The pre roll video asset id.</value>
		public string PreRollVideoAssetId { get; set; }

		/// <summary>
		/// Gets or sets the post roll video asset id.
		/// </summary>
		/// <value>The post roll video asset id.</value>
		public string PostRollVideoAssetId { get; set; }

		/// <summary>
		/// Gets or sets the video overlay asset id.
		/// </summary>
		/// <value>The video overlay asset id.</value>
		public string VideoOverlayAssetId { get; set; }

		/// <summary>
		/// Gets or sets the watermark asset id.
		/// </summary>
		/// <value>The watermark asset id.</value>
		public string WatermarkAssetId { get; set; }

		/// <summary>
		/// Gets or sets the GIF overlay asset ids.
		/// </summary>
		/// <value>The GIF overlay asset ids.</value>
		public List<string> GifOverlayAssetIds { get; set; }

		/// <summary>
		/// Gets or sets the digital props asset ids.
		/// </summary>
		/// <value>The digital props asset ids.</value>
		public List<string> DigitalPropsAssetIds { get; set; }

		/// <summary>
		/// Gets or sets the favorite template ids.
		/// </summary>
		/// <value>The favorite template ids.</value>
		public List<string> FavoriteTemplateIds { get; set; }

		/// <summary>
		/// Gets or sets the GIF size setting.
		/// </summary>
		/// <value>The GIF size setting.</value>
		public GifModeEnum GifSize { get; set; }

		/// <summary>
		/// Gets or sets the height of GIF.
		/// </summary>
		/// <value>The height of the GIF.</value>
		public int GifHeight { get; set; }

		/// <summary>
		/// Gets or sets the width of GIF.
		/// </summary>
		/// <value>The width of the GIF.</value>
		public int GifWidth { get; set; }

		/// <summary>
		/// Gets or sets the video resolution setting.
		/// </summary>
		/// <value>The video resolution setting.</value>
		public VideoResolutionEnum VideoResolution { get; set; }

		/// <summary>
		/// Gets or sets the height of the video resolution.
		/// </summary>
		/// <value>The height of the video resolution.</value>
		public int VideoResolutionHeight { get; set; }

		/// <summary>
		/// Gets or sets the width of the video resolution.
		/// </summary>
		/// <value>The width of the video resolution.</value>
		public int VideoResolutionWidth { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacySettings"/> class with the legacy defaults.
		/// </summary>
		public LegacySettings()
		{
			// The deserializer calls this constructor before applying file values. Every default
			// seeded here is therefore the value a property keeps when an older settings.txt does
			// not contain it.
			Init();
		}

		/// <summary>
		/// Seeds the deserialize-target defaults.
		/// </summary>
		public void Init()
		{
			// Shot timing defaults, all in seconds: 5 before the first shot, 5 between shots, 30
			// between groups, and 3 for showing photos.
			SecondsFirstShots = 5;
			SecondsBetweenShots = 5;
			SecondsBetweenGroups = 30;
			SecondsDisplayPhotos = 3;
			ShowThumbs = true;
			HideCancelButton = false;

			StartScreenSpaceToStart = true;
			StartScreenTouchToStart = true;

			//printing
			PrintAutomatically = true;
			PrintAutoRotate = true;
			// Print limits. At most 3 prints within a 5-second window, and 5000 per event.
			PrintsMax = 3;
			PrintWindowMax = 5; //seconds
			MaxPrintsPerEvent = 5000;
			PrintsHideAfterMax = false;


			//text
			TextChooseBackground = "Choose a background";
			TextSelectAnEffect = "Choose an effect";
			textAutoFocus = "Camera was unable to focus. Please set camera and/or lens to manual focus and try again.";
			textEmailQueued = "Email Queued";
			textSmsQueued = "SMS Queued";
			// TextStart is kept as an empty string on purpose, and the inline note asks that it
			// stay untouched. Migration code may read an empty value here differently from a
			// filled one.
			TextStart = ""; // Don't Touch!
			TextPrint = "Print";
			TextEmail = "Email";
			TextEnterEmail = "Enter email";
			TextSendEmail = "Send email";
			TextHowManyCopies = "How many copies?";
			TextCopies = "copies";
			TextScanWithYourMobilePhone = "Scan with your mobile phone";

			TextDeleteButtonOnDigitalProps = "Delete";
			TextNextButtonOnDigitalProps = "Next";

			TextSendSMS = "Send SMS";
			TextEnterPhoneNumber = "Enter phone number";
			TextSms = "SMS";
			TextTwitter = "Twitter";
			TextScanQR = "Scan QR";

			TextDisclaimerHeader = "Do you agree with the terms?";
			TextDone = "Done";
			TextProcessingVideo = "Processing Video";
			TextPhoto = "Photo";
			TextPhotos = "Photos";

			// FYI: only still here to facilitate migration to v8.0. These are not shown anymore outside of the screen editor which reads & writes the label box
			TextBoomerang = "Boomerang";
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
			TextBackButtonOnSurvey = "Back";
			TextNextButtonOnSurvey = "Next";
			TextQuestionOnSurvey = "Question";
			TextPrinting = "Printing...";
			TextDownloadingVideo = "Downloading Video";

			TextIAgree = "I agree";
			TextCancelSession = "Cancel session";

            ChooseTemplateText = "Choose a template";
            ChooseEffectText = "Choose an effect";

			//v7.8.0.0
			TextClearSignature = "Clear signature";
			TextAcceptSignature = "Accept signature";
			TextAreaToSign = "USE YOUR FINGER TO SIGN BELOW";
			TextFinish = "Done";

			TextStartSessionOnBoothGuestControl = "Start session";
			TextScanWithYourCameraAppToControlFromYourPhone = "Scan with your camera app to control from your phone";

			//digital props
			IsDigitalPropsChecked = false;
			DigitalPropsStyle = "Default";

			//watermark
			IsWatermarkChecked = false;
			// Despite sitting under the watermark heading, this line clears the digital props
			// path. PathToWatermark is left null.
			PathToDigitalProps = string.Empty;

			//options
			IsPrintChecked = true;
			IsOriginalsChecked = true;
			IsGIFsChecked = true;
			IsVideosChecked = true;

			PathSecondCopyFinalPrints = string.Empty;
			TriggerCameraAutomatically = true;

			EnableLiveview = true;
			CanonAutoExposure = true;
			CanonDelay = false;

			GreenscreenEnable = false;
			LiveViewGreenscreenEnable = false;

			PrintButtonVisible = true;

			//effects
			EffectSetting = EffectSettingEnum.No;

			//liveview
			LiveViewRotation = 0;
			ClipLiveviewToTemplate = true;

			LiveviewMirror = true;

			// The webcam resolution uses the same numbering as the camera resolution setting. 8 is
			// kept exactly as it stands.
			WebcamResolution = 8;

			//printers
			PrinterName = string.Empty;
			PrinterName2 = string.Empty;

			//start screen
			SayCheesePhoto = string.Empty;
			// The value 3 is the stretch default that switched from Uniform to Uniform To Fill.
			StartScreenStretch = 3;
			StartScreenImage = string.Empty;
			// Colour strings are ARGB hex with the alpha byte first, so #FF262626 is opaque.
			StartScreenColor = "#FF262626"; // v9
			ButtonFontColor = "#FFFFFFFF";

			//dslrBooth theme
			ThemeColor = "#FFce345b"; // v9
			SecondaryColor = "#FFFFFFFF";

			UseEmail = true;
            MaskEmail = false;
			PostProcessEnable = false;
			PostProcessExe = "";
			StartInFullscreen = false;

			GreenScreenFlashSettings = new GreenScreenSettings();

			GreenScreenNonFlashSettings = new GreenScreenSettings();

			UseSms = true;
			SmsMessage = "Here is your photo";

			UseQrCode = true;
			OnlinePrevNextButton = true;

			AutoGSBackground = true;
            // The default email body contains the {image} and {share_icon} placeholders, which are
            // filled in at send time. They must survive migration verbatim.
            EmailSettings = new EmailSettings
            {
                User = "",
                DefaultBody = "<h2>Here is your photo</h2>{image} <br>\n {share_icon}",
                DefaultSubject = "Here is your photo"
            };

			GreenScreenBackgrounds = new List<LegacyGreenScreenBackground>();

			SharingButtonLocation = 0;
			SharingHideDoneButton = false;
			SharingShowOriginals = true;
			SharingShowLabels = true;

			EnableUpload = true;

			GifReverse = false;

			IsOnlyGIF = true;

			IsPhotoModeEnabled = true;
			IsAutomaticAnimatedGIFGenerationEnabled = true;

			IsBoomerang = true;

			IsVideo = false;

			GIFOptionTextVisibility = true;

			FacebookPageEnabled = false;
			FacebookPageApprovalText = "Would you like to allow sending this photo to: [NameOfFacebookPage] on Facebook?";
			FacebookPageRequireApproval = false;
			FacebookAccessToken = "";

			TwitterEnable = true;
			TwitterMessage = "";

			ThumbnailLocationIndex = 0;
			ShowBrowseButton = true;

			GifOverlays = new List<string>();

			GifNumberPhotos = 4;
			// The GIF delay is 500 between frames, while the boomerang delay is a much shorter 50.
			// The boomerang length is given as a double.
			GifDelayBetweenFrames = 500;
			BoomerangDelayBetweenFrames = 50;
			BoomerangLength = 1;
			GifSize = GifModeEnum.Rectangle720p;

			SurveyQuestions = new List<SurveyQuestion>();

			SurveyFontSize = 70;

			UnlockButtonOpacity = 10;

			EnableWebcam = true;


			// The {Name of Organization} placeholder is left for the operator to replace.
			// Paragraphs are separated with \r\n\r\n so line breaks display on Windows text
			// controls.
			DisclaimerText =
				"I hereby grant the {Name of Organization} permission to use my likeness in a photograph, video, or other digital media (“photo”) in any and all of its publications, including web-based publications, without payment or other consideration.\r\n\r\n" +
				"I understand and agree that all photos will become the property of the {Name of Organization} and will not be returned.\r\n\r\n" +
				"I hereby irrevocably authorize the {Name of Organization} to edit, alter, copy, exhibit, publish, or distribute these photos for any lawful purpose. In addition, I waive any right to inspect or approve the finished product wherein my likeness appears. Additionally, I waive any right to royalties or other compensation arising or related to the use of the photo.\r\n\r\n" +
				"I hereby hold harmless, release, and forever discharge the {Name of Organization} from all claims, demands, and causes of action which I, my heirs, representatives, executors, administrators, or any other persons acting on my behalf or on behalf of my estate have or may have by reason of this authorization.\r\n\r\n" +
				"I HAVE READ AND UNDERSTAND THE ABOVE PHOTO RELEASE.";

			DisclaimerDisplay = false;

			PrintScale = 100;
			PrintMarginLeft = 0;
			PrintMarginTop = 0;
			Print2Scale = 100;
			Print2MarginLeft = 0;
			Print2MarginTop = 0;

			VirtualAttendant = new LegacyVirtualAttendantSettings();

			// The audio input defaults to the AudioInputDevice.NoSetting sentinel rather than
			// null.
			SelectedWebcamAudioInputId = AudioInputDevice.NoSetting;


			VideoMaxLength = 10;
			VideoResolution = VideoResolutionEnum.HD_1280x720;
			PreRollVideo = string.Empty;
			PostRollVideo = string.Empty;
			VideoOverlay = string.Empty;
			CountdownBeforeVideo1InSeconds = 5;
			CountdownBeforeNextVideosInSeconds = 5;
			VideoMp3SoundTrack = string.Empty;
			NumberOfVideoClips = 1;

			// The keyboard default depends on the operating system the migration runs on, not the
			// one that wrote the file. A file that stores the option overrides it.
			if (ProcessUtility.IsWindows10OrHigher())
			{
				SelectedVirtualKeyboardOption = VirtualKeyboardOptionEnum.Windows10UseWindows10Keyboard;
			}
			else
			{
				SelectedVirtualKeyboardOption = VirtualKeyboardOptionEnum.Windows7UseDslrBoothKeyboard;
			}

			// v7.1.0.0 - start
			IsBeautifyFilterEnabled = false;
			IsBeautifyFilterOnLiveViewEnabled = false;
			// v7.1.0.0 - end

			//v7.3.0.0
			FacebookPageApprovalYesButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalYesButtonText;
			FacebookPageApprovalNoButtonText = Helpers.Localization.SettingsText.Instance.DefaultFacebookPageApprovalNoButtonText;

			SelectedSharpenProfile = SharpenProfileForDropdown.StandardProfileName;

			//v9.0.0.0
			IsBoothGuestControlEnabled = false;

			// All list properties start empty rather than null, so code that reads a file lacking
			// them can iterate without null checks.
			AvailableDefaultEffects = new List<string>();
			AvailableCustomEffects = new List<CustomEffectData>();
			AvailableCustomEffectsAssetsIds = new List<string>();

			FavoriteTemplateIds = new List<string>();
			DigitalPropsAssetIds = new List<string>();
			GifOverlayAssetIds = new List<string>();
		}

		/// <summary>
		/// Reads a legacy v4/v7/v8.0 settings.txt file into a populated LegacySettings.
		/// </summary>
		/// <param name="legacySettingsFileFullPath">Absolute path to the legacy settings.txt.</param>
		/// <returns>A populated LegacySettings.</returns>
		public static LegacySettings Load(string legacySettingsFileFullPath)
		{
			// ObjectCreationHandling.Replace makes the serializer assign fresh lists and nested
			// objects from the file instead of reusing the ones the constructor seeded. Without
			// it, JSON arrays would be appended onto the lists Init created, and nested settings
			// objects would be populated in place over their defaults. Any property missing from
			// the file keeps the value Init gave it. A missing file or malformed JSON surfaces as
			// an exception to the caller, and a file holding only the JSON literal null yields
			// null.
			return JsonConvert.DeserializeObject<LegacySettings>(File.ReadAllText(legacySettingsFileFullPath), new JsonSerializerSettings
			{
				ObjectCreationHandling = ObjectCreationHandling.Replace
			});
		}
	}
}
