/*
 * Switches UI layout settings between landscape and portrait. Start records the screen size and
 * applies the layout once. Update compares the current size with the recorded one each frame and
 * reapplies only when width or height has changed. Landscape means width strictly greater than
 * height, so a square screen gets the portrait settings. Each of the three serialized references
 * is optional and skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Helpers
{
    class ScreenSizeResize : MonoBehaviour
    {
        [SerializeField]
        private CanvasScaler canvasScaler;
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private RectTransform rectTransformWidthOnly;
        /// <summary>
        /// Screen size from the last layout; resTmp holds the current size each frame for the
        /// comparison.
        /// </summary>
        private Vector2 res = new Vector2();
        [TooltipAttribute("how much smaller width for landscape mode")]
        [SerializeField]
        private float landscapeScalingFactor = 0.8f;
        private Vector2 resTmp = new Vector2();

        void Start()
        {
            res.x = Screen.width;
            res.y = Screen.height;

            RecalcRect();
        }

        void Update()
        {
            resTmp.x = Screen.width;
            resTmp.y = Screen.height;

            if (!res.Equals(resTmp))
            {
                res.x = resTmp.x;
                res.y = resTmp.y;
                RecalcRect();
            }
        }

        private void RecalcRect()
        {
            if (this.canvasScaler != null)
            {
                if (res.x > res.y)
                {
                    // CanvasScaler matches width at 0 and height at 1, so landscape leans toward
                    // height and portrait matches width only.
                    this.canvasScaler.matchWidthOrHeight = 0.6f;
                }
                else
                {
                    this.canvasScaler.matchWidthOrHeight = 0.0f;
                }
            }

            if (this.rectTransform != null)
            {
                if (res.x > res.y)
                {
                    // With the default factor of 0.8, the rect shrinks to 80% on both axes.
                    this.rectTransform.localScale = new Vector2(this.landscapeScalingFactor, this.landscapeScalingFactor);
                }
                else
                {
                    this.rectTransform.localScale = new Vector2(1.0f, 1.0f);
                }
            }

            if (this.rectTransformWidthOnly != null)
            {
                if (res.x > res.y)
                {
                    // Insets the rect 200 units from both the left and right edges; vertical
                    // offsets stay zero.
                    this.rectTransformWidthOnly.offsetMin = new Vector2(200, 0);
                    this.rectTransformWidthOnly.offsetMax = new Vector2(-200, 0);
                }
                else
                {
                    this.rectTransformWidthOnly.offsetMin = new Vector2(0, 0);
                    this.rectTransformWidthOnly.offsetMax = new Vector2(0, 0);
                }
            }
        }

    }

}
