/*
 * Carries the outcome of a subscription validation call. It covers API and credential status, plan
 * and storage, messaging and cloud tokens, direct-subscription and legacy-license state, add-on
 * subscriptions, and signed data. Most members are plain data. A few computed properties combine
 * flags: no previous license, no previous subscription, and active within quota. Setting
 * DradeZaApiToken also decodes its expiry, which HasDradeZaApiTokenExpired uses with a ten-minute
 * margin. The constructor sets a default upload rate of 20 per minute.
 */
using log4net;
using System;
using System.Reflection;
using System.Security.Cryptography;
using Helpers.Enums;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class ValidateSubscriptionResult
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool HasAPICallSucceeded { get; set; }
        public bool AreDradezaCredentialsValid { get; set; }

        public string MqttId { get; set; }
        public string MqttPassword { get; set; }

        public double StorageInGB { get; set; }
        public string PlanName { get; set; }

        public bool CognitoIsAuthenticationSuccessful { get; set; }

        public string CognitoAppSyncToken { get; set; }
        public string CognitoS3Token { get; set; }
        public string CognitoRefreshToken { get; set; }

        public int CognitoTokenExpirationInSeconds { get; set; }

        public string UserId { get; set; }

        public bool IsSuccess { get; set; }
        public bool IsSignatureValidForData { get; set; }

        public bool OldDeviceIdMigrated { get; set; }
        public bool HasOldDeviceIdMigratedField { get; set; }

        public bool ForceUpgrade { get; set; }

        // -------
        // Subscription direct fields
        public bool IsSubscriptionDirectActive { get; set; }

        /// <summary>
        /// Unix epoch time in milliseconds. Null means no expiry was reported.
        /// </summary>
        public long? SubscriptionDirectExpirationTSInUnixTimeMilliseconds { get; set; }
        public int SubscriptionDirectAllowedActivations { get; set; }

        public bool DoesNotHavePreviousLicense
        {
            get
            {
                // A recorded expiry date counts as a previous license even when the serial is no
                // longer active.
                return !IsLegacySerialActive && !LegacySerialExpirationDateTime.HasValue;
            }
        }

        public bool DoesNotHavePreviousSubscription
        {
            get
            {
                // A reported expiry timestamp counts as a previous subscription even when the
                // subscription is inactive.
                return !IsSubscriptionDirectActive && !SubscriptionDirectExpirationTSInUnixTimeMilliseconds.HasValue;
            }
        }

        public bool HasSubscriptionAndIsNotAboveQuota
        {
            get
            {
                // False when there is no active direct subscription, regardless of quota.
                return IsSubscriptionDirectActive && !IsAboveQuota;
            }
        }

        public int AllowedActivations { get; set; }

        public int Activations { get; set; }
        // End subscription direct fields
        // ----------

        public string UserIdAsLowercaseHex
        {
            get
            {
                // Reads the user id from the result stored in AppSettings, not from this instance.
                // A non-numeric id gives "". "X2" pads to at least two hex digits, so "255"
                // becomes "ff" and "10" becomes "0a".
                if (!int.TryParse(AppSettings.Instance.LastValidateSubscriptionResult.UserId, out int userIdInInt))
                    return "";

                return userIdInInt.ToString("X2").ToLower();
            }
        }

        public bool IsAboveQuota { get; set; }

        public string Message { get; set; }

        public string SubscriptionUrl { get; set; }

        // -- region License
        public bool IsLegacySerialActive { get; set; }

        public DateTime? LegacySerialExpirationDateTime { get; set; }
        // -- endregion

        public string Email { get; set; }

        public string Data { get; set; }
        public string Signature { get; set; }
        public bool HaveDataAndSignatureBeenSet { get; set; }

        public bool IsLamaBotSubscriptionActive { get; set; }        
        public long? LamaBotExpirationTSInUnixTimeMilliseconds { get; set; }
        
        public bool IsMessagingSubscriptionActive { get; set; }
        public bool IsMessagingSubscriptionExpired { get; set; }        
        public long? MessagingSubscriptionExpirationTSInUnixTimeMilliseconds { get; set; }
        public long? MessagingSubscriptionRenewalTSInUnixTimeMilliseconds { get; set; }
        
        private string _dradeZaApiToken;
        public string DradeZaApiToken
        {
            get => _dradeZaApiToken;
            set
            {
                try
                {
                    // The expiry is decoded before the token is stored. If decoding throws, the
                    // error is logged and the expiry is cleared, which HasDradeZaApiTokenExpired
                    // treats as expired. The token itself is kept either way.
                    DradeZaApiTokenExpirationDateTime = JsonWebToken.GetExpirationDateTimeFromJwt(value);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to get expiration datetime for API token", ex);
                    DradeZaApiTokenExpirationDateTime = null;
                }

                _dradeZaApiToken = value;
            }
        }

        public DateTime? DradeZaApiTokenExpirationDateTime { get; set; }

        public bool HasDradeZaApiTokenExpired()
        {
            // With no known expiry the token always counts as expired.
            if (!DradeZaApiTokenExpirationDateTime.HasValue)
            {
                return true;
            }
            else
            {
                // The token is treated as expired ten minutes early. For example, an expiry of
                // 12:00 reports expired from 11:50 onward, compared against local DateTime.Now.
                return DateTime.Now >= DradeZaApiTokenExpirationDateTime.Value.AddMinutes(-10);
            }
        }

        public int MaximumUploadsPerMinute { get; set; }

        public ValidateSubscriptionResult()
        {
            DradeZaApiTokenExpirationDateTime = null;
            // Default upload limit, used until a value is set from the response.
            MaximumUploadsPerMinute = 20;
        }
    }
}
