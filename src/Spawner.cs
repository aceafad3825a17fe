using UnityEngine;

/// <summary>
/// Creates list rows and other UI pieces from the prefabs under Resources, by prefab name.
/// </summary>
public static class Spawner
{
    /// <summary>
    /// A new instance of Resources/&lt;prefabName&gt;, named after the prefab; null when no such
    /// prefab exists.
    /// </summary>
    public static GameObject Spawn(string prefabName)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Spawner: no prefab named " + prefabName + " in Resources");
            return null;
        }

        GameObject go = Object.Instantiate(prefab);
        go.name = prefabName;
        return go;
    }

    /// <summary>
    /// Removes a spawned object; it goes away at the end of the frame.
    /// </summary>
    public static void Destroy(GameObject go)
    {
        if (go != null)
        {
            Object.Destroy(go);
        }
    }
}
