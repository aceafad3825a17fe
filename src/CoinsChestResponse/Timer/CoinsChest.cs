/*
 * Two coins chest response shapes: the Timer payload has only a timer, while the Open payload adds
 * reward and coins beside its timer.
 */
namespace CoinsChestResponse.Timer
{
    [System.Serializable]
    public class Payload
    {
        public int timer;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}

namespace CoinsChestResponse.Open
{
    [System.Serializable]
    public class Payload
    {
        public int reward;
        public int timer;
        public int coins;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
