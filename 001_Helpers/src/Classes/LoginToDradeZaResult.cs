using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace Helpers.Classes
{
	/// <summary>
	/// A login result that comes from attempting to get a Dradeza token. Used during a UI session.
	/// </summary>
	public class LoginToDradeZaResult
	{
		private string _dradeZaToken;

		/// <summary>
		/// Gets or sets a value indicating whether this instance has API call succeeded.
		/// </summary>
		public bool HasAPICallSucceeded { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is successful.
		/// </summary>
		public bool IsSuccess { get; set; }

		/// <summary>
		/// Gets or sets the user identifier.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// Gets or sets the firebase custom token. v8.0
		/// </summary>
		/// <value>The firebase custom token.</value>
		public JsonWebToken FirebaseCustomToken { get; set; }

		/// <summary>
		/// Gets or sets the dradeza token.
		/// This property also gets or sets the token expiration date which should be set to the correct value.
		/// </summary>
		public string DradeZaToken
		{
			get
			{
				return _dradeZaToken;
			}

			set
			{
				try
				{
					// The expiry is derived from the token on every assignment. If the token
					// cannot be parsed, including null, the expiry becomes null, and
					// HasDradeZaTokenExpired then reports the token as expired.
					TokenExpirationDateTime = JsonWebToken.GetExpirationDateTimeFromJwt(value);
				}
				catch (Exception exc)
				{
					_log.Error("Failed to get expiration datetime for token", exc);
					TokenExpirationDateTime = null;
				}

				// The token is stored even when its expiry could not be read. Callers must go
				// through GetUsableTokenOrNull to avoid using it.
				_dradeZaToken = value;
			}
		}

		/// <summary>
		/// Gets or sets the message. Useful for error conditions.
		/// </summary>
		public string Message { get; set; }
		public DateTime? TokenExpirationDateTime { get; set; }

		#region Local methods

		/// <summary>
		/// Returns True if the DradeZaToken has expired regardless of the reason or False if not expired.
		/// Expired means the token will expire within 10 minutes of running this method.
		/// </summary>
		/// <returns><c>True</c> if the token has expired or False if not expired.</returns>
		public bool HasDradeZaTokenExpired()
		{
			// The login result might not be setup, or it might not have a token set
			if (TokenExpirationDateTime == null)
			{
				return true;
			}

			// A 10-minute safety margin applies. A token expiring at 12:00 counts as expired from
			// 11:50 onward, using local time.
			DateTime tenMinutesBeforeExpirationDateTime = TokenExpirationDateTime.Value.AddMinutes(-10);
			bool hasTokenExpired = (DateTime.Now >= tenMinutesBeforeExpirationDateTime);
			return hasTokenExpired;
		}

		/// <summary>
		/// Gets the usable DradeZa token to use or send it to a Relay Server Method.
		/// </summary>
		/// <returns>A usable token or null is no token is currently usable.</returns>
		public string GetUsableTokenOrNull()
		{
			// If success, not expired, and has a token string in the object, 
			// returns it as it should work with the relay server.
			string usableToken = null;
			// All three checks must pass before the token is returned. A successful login with an
			// unparseable token still yields null.
			if (IsSuccess && (HasDradeZaTokenExpired() == false) && !string.IsNullOrEmpty(DradeZaToken))
			{
				usableToken = DradeZaToken;
			}

			return usableToken;
		}
		#endregion

		/// <summary>
		/// The logger is static and is used by the DradeZaToken setter.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
