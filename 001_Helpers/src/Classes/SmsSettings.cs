/*
 * Holds the SMS country code and raises a change notification through the base class each time it
 * is set.
 */
namespace Helpers.Classes
{
    public class SmsSettings : BaseFieldClass
    {
        private string _countryCode;

        public string CountryCode
        {
            get => _countryCode;
            set
            {
                _countryCode = value;
                NotifyPropertyChanged("CountryCode");
            }
        }
    }
}
