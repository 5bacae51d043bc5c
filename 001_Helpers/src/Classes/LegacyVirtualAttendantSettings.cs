using System.Collections.Generic;

namespace Helpers.Classes
{
	/// <summary>
	/// Legacy virtual attendant shape, used only as a nested deserialization target inside
	/// LegacySettings.
	/// </summary>
	public class LegacyVirtualAttendantSettings : BaseFieldClass
	{
		#region Properties
		/// <summary>
		/// Gets or sets the folder.
		/// </summary>
		/// <value>The folder.</value>
		public string Folder { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [enable].
		/// </summary>
		/// <value><c>true</c> if [enable]; otherwise, <c>false</c>.</value>
		public bool Enable { get; set; }

		/// <summary>
		/// Gets or sets the start screen.
		/// </summary>
		/// <value>The start screen.</value>
		public string StartScreen { get; set; }

		/// <summary>
		/// Gets or sets the before countdown.
		/// </summary>
		/// <value>The before countdown.</value>
		public List<string> BeforeCountdown { get; set; }

		/// <summary>
		/// Gets or sets the after capture.
		/// </summary>
		/// <value>The after capture.</value>
		public List<string> AfterCapture { get; set; }

		/// <summary>
		/// Gets or sets the sign your photos.
		/// </summary>
		/// <value>The sign your photos.</value>
		public string SignYourPhotos { get; set; }

		/// <summary>
		/// Gets or sets the select an effect.
		/// </summary>
		/// <value>The select an effect.</value>
		public string SelectAnEffect { get; set; }

		/// <summary>
		/// Gets or sets the during processing.
		/// </summary>
		/// <value>The during processing.</value>
		public string DuringProcessing { get; set; }

		/// <summary>
		/// Gets or sets the after processing.
		/// </summary>
		/// <value>The after processing.</value>
		public string AfterProcessing { get; set; }

        /// <summary>
        /// v7.7.0.0 — kept now for compatibility. Just have it not be selected.
        /// </summary>
		public string EndOfSession { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [after capture random].
		/// </summary>
		public bool AfterCaptureRandom { get; set; }

	   /// <summary>
	   /// Gets or sets a value indicating whether [before countdown random].
	   /// </summary>
	   public bool BeforeCountdownRandom { get; set; }

		/// <summary>
		/// Gets or sets the countdown video.
		/// </summary>
		public string CountdownVideo { get; set; }

		/// <summary>
		/// Gets or sets the countdown video length in milliseconds.
		/// </summary>
		public int CountdownVideoLengthInMilliseconds { get; set; }
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyVirtualAttendantSettings"/> class with default values.
		/// </summary>
		public LegacyVirtualAttendantSettings()
		{
			// The attendant is enabled by default and both clip lists start empty. Random playback
			// is on for the clip lists before the countdown and after capture. The single-clip
			// fields stay null until the file supplies them.
			Enable = true;

			BeforeCountdown = new List<string>();
			AfterCapture = new List<string>();
			BeforeCountdownRandom = true;
			AfterCaptureRandom = true;
		}
	}
}
