/*
 * Holds the disclaimer screen's on/off switch and its texts.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBDisclaimer
{
	public LBDisclaimer()
	{
	}

	/// <summary>
	/// Mapped to the JSON key "enabled".
	/// </summary>
	[JsonProperty("enabled")]
	public bool IsEnabled { get; set; }
	public string AgreeLabel { get; set; }
	public string DisagreeLabel { get; set; }
	public string DisclaimerText { get; set; }
	public string Warning { get; set; }
	public string HeaderLabel { get; set; }
}
