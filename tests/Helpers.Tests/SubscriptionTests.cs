using System;
using System.Text;
using Helpers.Classes;
using Helpers.Enums;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Subscription status as the app reads it (never activated here) and JWT expiry, both through
    /// JsonWebToken and through the API token a subscription check stores.
    /// </summary>
    public class SubscriptionTests
    {
        private static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>A JWT-shaped token: header.payload.signature, each base64url without padding.</summary>
        private static string Token(string payloadJson) =>
            Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(payloadJson) + "." + Base64Url("signature");

        // The subject encodes with a '-' and the payload needs padding, so base64url decoding is exercised.
        private static string TokenExpiringIn(TimeSpan fromNow) =>
            Token("{\"sub\":\"user-?>?\",\"exp\":" + DateTimeOffset.UtcNow.Add(fromNow).ToUnixTimeSeconds() + "}");

        [Fact]
        public void StatusIsDemoWithoutAStoredResultAndForAnInactiveOne()
        {
            var settings = AppSettings.Instance;
            var saved = settings.LastValidateSubscriptionResult;
            try
            {
                settings.LastValidateSubscriptionResult = null;
                Assert.Equal(SubscriptionStatus.Demo, SubscriptionHelper.GetRegistrationStatus());

                // A successful check that found no active subscription.
                var inactive = new ValidateSubscriptionResult { IsSuccess = true, HasAPICallSucceeded = true, IsSubscriptionDirectActive = false };
                settings.LastValidateSubscriptionResult = inactive;
                Assert.Equal(SubscriptionStatus.Demo, SubscriptionHelper.GetRegistrationStatus());
                Assert.Null(settings.LastDateTimeWithActiveSubscriptionResult);
                Assert.False(inactive.HasSubscriptionAndIsNotAboveQuota);
                Assert.True(inactive.DoesNotHavePreviousSubscription);

                // An expiry timestamp means one was held before.
                inactive.SubscriptionDirectExpirationTSInUnixTimeMilliseconds = 1_600_000_000_000;
                Assert.False(inactive.DoesNotHavePreviousSubscription);
                Assert.Equal(SubscriptionStatus.Demo, SubscriptionHelper.GetRegistrationStatus());
            }
            finally
            {
                settings.LastValidateSubscriptionResult = saved;
            }
        }

        [Theory]
        [InlineData(11, false)]    // just outside the 10-minute renewal margin
        [InlineData(9, true)]      // inside the margin counts as expired
        public void TokenExpiryIsReadFromTheExpClaimWithATenMinuteMargin(int minutesLeft, bool expired)
        {
            var token = TokenExpiringIn(TimeSpan.FromMinutes(minutesLeft));

            var jwt = new JsonWebToken(token);
            Assert.Equal(expired, jwt.HasExpired);
            Assert.Equal(token, jwt.Token);
            var expected = DateTime.Now.AddMinutes(minutesLeft);
            Assert.InRange(jwt.ExpirationDateTime.Value, expected.AddSeconds(-5), expected.AddSeconds(5));

            // The token a subscription check stores derives the same expiry.
            var result = new ValidateSubscriptionResult { DradeZaApiToken = token };
            Assert.Equal(jwt.ExpirationDateTime, result.DradeZaApiTokenExpirationDateTime);
            Assert.Equal(expired, result.HasDradeZaApiTokenExpired());
        }

        [Theory]
        [InlineData("no-dots-at-all")]
        [InlineData("only.two")]
        [InlineData("header.!!not-base64!!.sig")]
        [InlineData("header.bm90IGpzb24.sig")]   // payload "not json"
        public void MalformedTokenHasNoExpiryAndCountsAsExpired(string token)
        {
            var jwt = new JsonWebToken(token);
            Assert.Null(jwt.Token);
            Assert.Null(jwt.ExpirationDateTime);
            Assert.True(jwt.HasExpired);

            var result = new ValidateSubscriptionResult { DradeZaApiToken = token };
            Assert.Equal(token, result.DradeZaApiToken);
            Assert.Null(result.DradeZaApiTokenExpirationDateTime);
            Assert.True(result.HasDradeZaApiTokenExpired());
        }

        [Fact]
        public void TokenWithoutExpClaimIsExpired()
        {
            var jwt = new JsonWebToken(Token("{\"sub\":\"someone\"}"));
            Assert.True(jwt.HasExpired);
            Assert.True(new JsonWebToken(null).HasExpired);
        }
    }
}
