// Stand-in for UnityEngine.Renderer and SpriteRenderer: what would be drawn (sprite, colour, order, enabled) kept as values.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        /// <summary>This renderer's own material (made on first use, as the engine copies the shared one).</summary>
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find("Sprites/Default"));
                return m_Material;
            }
            set => m_Material = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }
}
