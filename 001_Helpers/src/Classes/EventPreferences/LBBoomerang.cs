/*
 * Holds the boomerang capture settings for an event as a Newtonsoft.Json data class. It covers
 * timing, labels, motion triggering, timelines, before and after videos, overlays, sound tracks,
 * quality and size. It has no behaviour of its own.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBBoomerang
{
	public LBBoomerang()
	{
		// Every list starts empty, so readers can iterate without null checks unless the data sets
		// a list to null explicitly.
		Timelines = [];
		DefaultVideoOverlays = [];
		CustomVideoOverlays = [];
		WindowsVideoOverlays = [];
		OverlayImages = [];
		SoundTracks = [];
	}

	/// <summary>
	/// These timing and count settings are kept as text, and none of them is parsed here.
	/// </summary>
	public string CountDown { get; set; }
	public string Duration { get; set; }
	public string FrameDelay { get; set; }
	public string PhotosNumber { get; set; }
	public string GetReadyLabel { get; set; }
	public string RecordingLabel { get; set; }
	/// <summary>
	/// This key and the other attribute-mapped keys below differ from the property names, so
	/// renaming a property leaves its JSON key unchanged.
	/// </summary>
	[JsonProperty("reverse")]
	public bool IsReverse { get; set; }
	public bool BlinkFlash { get; set; }
	public string SoundTrack { get; set; }
	[JsonProperty("square_boomerang")]
	public bool IsSquareBoomerang { get; set; }
	public bool TriggerWithMotion { get; set; }
	public string Sensitivity { get; set; }
	public List<LBTimeline> Timelines { get; set; }
	public string BeforeRecordingVideo { get; set; }
	public string AfterRecordingVideo { get; set; }
	public string BeforeRecordingThumb { get; set; }
	public string AfterRecordingThumb { get; set; }
	public string OverlayImage { get; set; }
	public List<LBVideoOverlay> DefaultVideoOverlays { get; set; }
	public List<LBVideoOverlay> CustomVideoOverlays { get; set; }
	public List<LBWindowsVideoOverlay> WindowsVideoOverlays { get; set; }
	public List<string> OverlayImages { get; set; }
	public List<string> SoundTracks { get; set; }
	public string Quality { get; set; }
	[JsonProperty("boomerang_size")]
	public string BoomerangSize { get; set; }
	public bool SaveOriginalVideo { get; set; }
}
