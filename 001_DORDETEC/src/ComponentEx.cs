/*
 * Component extension helpers. One returns an existing component or adds a new one. The other
 * searches this object, then each ancestor in turn, and returns the nearest match or null.
 */
using UnityEngine;

public static class ComponentEx
{
    public static T RequireComponent<T>(this Component parent)
        where T : Component
    {
        var av = parent.GetComponent<T>();
        if(av==null)
            av = parent.gameObject.AddComponent<T>();
        return av;
    }

    public static T GetComponentInParents<T>(this Component behaviour)
        where T : Component
    {
        for (var tr = behaviour.transform; tr != null; tr = tr.parent)
        {
            var com = tr.GetComponent<T>();
            if (com != null)
                return com;
        }
        return null;
    }
}
