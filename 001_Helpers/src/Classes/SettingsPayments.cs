/*
 * Holds the payment options as a bindable settings object: each setter stores its value and then
 * raises NotifyPropertyChanged. ArePaymentsSuccessfullyConfiguredAndEnabled is derived from two
 * flags, and the setters of both flags also raise its notification. OnboardingUrl,
 * ArePaymentsSuccessfullyConfigured and IsStripeAccountSetupRequired carry JsonIgnore, so Json.NET
 * leaves them out when the settings are serialized. The constructor sets both product prices to
 * 5.00.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Xml.XPath;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class SettingsPayments : BaseFieldClass
    {
        private bool _arePaymentsEnabled;
        private bool _isTestModeEnabled;
        private bool _arePaymentsSuccessfullyConfigured;
        private bool _isStripeAccountSetupRequired;

        /// <summary>
        /// These are the allowed values for RequestPaymentOn. The setter does not check that a
        /// value is one of them.
        /// </summary>
        public const int RequestPaymentOnStartScreen = 0;
        public const int RequestPaymentOnSharingScreen = 1;
        private int _requestPaymentOn;
        private bool _isPrintEnabled;
        private bool _isDownloadEnabled;
        private string _printProductName;
        /// <summary>
        /// Prices are doubles stored without rounding or a range check; a value such as 4.999 stays
        /// as given.
        /// </summary>
        private double _printProductPrice;
        private string _downloadProductName;
        private double _downloadProductPrice;
        /// <summary>
        /// Stored as given, with no format check here.
        /// </summary>
        private string _currencyCode;
        private bool _hasQRCodeBeenPlacedOnSelectedScreen;

        public bool ArePaymentsEnabled
        {
            get { return _arePaymentsEnabled; }
            set
            {
                _arePaymentsEnabled = value;
                NotifyPropertyChanged("ArePaymentsEnabled");
                // The derived property has no setter, so each of its two inputs must also raise
                // its notification.
                NotifyPropertyChanged("ArePaymentsSuccessfullyConfiguredAndEnabled");
            }
        }

        public bool IsTestModeEnabled
        {
            get { return _isTestModeEnabled; }
            set
            {
                _isTestModeEnabled = value;
                NotifyPropertyChanged("IsTestModeEnabled");
            }
        }

        [JsonIgnore]
        public string OnboardingUrl { get; set; }

        [JsonIgnore]
        public bool ArePaymentsSuccessfullyConfigured
        {
            get { return _arePaymentsSuccessfullyConfigured; }
            set
            {
                _arePaymentsSuccessfullyConfigured = value;
                NotifyPropertyChanged("ArePaymentsSuccessfullyConfigured");
                NotifyPropertyChanged("ArePaymentsSuccessfullyConfiguredAndEnabled");
            }
        }

        /// <summary>
        /// True only when both flags are true. For example, payments that are configured but
        /// disabled give false.
        /// </summary>
        public bool ArePaymentsSuccessfullyConfiguredAndEnabled { get { return ArePaymentsSuccessfullyConfigured && ArePaymentsEnabled; } }

        [JsonIgnore]
        public bool IsStripeAccountSetupRequired
        {
            get { return _isStripeAccountSetupRequired; }
            set
            {
                _isStripeAccountSetupRequired = value;
                NotifyPropertyChanged("IsStripeAccountSetupRequired");
            }
        }

        /// <summary>
        /// 0 - on start screen
        /// 1 - on sharing screen
        /// </summary>
        public int RequestPaymentOn
        {
            get { return _requestPaymentOn; }
            set
            {
                _requestPaymentOn = value;
                NotifyPropertyChanged("RequestPaymentOn");
            }
        }

        public bool IsPrintEnabled
        {
            get { return _isPrintEnabled; }
            set
            {
                _isPrintEnabled = value;
                NotifyPropertyChanged("IsPrintEnabled");
            }
        }

        public bool IsDownloadEnabled
        {
            get { return _isDownloadEnabled; }
            set
            {
                _isDownloadEnabled = value;
                NotifyPropertyChanged("IsDownloadEnabled");
            }
        }

        public string PrintProductName
        {
            get { return _printProductName; }
            set
            {
                _printProductName = value;
                NotifyPropertyChanged("PrintProductName");
            }
        }

        public double PrintProductPrice
        {
            get { return _printProductPrice; }
            set
            {
                _printProductPrice = value;
                NotifyPropertyChanged("PrintProductPrice");
            }
        }

        public string DownloadProductName
        {
            get { return _downloadProductName; }
            set
            {
                _downloadProductName = value;
                NotifyPropertyChanged("DownloadProductName");
            }
        }

        public double DownloadProductPrice
        {
            get { return _downloadProductPrice; }
            set
            {
                _downloadProductPrice = value;
                NotifyPropertyChanged("DownloadProductPrice");
            }
        }

        public string CurrencyCode
        {
            get { return _currencyCode; }
            set
            {
                _currencyCode = value;
                NotifyPropertyChanged("CurrencyCode");
            }
        }

        public bool HasQRCodeBeenPlacedOnSelectedScreen
        {
            get { return _hasQRCodeBeenPlacedOnSelectedScreen; }
            set
            {
                _hasQRCodeBeenPlacedOnSelectedScreen = value;
                NotifyPropertyChanged("HasQRCodeBeenPlacedOnSelectedScreen");
            }
        }

        /// <summary>
        /// Auto-property: replacing the stored XML raises no change notification.
        /// </summary>
        public string ScanToPayQRCodeElementOuterXml { get; set; }

        public SettingsPayments()
        {
            // The prices are set through their properties, so notifications are raised during
            // construction. The other fields keep their defaults: false, null, and 0 for
            // RequestPaymentOn, which means the start screen.
            PrintProductPrice = 5.00;
            DownloadProductPrice = 5.00;
        }
    }
}
