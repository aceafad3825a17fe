/*
 * Response shape whose payload holds the current Calendar entry, a list of entries, and two ints,
 * rewardVideo and timer.
 */
namespace CalendarResponse
{
    [System.Serializable]
    public class Payload
    {
        public Calendar current;
        public System.Collections.Generic.List<Calendar> calendar;
        public int rewardVideo;
        public int timer;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
