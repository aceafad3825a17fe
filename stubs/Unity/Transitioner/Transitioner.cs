// Stand-in for the Transitioner screen-transition asset: keeps whether the screen is covered; the cover is not drawn.
using UnityEngine;

public class Transitioner : MonoBehaviour
{
    static Transitioner s_Instance;

    /// <summary>The scene's transitioner, made on first use when the scene has none.</summary>
    public static Transitioner Instance
    {
        get
        {
            if (s_Instance == null) s_Instance = new GameObject("Transitioner").AddComponent<Transitioner>();
            return s_Instance;
        }
    }

    /// <summary>True between TransitionOut... and TransitionIn...</summary>
    public bool IsCovered { get; private set; }

    void Awake()
    {
        if (s_Instance == null) s_Instance = this;
    }

    public void TransitionOutWithoutChangingScene() => IsCovered = true;

    public void TransitionInWithoutChangingScene() => IsCovered = false;
}
