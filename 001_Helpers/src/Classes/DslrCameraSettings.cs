/*
 * Holds one camera's device name and exposure settings as strings, raising a change notification
 * through the base class on every set. CompareTo tells only whether two instances carry the same
 * exposure settings; it gives no ordering.
 */
using System;
using System.Windows;

namespace Helpers.Classes
{
    public class DslrCameraSettings : BaseClass, IComparable
    {
        #region private variables

        private string _deviceName;
        private string _shutterSpeed;
        private string _aperture;
        private string _isoNumber;
        private string _whiteBalance;
        private string _colorTemperature;

        #endregion

        #region public variables

        public string DeviceName
        {
            get { return _deviceName; }
            // Every setter raises the notification even when the new value equals the old one.
            set { _deviceName = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string ShutterSpeed
        {
            get { return _shutterSpeed; }
            set { _shutterSpeed = value; NotifyPropertyChanged("ShutterSpeed"); }
        }

        public string Aperture
        {
            get { return _aperture; }
            set { _aperture = value; NotifyPropertyChanged("Aperture"); }
        }

        public string IsoNumber
        {
            get { return _isoNumber; }
            set { _isoNumber = value; NotifyPropertyChanged("IsoNumber"); }
        }

        public string WhiteBalance
        {
            get { return _whiteBalance; }
            set { _whiteBalance = value; NotifyPropertyChanged("WhiteBalance"); }
        }

        public string ColorTemperature
        {
            get { return _colorTemperature; }
            set { _colorTemperature = value; NotifyPropertyChanged("ColorTemperature"); }
        }

        #endregion

        #region constructor

        public DslrCameraSettings()
            : base()
        { }

        #endregion

        #region interface implementaton

        /// <summary>
        /// Returns 0 only when obj is a DslrCameraSettings whose shutter speed, aperture, ISO,
        /// white balance and colour temperature all equal this one's by string comparison;
        /// DeviceName is ignored, so the same settings on two cameras give 0. Null, another type or
        /// any differing setting gives 1, and -1 is never returned.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                DslrCameraSettings otherDslrCameraSettings = obj as DslrCameraSettings;
                if (otherDslrCameraSettings != null)
                    return ((this.ShutterSpeed != otherDslrCameraSettings.ShutterSpeed)
                        || (this.Aperture != otherDslrCameraSettings.Aperture)
                        || (this.IsoNumber != otherDslrCameraSettings.IsoNumber)
                        || (this.WhiteBalance != otherDslrCameraSettings.WhiteBalance)
                        || (this.ColorTemperature != otherDslrCameraSettings.ColorTemperature))
                        ? 1 : 0;
            }
            return 1;
        }

        #endregion
    }
}
