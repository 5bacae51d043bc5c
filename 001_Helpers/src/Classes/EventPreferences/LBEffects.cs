/*
 * Holds the effect settings for an event, covering beauty mode, filters, smoothing, an external
 * post-process executable and a watermark.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBEffects
{
	public LBEffects()
	{
		// Both filter lists start empty rather than null.
		CustomFilters = [];
		SelectedFilters = [];
	}

	/// <summary>
	/// Attribute-mapped keys here differ from the property names.
	/// </summary>
	[JsonProperty("beautyModeEnable")]
	public bool IsBeautyModeEnabled { get; set; }
	public List<string> CustomFilters { get; set; }
	public List<string> SelectedFilters { get; set; }
	[JsonProperty("filterEnable")]
	public bool IsFilterEnabled { get; set; }
	[JsonProperty("autoCycle")]
	public bool IsAutoCycle { get; set; }
	public string Smoothness { get; set; }
	public string DslrBoothPostProcessExe { get; set; }
	public string Watermark { get; set; }
}
