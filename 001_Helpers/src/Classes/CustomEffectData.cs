using System;

namespace Helpers.Classes
{
	/// <summary>
	/// A custom effect entry of the legacy settings.txt file, retained as a deserialization target.
	/// Same shape as EffectData: name plus a checked state.
	/// </summary>
	[Serializable]
	public class CustomEffectData
	{
		/// <summary>
		/// Gets or sets the effect name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the effect is checked.
		/// </summary>
		public bool IsChecked { get; set; }
	}
}
