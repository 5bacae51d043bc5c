/*
 * Holds an event's AI portrait settings as plain data classes read and written with
 * Newtonsoft.Json. LBAIPortraits carries the switch, a list of presets and the screen texts. Each
 * preset pairs a prompt with an image URL, and each prompt gathers style text, reference images
 * and guest answers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBAIPortraitPreset
{
	public LBAIPortraitPreset()
	{
	}

	public LBAIPortraitPrompt Prompt { get; set; }
	public string ImageUrl { get; set; }

	/// <summary>
	/// Nullable, so a preset with no value here stays null rather than becoming zero.
	/// </summary>
	public int? ModelTime { get; set; }
}

public class LBAIPortraitPrompt
{
	public LBAIPortraitPrompt()
	{
	}

	public string PortraitStyle { get; set; }
	public string ArtStyle { get; set; }
	public string CustomPrompt { get; set; }
	public List<LBAIPortraitReferenceImage> ReferenceImages { get; set; }
	public List<LBGuestAnswerQuestion> GuestAnswers { get; set; }
}

public class LBAIPortraitReferenceImage
{
	public LBAIPortraitReferenceImage()
	{
	}

	public string Url { get; set; }
	public string Tag { get; set; }
}

public class LBAIPortraits
{
	public LBAIPortraits()
	{
		// Presets and CustomTexts start non-null, so data that omits them still gives usable
		// objects; an explicit JSON null still overwrites them.
		Presets = [];
		CustomTexts = new LBAIPortraitsCustomTexts();
	}

	/// <summary>
	/// Serialized under the key "enabled" rather than the property name.
	/// </summary>
	[JsonProperty("enabled")]
	public bool IsEnabled { get; set; }
	public bool ShowSkipAiPortraitButton { get; set; }
	public List<LBAIPortraitPreset> Presets { get; set; }
	public LBAIPortraitsCustomTexts CustomTexts { get; set; }
}

public class LBAIPortraitsCustomTexts
{
	public LBAIPortraitsCustomTexts()
	{
		// These English labels remain in force for any text the deserialized data leaves out.
		ScreenTitle = "Choose your style";
		SelectStyleButton = "Select a style";
		CreatePortraitButton = "Create AI Portrait";
		GeneratingProgressLabel = "Creating your AI Portrait";
		RetryingProgressLabel = "Retrying...";
		RetryPortraitButton = "Retry AI Portrait";
		SkipPortraitButton = "Skip AI Portrait";
		FailedTitle = "Unable to Create AI Portrait";
	}

	public string ScreenTitle { get; set; }
	public string SelectStyleButton { get; set; }
	public string CreatePortraitButton { get; set; }
	public string GeneratingProgressLabel { get; set; }
	public string RetryingProgressLabel { get; set; }
	public string RetryPortraitButton { get; set; }
	public string SkipPortraitButton { get; set; }
	public string FailedTitle { get; set; }
}
