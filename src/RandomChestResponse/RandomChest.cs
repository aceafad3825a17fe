using System.Collections.Generic;

namespace RandomChestResponse.Timer
{
    /// <summary>
    /// Timer and Open both declare Payload and RootObject; only the namespace tells them apart.
    /// </summary>
    [System.Serializable]
    public class Payload
    {
        /// <summary>
        /// Seconds until the chest can be opened; 0 or less means now.
        /// </summary>
        public int timer;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}

namespace RandomChestResponse.Open
{
    /// <summary>
    /// One reward from the chest.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        /// <summary>
        /// Image URL of the reward.
        /// </summary>
        public string asset;
        public int value;
        public string type;
        public string energyType;
    }

    [System.Serializable]
    public class Payload
    {
        public int energy;
        public List<Item> items;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
