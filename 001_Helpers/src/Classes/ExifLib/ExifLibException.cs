using System;

namespace Helpers.Classes.ExifLib
{
	/// <summary>
	/// Exception type for the ExifLib code, with the three standard constructors, including
	/// inner-exception wrapping.
	/// </summary>
	public class ExifLibException : Exception
	{
		public ExifLibException() : base()
		{
		}

		public ExifLibException(string message) : base(message)
		{
		}

		public ExifLibException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
