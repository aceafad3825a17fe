// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: colour, material and the renderer's alpha kept as values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        /// <summary>The material set, else the shared default UI material.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }

        public static Material defaultGraphicMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The CanvasRenderer on this object (added when missing, as the engine requires one).</summary>
        public CanvasRenderer canvasRenderer
        {
            get
            {
                var cr = gameObject.GetComponents<CanvasRenderer>();
                return cr.Length > 0 ? cr[0] : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>Sets the renderer's alpha at once: nothing is drawn, so no fade is shown.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
