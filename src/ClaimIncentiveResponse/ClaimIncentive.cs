/*
 * Response whose payload carries a single int reward.
 */
namespace ClaimIncentiveResponse
{
    [System.Serializable]
    public class Payload
    {
        public int reward;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
