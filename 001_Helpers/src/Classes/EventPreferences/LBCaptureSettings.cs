/*
 * Groups the capture options of an event into one Newtonsoft.Json class. The constructor
 * pre-creates every capture mode's settings object, and the nullable flags can be left unset in
 * the data.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBCaptureSettings
{
	public LBCaptureSettings()
	{
		// Each nested section is created up front, so callers can reach it without a null check
		// unless the data explicitly sets it to null.
		BoothMode = new LBBoothMode();
		PrintGif = new LBPrintGIF();
		Gif = new LBGIF();
		Boomerang = new LBBoomerang();
		Video = new LBVideo();
	}

	[JsonProperty("roaming_photographer_mode")]
	public bool IsRoamingPhotographerModeEnabled { get; set; }
	/// <summary>
	/// Unlike the plain bool flags, which fall back to false, these nullable values stay null when
	/// absent.
	/// </summary>
	public bool? IsCropLiveViewEnabled { get; set; }
	public bool? IsTriggerCameraAutomaticallyEnabled { get; set; }
	public bool? IsFlashScreenEnabled { get; set; }
	public bool? IsShowCancelButtonEnabled { get; set; }
	public bool? IsShowPhotoThumbnailsEnabled { get; set; }
	public int? PhotoThumbnailsLocation { get; set; }
	public bool? IsStartInFullscreenEnabled { get; set; }
	public bool? IsForceWindowsVirtualKeyboardToShowEnabled { get; set; }
	public LBBoothMode BoothMode { get; set; }
	public LBPrintGIF PrintGif { get; set; }
	public LBGIF Gif { get; set; }
	public LBBoomerang Boomerang { get; set; }
	public LBVideo Video { get; set; }
	public bool FlipHorizontal { get; set; }
}
