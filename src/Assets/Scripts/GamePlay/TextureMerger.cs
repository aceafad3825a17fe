/*
 * Layers textures into one temporary render texture. The first ApplyTexture copies its texture and
 * fixes the size, and each later one is blitted over it through an Unlit/Transparent material.
 * Finish reads the result into a new mipmapped RGBA32 Texture2D and releases the buffer. Start
 * must run before a second ApplyTexture because it creates that material.
 */
using UnityEngine;

namespace Assets.Scripts.GamePlay
{
    class TextureMerger : MonoBehaviour
    {
        RenderTexture source;
        RenderTexture rt;
        Material mm;

        public void Start()
        {
            mm = new Material(Shader.Find("Unlit/Transparent"));
            mm.hideFlags = HideFlags.DontSave;
        }

        public void ApplyTexture(Texture2D texRef)
        {
            if (rt == null)
            {
                rt = RenderTexture.GetTemporary(texRef.width, texRef.height, 0);
                Graphics.Blit(texRef, rt);
            }
            else
            {
                Graphics.Blit(texRef, rt, mm, 0);
            }
        }

        public Texture2D Finish()
        {
            Texture2D tRet = null;

            if (rt != null)
            {
                tRet = new UnityEngine.Texture2D(
                Mathf.RoundToInt(rt.width),
                Mathf.RoundToInt(rt.height),
                TextureFormat.RGBA32, true);

                tRet.ReadPixels(
                    new Rect(0, 0, rt.width, rt.height), 0, 0, false);

                tRet.Apply();

                RenderTexture.ReleaseTemporary(rt);
            }

            Destroy(mm);

            return tRet;
        }

    }
}
