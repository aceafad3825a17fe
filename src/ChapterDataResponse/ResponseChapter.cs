/*
 * Describes a next chapter: ids, text, timestamps kept as strings, a Prices pair, state flags, and
 * a Locked pair of bool conditions.
 */
namespace ChapterDataResponse
{
    [System.Serializable]
    public class Prices
    {
        public int restart;

        public int @default;
    }

    [System.Serializable]
    public class Locked
    {
        public bool price;

        public bool parent;
    }

    [System.Serializable]
    public class NextChapter
    {
        public int id;

        public int chapter_parent_id;

        /// <summary>
        /// Fields typed object have no fixed compile-time shape and must be cast before use.
        /// </summary>
        public object chapter_group_id;

        public string title;

        public string slug;

        public string description;

        public string media;

        public object data;

        public int ordering;

        public int state;

        public object free_until_at;

        public object opened_at;

        public object closed_at;

        public string created_at;

        public string updated_at;

        public Prices prices;

        public bool can_continue;

        public bool can_restart;

        public bool completed;

        public bool unlocked;

        public bool failed;

        public bool show_history;

        public bool show_options;

        public Locked locked;
    }
}
