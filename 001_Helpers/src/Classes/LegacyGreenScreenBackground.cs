using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Helpers.Classes
{
	/// <summary>
	/// v4/v7-vintage green screen background entry, retained solely as the deserialization
	/// target for the legacy settings.txt file.
	/// </summary>
	[Serializable]
	public class LegacyGreenScreenBackground : BaseClass
	{
		/// <summary>
		/// Gets or sets the top.
		/// </summary>
		public int Top { get; set; }

		/// <summary>
		/// Gets or sets the left.
		/// </summary>
		public int Left { get; set; }

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Gets or sets the width of the background.
		/// </summary>
		public int BackgroundWidth { get; set; }

		/// <summary>
		/// Gets or sets the height of the background.
		/// </summary>
		public int BackgroundHeight { get; set; }

		/// <summary>
		/// Full path to the background image (v4 field name preserved for deserialization).
		/// </summary>
		[JsonProperty("BackGroundFile")]
		public string BackgroundFile { get; set; }

		/// <summary>
		/// Full path to the overlay image.
		/// </summary>
		public string OverlayFile { get; set; }
	}
}
