// Stand-in for UnityStandardAssets.ImageEffects camera filters: components that keep their settings and enabled state; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour { }

    public class BlurOptimized : PostEffectsBase
    {
        [Range(0.0f, 10.0f)] public float blurSize = 3.0f;
    }

    public class BloomOptimized : PostEffectsBase { }
    public class Grayscale : PostEffectsBase { }
    public class SepiaTone : PostEffectsBase { }
    public class ColorCorrectionCurves : PostEffectsBase { }
    public class VignetteAndChromaticAberration : PostEffectsBase { }
}
