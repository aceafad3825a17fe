// Stand-in for UnityEngine.Renderer and SpriteRenderer: what would be drawn (sprite, colour, order, enabled) kept as values.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get; set; } = Color.white;
    }
}
