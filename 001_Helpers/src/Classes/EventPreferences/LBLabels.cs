/*
 * Holds the text shown to guests, one string per button, prompt or status message. There are no
 * JSON attributes, so each label is serialized under its property name. There are no defaults, so
 * every label is null until it is assigned or loaded.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBLabels
    {
        /// <summary>
        /// These labels title the background, effect, template and focus steps of a session.
        /// </summary>
        public string TextChooseBackground { get; set; }
        public string TextSelectAnEffect { get; set; }
        public string TextAutoFocus { get; set; }
        /// <summary>
        /// Each delivery channel has its own queued-confirmation text. Changing one does not affect
        /// the others.
        /// </summary>
        public string TextEmailQueued { get; set; }
        public string TextSmsQueued { get; set; }
        public string TextWhatsAppQueued { get; set; }
        public string TextStart { get; set; }
        public string TextPrint { get; set; }
        public string TextEmail { get; set; }
        /// <summary>
        /// This label is separate from LBPrintSettings.TextCopies. No code here keeps the two in
        /// step.
        /// </summary>
        public string TextCopies { get; set; }
        public string TextConnectToWifi { get; set; }
        public string TextDeleteButtonOnDigitalProps { get; set; }
        public string TextNextButtonOnDigitalProps { get; set; }
        public string TextNextButtonOnTemplateSelection { get; set; }
        public string TextNextButtonOnChooseAnEffect { get; set; }
        public string TextSendWhatsApp { get; set; }
        public string TextSms { get; set; }
        public string TextWhatsApp { get; set; }
        public string TextTwitter { get; set; }
        public string TextScanQR { get; set; }
        public string TextDone { get; set; }
        public string TextProcessingVideo { get; set; }
        public string TextPhoto { get; set; }
        public string TextPhotos { get; set; }
        public string TextNext { get; set; }
        public string TextThankYou { get; set; }
        public string TextContinueOnBooth { get; set; }
        /// <summary>
        /// These messages cover a guest's phone losing control of a session, either through a
        /// repeat scan or another device starting.
        /// </summary>
        public string TextPleaseScanTheQRCodeAgain { get; set; }
        public string TextAnotherDeviceHasStartedASession { get; set; }
        public string TextSkipButton { get; set; }
        public string TextQuestionOnSurvey { get; set; }
        public string TextDownloadingVideo { get; set; }
        public string TextChooseTemplate { get; set; }
        public string TextChooseEffect { get; set; }
        public string TextClearSignature { get; set; }
        /// <summary>
        /// The signature screen uses three labels: clear, accept and the hint for the signing area.
        /// </summary>
        public string TextAcceptSignature { get; set; }
        public string TextAreaToSign { get; set; }
        public string TextFinish { get; set; }
        public string TextLock { get; set; }
        public string TextStartSessionOnBoothGuestControl { get; set; }
        public string TextScanWithYourCameraAppToControlFromYourPhone { get; set; }
        public string TextNextButtonOnGreenScreenBackgroundSelection { get; set; }
        public string TextRetake { get; set; }
        /// <summary>
        /// The confirmation prompt and its yes and no buttons are set independently, so all three
        /// must be filled for a complete dialog.
        /// </summary>
        public string TextDeleteSessionConfirmation { get; set; }
        public string TextDeleteSessionConfirmationYesButton { get; set; }
        public string TextDeleteSessionConfirmationNoButton { get; set; }
        /// <summary>
        /// These status texts cover capture and transfer progress, including the camera connection
        /// message.
        /// </summary>
        public string TextRecording { get; set; }
        public string TextDownloading { get; set; }
        public string TextProcessing { get; set; }
        public string TextConnectingToGoPro { get; set; }
    }
}
