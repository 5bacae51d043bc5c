/*
 * Wraps a JWT string and reads its expiry from the exp claim in the payload. The constructor keeps
 * the token only when an expiry could be read, and HasExpired treats tokens as expired ten minutes
 * early.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace Helpers.Classes
{
    public class JsonWebToken
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Token { get; private set; }

        public DateTime? ExpirationDateTime { get; private set; }

        public bool HasExpired
        {
            get
            {
                if (this.ExpirationDateTime.HasValue)
                {
                    // Counts as expired from ten minutes before exp, e.g. a token expiring at
                    // 12:00 reports expired from 11:50; having no expiry at all also counts as
                    // expired.
                    return DateTime.Now >= this.ExpirationDateTime.Value.AddMinutes(-10);
                }
                else
                {
                    return true;
                }
            }
        }

        public JsonWebToken(string token)
        {
            try
            {
                this.ExpirationDateTime = GetExpirationDateTimeFromJwt(token);

                if (this.ExpirationDateTime.HasValue)
                {
                    this.Token = token;
                }
                else
                {
                    this.Token = null;
                }
            }
            catch (Exception ex)
            {
                // Any parse failure, including a null or malformed token, clears both Token and
                // ExpirationDateTime.
                _log.Error("Failed to get expiration datetime for token", ex);

                this.Token = null;
                this.ExpirationDateTime = null;
            }
        }

        public static DateTime? GetExpirationDateTimeFromJwt(string token)
        {
            if (!token.Contains("."))
            {
                return null;
            }

            string[] tokenParts = token.Split('.');
            // A JWT has exactly three dot-separated parts; the payload is the second.
            if (tokenParts.Length != 3)
            {
                return null;
            }

            string base64 = tokenParts[1];

            // Decode from url format to general base64 string
            base64 = base64.Replace('-', '+').Replace('_', '/');

            // Add padding
            int missingPaddingSize = (3 - (base64.Length + 3) % 4);
            // Pads the base64 text to a multiple of four: a 10-character payload gives 3 - 13 % 4
            // = 2, so "==" is appended.
            string padding = string.Empty;
            if (missingPaddingSize > 0)
            {
                padding = new string('=', missingPaddingSize);
            }
            string padded = base64 + padding;

            // Decode from base64
            byte[] contentBytes = Convert.FromBase64String(padded);

            // Decode from bytes to UTF-8
            string contentString = System.Text.Encoding.UTF8.GetString(contentBytes);

            // Parse JSON
            JsonWebTokenExp payload = JsonConvert.DeserializeObject<JsonWebTokenExp>(contentString);

            // Get expiration date time from Unix time
            DateTimeOffset expirationDateTime = DateTimeOffset.FromUnixTimeSeconds(payload.ExpirationInUnixTimeSeconds);

            // A payload without exp deserializes to 0, the Unix epoch, so the token reads as long
            // expired; local time matches the DateTime.Now comparison in HasExpired.
            return expirationDateTime.LocalDateTime;
        }
    }

    /// <summary>
    /// Minimal payload shape, used only to read the exp claim.
    /// </summary>
    public class JsonWebTokenExp
    {
        [JsonProperty("exp")]
        public long ExpirationInUnixTimeSeconds { get; set; }
    }
}
