using System.ComponentModel;

namespace Helpers.Localization
{
    /// <summary>
    /// Base of the localized text singletons. Only English is available, so the texts are constants.
    /// </summary>
    public abstract class LocalizedText : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-reads the texts for the current language (always English here) and notifies bindings.
        /// </summary>
        public void Reload() => NotifyPropertyChanges();

        /// <summary>
        /// Raises PropertyChanged for all properties.
        /// </summary>
        public void NotifyPropertyChanges() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
