/*
 * Flags for which capture modes the booth offers, mapped to JSON keys.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBBoothMode
{
	public LBBoothMode()
	{
	}

	[JsonProperty("printGif")]
	public bool IsPrintGIF { get; set; }
	/// <summary>
	/// The only flag here without a JsonProperty attribute, so its key follows the property name.
	/// </summary>
	public bool Gif { get; set; }
	[JsonProperty("boomerang")]
	public bool IsBoomerang { get; set; }
	[JsonProperty("video")]
	public bool IsVideo { get; set; }
}
