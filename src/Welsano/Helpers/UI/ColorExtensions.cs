namespace Welsano.Helpers.UI
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour a theme string names: "#RRGGBB" or "#RRGGBBAA", as Utils.Color parses it.
        /// </summary>
        public static UnityEngine.Color Color(this string hex)
        {
            return Utils.Color(hex);
        }
    }
}
