/*
 * Response shape for one promoted game: its payload wraps a Game with id, icon, name, excerpt, and
 * a Url holding android, ios and tracking strings.
 */
namespace GetGamePromoResponse
{
    [System.Serializable]
    public class Url
    {
        public string android;

        public string ios;

        public string tracking;
    }

    [System.Serializable]
    public class Game
    {
        public int id;

        public string icon;

        public string name;

        public string excerpt;

        public Url url;
    }

    [System.Serializable]
    public class Payload
    {
        public Game game;
    }

    [System.Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
