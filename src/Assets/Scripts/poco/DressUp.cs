/*
 * Serializable data shapes for the dress-up and avatar shop responses, with one outer class per
 * response kind. Each outer class nests its own Payload and a RootObject that derives from
 * poco.BaseRootObject and adds a single payload field, so a response is read as RootObject, then
 * payload, then its lists. Nested types with the same name, such as Payload, Media and Body, are
 * told apart only by their outer class, which is why references spell out the outer name.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.poco
{
    /// <summary>
    /// The outer class is not itself serializable and only scopes the nested types; with no access
    /// modifier it is internal to the assembly.
    /// </summary>
    class DressUpAddItemAvatar
    {
        [Serializable]
        public class Payload
        {
            public string message;

            public List<int> dressup;

            public List<int> bodies;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpAddItemAvatar.Payload payload;
        }

        /// <summary>
        /// Carries the same bodies and dressup int lists that Payload returns.
        /// </summary>
        [Serializable]
        public class QueryParams
        {
            public List<int> bodies;

            public List<int> dressup;
        }
    }

    class DressUpBuyingItems
    {
        [Serializable]
        public class Payload
        {
            public string message;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpBuyingItems.Payload payload;
        }
    }

    class DressUpCategoriesAllShop
    {
        /// <summary>
        /// Body and Cloth have identical fields but stay separate types, so each list in Payload
        /// keeps its own element type.
        /// </summary>
        [Serializable]
        public class Body
        {
            public int id;

            public string name;

            public string icon;

            public string key;
        }

        [Serializable]
        public class Cloth
        {
            public int id;

            public string name;

            public string icon;

            public string key;
        }

        [Serializable]
        public class Payload
        {
            public List<DressUpCategoriesAllShop.Body> bodies;

            public List<DressUpCategoriesAllShop.Cloth> clothes;
        }

    

        [Serializable]
        public class Session
        {
            public bool promote;

            public bool dailyRewards;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpCategoriesAllShop.Payload payload;
        }
    }

    class DressUpCurrentAvatar
    {
        [Serializable]
        public class Media
        {
            public string image;

            public string icon;
        }

        [Serializable]
        public class Dressup
        {
            public int id;

            public int item_category_id;

            public int price;

            public DressUpCurrentAvatar.Media media;
        }

        [Serializable]
        public class Body
        {
            public int id;

            public int item_category_id;

            public int price;

            public DressUpCurrentAvatar.Media media;
        }

        [Serializable]
        public class Payload
        {

            public List<DressUpCurrentAvatar.Body> bodies;

            public List<DressUpCurrentAvatar.Dressup> dressup;

            /// <summary>
            /// ratio and bottom sit beside the item lists as single values for the whole payload,
            /// not per item.
            /// </summary>
            public float ratio;

            public float bottom;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpCurrentAvatar.Payload payload;
        }
    }

    /// <summary>
    /// This is the only outer class in the file declared public, so its nested types are the only
    /// ones reachable from outside the assembly.
    /// </summary>
    public class DressUpItemsAllShop
    {
        [Serializable]
        public class Media
        {
            public string icon;

            public string image;
        }

        [Serializable]
        public class Item
        {
            public int id;

            public bool is_sale;

            public int item_category_id;

            public int item_package_id;

            public DressUpItemsAllShop.Media media;

            public string name;

            /// <summary>
            /// The @ prefix lets the C# keyword new serve as a field name; the field's actual name
            /// is new, without the @.
            /// </summary>
            public bool @new;

            public bool owned;

            public int price;

            public int state;
        }

        [Serializable]
        public class Payload
        {
            public List<DressUpItemsAllShop.Item> items;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpItemsAllShop.Payload payload;
        }
    }

    class DressUpItemsAlreadyBought
    {
        [Serializable]
        public class Media
        {
            public string image;

            public string icon;
        }

        [Serializable]
        public class Dressing
        {
            public int id;

            public int item_category_id;

            public int price;

            public DressUpItemsAlreadyBought.Media media;
        }

        [Serializable]
        public class Payload
        {
            public List<DressUpItemsAlreadyBought.Dressing> dressing;
        }

        [Serializable]
        public class RootObject : global::poco.BaseRootObject
        {
            public DressUpItemsAlreadyBought.Payload payload;
        }
    }
}
