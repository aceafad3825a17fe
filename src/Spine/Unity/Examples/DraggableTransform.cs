/*
 * Moves this object with the mouse while it is dragged: Update records the world-space mouse
 * movement since the last frame, and OnMouseDrag applies it.
 */
using UnityEngine;

namespace Spine.Unity.Examples {
	public class DraggableTransform : MonoBehaviour {
		Vector2 mousePreviousWorld;
		Vector2 mouseDeltaWorld;
		Camera mainCamera;

		void Start () {
			mainCamera = Camera.main;
		}

		void Update () {
			Vector2 mouse = Input.mousePosition;
			// The depth is minus the camera's z, so a camera at z = -10 samples points 10 units in
			// front of it.
			Vector2 mouseWorld = mainCamera.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, -mainCamera.transform.position.z));

			mouseDeltaWorld = mouseWorld - mousePreviousWorld;

			mousePreviousWorld = mouseWorld;
		}

		void OnMouseDrag () {
			transform.Translate(mouseDeltaWorld);
		}
    }
}
