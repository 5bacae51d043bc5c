namespace Helpers.Localization
{
    /// <summary>
    /// Texts used across the app. Each property returns a fixed English string, and its name spells
    /// out the area, the kind of text and the wording.
    /// </summary>
    public class GlobalText : LocalizedText
    {
        /// <summary>
        /// The properties hold no state, so this one shared instance serves every caller.
        /// </summary>
        public static GlobalText Instance { get; } = new GlobalText();

        public string AIPortraitsButton_Create_AI_Portrait => "Create AI Portrait";
        public string AIPortraitsButton_Retry_AI_Portrait => "Retry AI Portrait";
        public string AIPortraitsButton_Skip_AI_Portrait => "Skip AI Portrait";
        public string AIPortraitsLabel_Choose_your_style => "Choose your style";
        public string AIPortraitsLabel_Creating_your_AI_Portrait => "Creating your AI Portrait";
        public string AIPortraitsLabel_Retrying => "Retrying";
        public string AIPortraitsLabel_Select_a_style => "Select a style";
        public string AIPortraitsLabel_Unable_to_Create_AI_Portrait => "Unable to Create AI Portrait";
        public string DefaultTextDownloadProductName => "Download";
        public string DefaultTextPrintProductName => "Print";
        /// <summary>
        /// {directory} is a placeholder inside the text. The name repeats the word for it, as
        /// directory_directory.
        /// </summary>
        public string Error_Message_Data_directory_directory_is_not_allowed => "Data directory {directory} is not allowed";
        public string Error_Message_Green_screen_overlay_not_found_Please_set_a_new_overlay_image => "Green screen overlay not found. Please set a new overlay image.";
        public string Error_Message_Main_user_folder_not_allowed => "Main user folder not allowed";
        public string Error_Message_Network_folder_not_allowed => "Network folder not allowed";
        public string Error_Message_Please_add_a_background_under_Settings_Background_removal => "Please add a background under Settings > Background removal";
        public string Error_Message_Please_select_a_folder => "Please select a folder";
        public string Error_Message_Realtime_export_directory_directory_is_not_allowed => "Realtime export directory {directory} is not allowed";
        public string Error_Message_The_password_has_invalid_characters => "The password has invalid characters";
        /// <summary>
        /// The 16 is written into the text, so a change to the required length must change this
        /// string and its name.
        /// </summary>
        public string Error_Message_The_password_must_have_16_characters => "The password must have 16 characters";
        public string Error_Message_You_must_enable_Photo_mode_in_Capture_Settings_to_enable_Print_in_payments => "You must enable Photo mode in Capture Settings to enable Print in payments";
        public string Error_Message_You_must_enable_at_least_one_product_when_payments_are_enabled => "You must enable at least one product when payments are enabled";
        public string LockScreenSettingsLock_ScreenLabel_Sorry_we_are_closed => "Sorry, we are closed";
        public string LockScreenSettingsLock_ScreenLabel_We_will_be_back_soon => "We will be back soon";
        public string NoAudioButton_No_Audio => "No Audio";
        /// <summary>
        /// {duration}, like the other braced names here, is part of the template. Rewording the
        /// text must keep it.
        /// </summary>
        public string SettingsVideoLabel_Min_duration_seconds => "Min duration: {duration} seconds";
        public string SharpenProfileName_High => "High";
        public string SharpenProfileName_Low => "Low";
        public string SharpenProfileName_Medium => "Medium";
        public string SharpenProfileName_None => "None";
        public string VideoAnimatedOverlayName_Bokeh => "Bokeh";
        public string VideoAnimatedOverlayName_Hearts => "Hearts";
        public string VideoAnimatedOverlayName_Sparkle => "Sparkle";
        public string VideoAnimatedOverlayName_Stars => "Stars";
        /// <summary>
        /// The name drops the braces and the hyphens of Pre-roll and Post-roll, but it keeps both
        /// placeholder names.
        /// </summary>
        public string Warning_Message_Final_video_dimensions_will_be_videoResolutionWidth_x_videoResolutionHeight_Pre_roll_Post_roll_and_overlay_should_be_the_same_size_or_they_will_be_cropped => "Final video dimensions will be {videoResolutionWidth} x {videoResolutionHeight}. Pre-roll, Post-roll and overlay should be the same size or they will be cropped.";
        public string Warning_Message_Invalid_MP3_file_specified => "Invalid MP3 file specified";
        public string Warning_Message_Invalid_video_file_specified => "Invalid video file specified";
        public string Warning_Message_The_video_s_duration_is_longer_than_the_maximum_duration_of_maxVideoLengthInSeconds_seconds => "The video's duration is longer than the maximum duration of {maxVideoLengthInSeconds} seconds";
    }
}
