using System.ComponentModel;

namespace Helpers.Classes
{
	/// <summary>
	/// Base class
	/// </summary>
	public class BaseClass : INotifyPropertyChanged
	{
		/// <summary>
		/// Raised only through NotifyPropertyChanged. Setters must pass the exact property name for
		/// bindings to refresh.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// NotifyPropertyChanged
		/// </summary>
		/// <param name="info"></param>
		public virtual void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
	}
}
