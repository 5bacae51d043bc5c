/*
 * Holds the keying settings: key colour, automatic or manual mode, sensitivity, smoothing and two
 * flash options, raising a change notification for each property it sets. Auto and Manual are kept
 * as opposites, and Color presents KeyColor as a System.Drawing colour.
 */
using System.Drawing;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class GreenScreenSettings : BaseClass
    {
        private bool _auto;
        private bool _manual;
        private System.Windows.Media.Color _keyColor;
        private float _smoothing;
        private float _sensitivity;
        private bool _UsingFlash;
        private bool _AdjustForFlash;

        public System.Windows.Media.Color KeyColor
        {
            get
            {
                return _keyColor;
            }
            set
            {
                _keyColor = value;
                NotifyPropertyChanged("KeyColor");
            }
        }

        public bool Auto
        {
            get
            {
                return _auto;
            }
            set
            {
                _auto = value;
                // Auto and Manual always hold opposite values; setting either rewrites the other
                // and notifies both.
                _manual = !_auto;
                NotifyPropertyChanged("Auto");
                NotifyPropertyChanged("Manual");
            }
        }

        public bool Manual
        {
            get
            {
                return _manual;
            }
            set
            {
                _manual = value;
                _auto = !_manual;
                NotifyPropertyChanged("Manual");
                NotifyPropertyChanged("Auto");
            }
        }

        public bool UsingFlash
        {
            get
            {
                return _UsingFlash;
            }
            set
            {
                _UsingFlash = value;
                NotifyPropertyChanged("UsingFlash");
            }
        }

        public bool AdjustForFlash
        {
            get
            {
                return _AdjustForFlash;
            }
            set
            {
                _AdjustForFlash = value;
                NotifyPropertyChanged("AdjustForFlash");
            }
        }

        /// <summary>
        /// Converts channel by channel between System.Drawing and WPF colours; the value is stored
        /// only in KeyColor, so setting it raises a KeyColor notification, not Color.
        /// </summary>
        public System.Drawing.Color Color
        {
            get
            {
                // Alpha is carried over too, so the default Transparent key maps to a fully
                // transparent colour.
                return System.Drawing.Color.FromArgb(KeyColor.A, KeyColor.R, KeyColor.G, KeyColor.B);
            }
            set
            {
                KeyColor = System.Windows.Media.Color.FromArgb(value.A, value.R, value.G, value.B);
            }
        }

        public float Smoothing
        {
            get
            {
                return _smoothing;
            }
            set
            {
                _smoothing = value;
                NotifyPropertyChanged("Smoothing");
            }
        }

        public float Sensitivity
        {
            get 
            { 
                return _sensitivity; 
            }
            set 
            { 
                _sensitivity = value;
                NotifyPropertyChanged("Sensitivity");
            }
        }

        /// <summary>
        /// The Smoothing and Sensitivity setters do not apply these bounds; values outside 0.01 to
        /// 0.15 are stored as given.
        /// </summary>
        [JsonIgnore]
        public static float MaxSensitivity
        {
            get
            {
                return 0.15f;
            }
        }

        [JsonIgnore]
        public static float MaxSmoothing
        {
            get
            {
                return 0.15f;
            }
        }

        [JsonIgnore]
        public static float MinSensitivity
        {
            get
            {
                return 0.01f;
            }
        }

        [JsonIgnore]
        public static float MinSmoothing
        {
            get
            {
                return 0.01f;
            }
        
        }

        /// <summary>
        /// Defaults: transparent key colour, automatic mode, sensitivity 0.1, smoothing at its 0.01
        /// minimum and both flash options on.
        /// </summary>
        public GreenScreenSettings()
        {
            this.KeyColor = System.Windows.Media.Colors.Transparent;
            this.Auto = true;
            this.Sensitivity = 0.1f;
            this.Smoothing = MinSmoothing;
            this.UsingFlash = true;
            this.AdjustForFlash = true;
        }

        /// <summary>
        /// True only in manual mode, so freshly constructed settings, which start in Auto, are not
        /// valid.
        /// </summary>
        public bool IsValid()
        {
            if (Manual)
            {
                return true;
            }
            return false;
        }
    }
}
