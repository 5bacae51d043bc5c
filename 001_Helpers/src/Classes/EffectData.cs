/*
 * Bindable record of one effect: its name, localized name and checked state, each setter raising a
 * change notification through the base class.
 */
namespace Helpers.Classes
{
    public class EffectData : BaseFieldClass
    {
        #region fields

        /// <summary>
        /// The backing fields are public, so writing them directly raises no notification.
        /// </summary>
        public string _name;
        public bool _isChecked;
        public string _localizedName;

        #endregion

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; NotifyPropertyChanged("IsChecked"); }
        }

        public string LocalizedName
        {
            get { return _localizedName; }
            set { _localizedName = value; NotifyPropertyChanged("LocalizedName"); }
        }
    }
}
