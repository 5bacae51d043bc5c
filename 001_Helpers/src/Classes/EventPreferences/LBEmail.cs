/*
 * Holds the email sharing switch and its message and button texts.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBEmail
{
	public LBEmail()
	{
	}

	/// <summary>
	/// Mapped to the JSON key "enabled".
	/// </summary>
	[JsonProperty("enabled")]
	public bool IsEnabled { get; set; }
	public string ReplyTo { get; set; }
	public string Body { get; set; }
	public string Subject { get; set; }
	public string HeaderLabel { get; set; }
	public string SendEmailButton { get; set; }
}
