// Stand-in for MoreMountains.NiceVibrations: no device vibrates; each pattern asked for is recorded for tests.
using System.Collections.Generic;

namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager
    {
        /// <summary>Every pattern passed to AndroidVibrate, oldest first (copies).</summary>
        public static readonly List<long[]> Patterns = new List<long[]>();
        public static int LastRepeat { get; private set; }

        public static long[] LastPattern => Patterns.Count > 0 ? Patterns[Patterns.Count - 1] : null;

        /// <summary>Durations in milliseconds, alternating pause and vibration; repeat -1 plays it once.</summary>
        public static void AndroidVibrate(long[] pattern, int repeat)
        {
            Patterns.Add(pattern == null ? new long[0] : (long[])pattern.Clone());
            LastRepeat = repeat;
        }
    }
}
