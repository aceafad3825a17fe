// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode: UI drawing settings and alpha kept as values; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }

        /// <summary>Layout is not computed, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetAlpha(float alpha) { var c = m_Color; c.a = alpha; m_Color = c; }
    }
}
