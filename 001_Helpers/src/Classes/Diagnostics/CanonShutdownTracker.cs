/*
 * Keeps the UTC time of the latest shutdown stamp in shared static state and reports how long ago
 * it was, or null before any stamp.
 */
using System;

namespace Helpers.Classes.Diagnostics;
public static class CanonShutdownTracker
{
    public static DateTime? LastShutdownUtc { get; private set; }

    public static void StampShutdownNow()
    {
        LastShutdownUtc = DateTime.UtcNow;
    }

    public static TimeSpan? TimeSinceLastShutdown()
    {
        if (LastShutdownUtc is { } last)
            return DateTime.UtcNow - last;
        return null;
    }
}
