// Stand-in for UnityEngine.Font and TextAnchor: a named font asset and the text alignment values; no glyphs are made.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed class Font : Object
    {
        public Font() { }
    }
}
