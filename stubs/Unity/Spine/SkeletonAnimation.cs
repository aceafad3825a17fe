// Stand-in for Spine.Unity.SkeletonAnimation and Spine.Skeleton: keeps the animation name, loop flag and skeleton tint alpha; draws nothing.
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        /// <summary>Tint alpha of the whole skeleton.</summary>
        public float a = 1f;
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        /// <summary>Whether the animation set through AnimationName loops.</summary>
        public bool loop;

        Skeleton m_Skeleton = new Skeleton();
        public Skeleton skeleton => m_Skeleton;

        /// <summary>The animation playing; setting it starts that animation.</summary>
        public string AnimationName { get; set; }
    }
}
