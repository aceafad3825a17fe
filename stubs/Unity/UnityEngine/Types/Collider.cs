// Stand-in for UnityEngine.Collider and BoxCollider: the shape's values are kept; there is no physics.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }
}
