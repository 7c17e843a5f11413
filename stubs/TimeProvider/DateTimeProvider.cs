// Stand-in for the outside TimeProvider library, which this repository does not hold: only the
// two clocks that MatchLogic reads, each the machine's real UTC clock.
using System;

namespace TimeProvider.source
{
    public static class DateTimeProvider
    {
        public static DateTime UtcNowTimeTraveled => DateTime.UtcNow;

        public static DateTime UtcNowDeviceTime => DateTime.UtcNow;
    }
}
