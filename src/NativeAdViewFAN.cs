/*
 * Empty UI component that requires a CanvasRenderer and RectTransform.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(RectTransform))]
public class NativeAdViewFAN : MonoBehaviour
{
}
