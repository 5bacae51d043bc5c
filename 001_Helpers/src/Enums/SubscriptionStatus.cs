/*
 * Subscription state; active is 99, leaving a gap after expired at 1.
 */
namespace Helpers.Enums;

public enum SubscriptionStatus
{
    Demo = 0,
    SubscriptionHasExpired = 1,
    SubscriptionIsActive = 99
}
