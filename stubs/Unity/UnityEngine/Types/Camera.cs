// Stand-in for UnityEngine.Camera: projection settings and screen/world conversion; rendering draws nothing.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// The enabled camera tagged "MainCamera". A loaded scene always holds one; when none exists yet a
        /// "Main Camera" object (orthographic, size 5, at z = -10) is made, as the scene would hold it.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cam = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
                if (cam != null) return cam;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                go.transform.position = new Vector3(0f, 0f, -10f);
                return go.AddComponent<Camera>();
            }
        }

        /// <summary>Nothing is drawn: the target (if any) is cleared to the background colour.</summary>
        public void Render()
        {
            if (targetTexture == null) return;
            targetTexture.Create();
            Color32 bg = backgroundColor;
            var px = targetTexture.Pixels;
            for (int i = 0; i < px.Length; i++) px[i] = bg;
        }

        // Half the visible height and width at distance z in front of the camera.
        Vector2 HalfExtents(float z)
        {
            float halfH = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfH * aspect, halfH);
        }

        /// <summary>Screen pixels (z = distance in front of the camera) to world space.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            float nx = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
            float ny = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
            var local = new Vector3(nx * half.x, ny * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>World space to screen pixels, z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents(local.z);
            float nx = half.x != 0f ? local.x / half.x : 0f;
            float ny = half.y != 0f ? local.y / half.y : 0f;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }
    }
}
