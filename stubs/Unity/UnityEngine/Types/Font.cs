// Stand-in for UnityEngine.Font and TextAnchor: a named font asset and the text alignment values; no glyphs are made.
namespace UnityEngine
{

    public sealed class Font : Object
    {
        public Font() { }
    }
}
