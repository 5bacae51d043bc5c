/*
 * Holds one font entry as five settable properties, each setter storing the value and then passing
 * that property's name to BaseClass's NotifyPropertyChanged.
 */
namespace Helpers.Classes
{
    public class WindowsOrGoogleFont : BaseClass
    {
        private string _fontFamilyToRender;
        public string FontFamilyToRender
        {
            get { return _fontFamilyToRender; }
            // The setter notifies on every assignment, even one that leaves the value unchanged;
            // the name is a plain string literal, so it must be changed by hand if the property is
            // renamed.
            set
            {
                _fontFamilyToRender = value;
                NotifyPropertyChanged("FontFamilyToRender");
            }
        }

        private string _fontName;
        public string FontName
        {
            get { return _fontName; }
            set
            {
                _fontName = value;
                NotifyPropertyChanged("FontName");
            }
        }


        private bool _isWindowsFont;
        public bool IsWindowsFont
        {
            get { return _isWindowsFont; }
            set
            {
                _isWindowsFont = value;
                NotifyPropertyChanged("IsWindowsFont");
            }
        }

        private bool _isGoogleFont;
        /// <summary>
        /// Nothing ties this flag to IsWindowsFont, so both, or neither, can be true at once.
        /// </summary>
        public bool IsGoogleFont
        {
            get { return _isGoogleFont; }
            set
            {
                _isGoogleFont = value;
                NotifyPropertyChanged("IsGoogleFont");
            }
        }

        private bool _isGoogleFontMissing;
        public bool IsGoogleFontMissing
        {
            get { return _isGoogleFontMissing; }
            set
            {
                _isGoogleFontMissing = value;
                NotifyPropertyChanged("IsGoogleFontMissing");
            }
        }



    }
}
