using System;

namespace InAppPurchaseResponse
{
    /// <summary>
    /// Reply to a purchase receipt. duplicate is set when the receipt was already credited, and
    /// then nothing new is granted.
    /// </summary>
    [Serializable]
    public class Payload
    {

        public bool duplicate;
        public Purchase purchase;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {

        public Payload payload;
    }
}
