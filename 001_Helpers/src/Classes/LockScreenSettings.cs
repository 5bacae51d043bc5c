namespace Helpers.Classes
{
	/// <summary>
	/// Lock screen settings. v8.1.4.0
	/// </summary>
	public class LockScreenSettings : BaseClass
	{
		#region Backing Fields
		private string _textHeading;
		private string _textBody;
		private string _backgroundImage;
		private bool _isAutomaticallyUnlockEnabled;
		private bool _isOnlyDisplayBackgroundImageEnabled;
		private int _minutesToAutomaticallyUnlock;
		#endregion

		/// <summary>
		/// Gets or sets the text heading.
		/// </summary>
		/// <value>The text heading.</value>
		public string TextHeading
		{
			get
			{
				return _textHeading;
			}

			set
			{
				_textHeading = value;
				// The name string must match the property name exactly, or bindings will not
				// refresh.
				NotifyPropertyChanged("TextHeading");
			}
		}

		/// <summary>
		/// Gets or sets the text body.
		/// </summary>
		/// <value>The text body.</value>
		public string TextBody
		{
			get
			{
				return _textBody;
			}

			set
			{
				_textBody = value;
				NotifyPropertyChanged("TextBody");
			}
		}

		/// <summary>
		/// Gets or sets the background image.
		/// </summary>
		/// <value>The background image.</value>
		public string BackgroundImage
		{
			get
			{
				return _backgroundImage;
			}

			set
			{
				_backgroundImage = value;
				NotifyPropertyChanged("BackgroundImage");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is automatically unlock enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is automatically unlock enabled; otherwise, <c>false</c>.</value>
		public bool IsAutomaticallyUnlockEnabled
		{
			get
			{
				return _isAutomaticallyUnlockEnabled;
			}

			set
			{
				_isAutomaticallyUnlockEnabled = value;
				NotifyPropertyChanged("IsAutomaticallyUnlockEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is only display background image enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is only display background image enabled; otherwise, <c>false</c>.</value>
		public bool IsOnlyDisplayBackgroundImageEnabled
		{
			get
			{
				return _isOnlyDisplayBackgroundImageEnabled;
			}

			set
			{
				_isOnlyDisplayBackgroundImageEnabled = value;
				NotifyPropertyChanged("IsOnlyDisplayBackgroundImageEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the minutes to automatically unlock.
		/// </summary>
		/// <value>The minutes to automatically unlock.</value>
		public int MinutesToAutomaticallyUnlock
		{
			get
			{
				return _minutesToAutomaticallyUnlock;
			}

			set
			{
				_minutesToAutomaticallyUnlock = value;
				NotifyPropertyChanged("MinutesToAutomaticallyUnlock");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockScreenSettings"/> class.
		/// </summary>
		public LockScreenSettings()
		{
			// These are the defaults for a fresh lock screen. A value of 0 minutes is paired with
			// automatic unlock switched off.
			TextHeading = "Sorry, we are closed";
			TextBody = "We will be back soon";
			BackgroundImage = string.Empty;
			IsAutomaticallyUnlockEnabled = false;
			IsOnlyDisplayBackgroundImageEnabled = false;
			MinutesToAutomaticallyUnlock = 0;
		}
	}
}
