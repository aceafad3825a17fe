// Stand-in for UnityEngine.RectOffset: the four edge offsets (a layout group's padding).
namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset() { }

        public int left { get; set; }
        public int right { get; set; }
    }
}
