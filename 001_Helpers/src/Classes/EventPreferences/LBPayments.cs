/*
 * Holds payment settings for guest print and download purchases. RequestPaymentOn picks the screen
 * where payment is asked. The QR fields record whether a scan-to-pay code was placed and hold its
 * element markup.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBPayments
    {
        /// <summary>
        /// RequestPaymentOn holds one of these values. It is a plain int, so other numbers are not
        /// rejected.
        /// </summary>
        public const int RequestPaymentOnStartScreen = 0;
        public const int RequestPaymentOnSharingScreen = 1;

        /// <summary>
        /// Json.NET runs this constructor before filling properties. A price missing from the JSON
        /// therefore stays 5, and a present one replaces it.
        /// </summary>
        public LBPayments()
        {
            this.PrintProductPrice = 5;
            this.DownloadProductPrice = 5;
        }

        public bool ArePaymentsEnabled { get; set; }

        public bool IsTestModeEnabled { get; set; }

        public int RequestPaymentOn { get; set; }

        public bool IsPrintEnabled { get; set; }

        public bool IsDownloadEnabled { get; set; }

        public string PrintProductName { get; set; }

        public double PrintProductPrice { get; set; }

        public string DownloadProductName { get; set; }

        public double DownloadProductPrice { get; set; }

        public string CurrencyCode { get; set; }

        public bool HasQRCodeBeenPlacedOnSelectedScreen { get; set; }

        public string ScanToPayQRCodeElementOuterXml { get; set; }
    }
}
