/*
 * Polls the screen size every frame and, when it changes, switches this object's scale and world
 * position between a landscape preset and a portrait preset. Start records the first size and
 * applies a preset at once.
 */
using UnityEngine;

namespace Assets.Scripts.GamePlay
{
    class GameSceneViewResizer : MonoBehaviour {
        Vector2 res;
        Vector3 landscapeScale = new Vector3(1.06f, 1.06f,1f);
        Vector3 landscapePosition = new Vector3(0f, 0.4f, 0f);
        Vector3 portraitScale = new Vector3(1f,1f, 1f);
        Vector3 portraitPosition = new Vector3(0f, 0f, 0f);

        Vector2 resTmp = new Vector2();

        void Start() {
            res.x = Screen.width;
            res.y = Screen.height;
            RecalcRect();
        }

        void Update() {
            resTmp.x = Screen.width;
            resTmp.y = Screen.height;

            if (!res.Equals(resTmp)) {
                res.x = resTmp.x;
                res.y = resTmp.y;
                RecalcRect();
            }
        }

        void RecalcRect() {
            // Only a width strictly greater than the height counts as landscape, so a square
            // screen gets the portrait preset.
            if (res.x > res.y) {
                transform.localScale = landscapeScale;
                transform.position = landscapePosition;
            } else {
                transform.localScale = portraitScale;
                transform.position = portraitPosition;
            }
        }
    }
}
