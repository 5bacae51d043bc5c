/*
 * Derives the registration status from the last stored subscription check. The status is
 * SubscriptionIsActive only when a stored result exists and reports the direct subscription as
 * active; otherwise, including when no check was stored, it is Demo.
 */
using Helpers.Enums;

namespace Helpers.Classes
{
    public class SubscriptionHelper
    {
        public static SubscriptionStatus GetRegistrationStatus()
        {
            SubscriptionStatus status = SubscriptionStatus.Demo;
            
            var lastValidateSubscriptionResult = AppSettings.Instance.LastValidateSubscriptionResult;
            if (lastValidateSubscriptionResult != null)
            {
                if (lastValidateSubscriptionResult.IsSubscriptionDirectActive)
                {
                    status = SubscriptionStatus.SubscriptionIsActive;
                }
            }

            return status;
        }
    }
}
