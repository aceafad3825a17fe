/*
 * Models a reply that maps asset tokens to urls, grouped by npc id and by place id. Item and Item2
 * have identical fields but are distinct types, so a list of one cannot hold the other.
 */
using System;
using System.Collections.Generic;


namespace GetChapterAssetsResponse
{
    [Serializable]
    public class Item
    {
        public string token;
        public string url;
    }

    [Serializable]
    public class Npc
    {
        public int id;
        public List<Item> items;
    }

    [Serializable]
    public class Item2
    {
        public string token;
        public string url;
    }

    [Serializable]
    public class Place
    {
        public int id;
        public List<Item2> items;
    }

    [Serializable]
    public class Payload
    {
        public List<Npc> npcs;
        public List<Place> places;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
