/*
 * Scales sprites relative to the main camera's orthographic view, and alpha-composites two
 * equal-sized textures. Both resize methods reset the transform's scale to 1. They then take the
 * world view height as twice orthographicSize and derive the width from the screen's aspect ratio.
 * Example: size 5 gives height 10; on a 1080x1920 screen the width is 10/1920*1080 = 5.625. A 2x4
 * sprite stretched to fill then gets scale x 2.8125 and y 2.5.
 */
using UnityEngine;

public class GfxHelper : MonoBehaviour
{
    /// <summary>
    /// With keepAspect, both axes use the height ratio, so the sprite fills the view height, and
    /// its width may fall short of or spill past the screen.
    /// </summary>
    public static void ResizeSprite(SpriteRenderer sr, bool keepAspect = false)
    {

        Transform t = sr.transform;
        t.localScale = new Vector3(1, 1, 1);

        float width = sr.sprite.bounds.size.x;
        float height = sr.sprite.bounds.size.y;
        float worldScreenHeight = Camera.main.GetComponent<UnityEngine.Camera>().orthographicSize * 2;
        float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

        Vector3 newScale = new Vector3(1, 1, 1);

        if (keepAspect)
        {
            newScale.y = worldScreenHeight / height;
            newScale.x = newScale.y;
        }
        else
        {
            newScale.x = worldScreenWidth / width;
            newScale.y = worldScreenHeight / height;
        }
        t.localScale = newScale;
    }

    /// <summary>
    /// fScale is a fraction of the view width. With keepAspect, both axes follow the width ratio.
    /// Example: fScale 0.5, view width 5.625 and sprite width 2.25 give scale 1.25 on both axes.
    /// </summary>
    public static void ResizeSpriteScale(SpriteRenderer sr, float fScale, bool keepAspect = false)
    {

        Transform t = sr.transform;
        t.localScale = new Vector3(1, 1, 1);

        float width = sr.sprite.bounds.size.x;
        float height = sr.sprite.bounds.size.y;
        float worldScreenHeight = Camera.main.GetComponent<UnityEngine.Camera>().orthographicSize * 2;
        float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

        Vector3 newScale = new Vector3(1, 1, 1);

        if (keepAspect)
        {
            newScale.x = fScale * worldScreenWidth / width;
            newScale.y = newScale.x;
        }
        else
        {
            newScale.x = fScale * worldScreenWidth / width;
            newScale.y = fScale * worldScreenHeight / height;
        }

        t.localScale = newScale;

    }

    /// <summary>
    /// Draws aTop over aBottom pixel by pixel into a new texture and leaves both inputs unchanged.
    /// It throws if their sizes differ.
    /// </summary>
    public static Texture2D TextureAlphaBlend(Texture2D aBottom, Texture2D aTop)
    {
        if (aBottom.width != aTop.width || aBottom.height != aTop.height)
            throw new System.InvalidOperationException("AlphaBlend only works with two equal sized images");
        Color[] bottomPixels = aBottom.GetPixels();
        Color[] topPixels = aTop.GetPixels();
        var len = bottomPixels.Length;
        var resultPixels = new Color[len];
        for (var i = 0; i < len; i++)
        {
            Color bC = bottomPixels[i];
            Color tC = topPixels[i];
            float ta = tC.a;
            // The share of the bottom pixel that shows through the top.
            float t_ia = 1 - tC.a;
            // Result alpha = ta + (1 - ta) * ba. For example, top alpha 0.5 over an opaque bottom
            // gives 1. Colors are weighted by alpha, then divided by this result; a pixel clear in
            // both stays clear.
            float ba = ta + t_ia * bC.a;
            Color c = ba > 0 ? (tC * ta + bC * bC.a * t_ia) / ba : new Color(0, 0, 0, 0);
            c.a = ba;
            resultPixels[i] = c;
        }
        var result = new Texture2D(aTop.width, aTop.height);
        result.SetPixels(resultPixels);
        // Apply uploads the pixels set above to the GPU copy of the new texture.
        result.Apply();
        return result;
    }
}
