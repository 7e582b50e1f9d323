/*
 * Rules matching the Function delegate: each maps a container size and a content size to the size
 * the content should take.
 */
using UnityEngine;

/// Rules used to transform sprites/whatever in a container
public static class UIScale {
    public delegate Vector2 Function(Vector2 container, Vector2 size);
    public static Vector2 None(Vector2 container, Vector2 size) {
        return size;
    }
    public static Vector2 Fill(Vector2 container, Vector2 size) {
        return container;
    }
    public static Vector2 Uniform (Vector2 container, Vector2 size) {
        // Container (200, 100) and size (50, 50) give factor min(4, 2) = 2, so (100, 100);
        // UniformFill takes the max and gives (200, 200).
        return size*Mathf.Min(container.x/size.x, container.y/size.y);
    }
    public static Vector2 UniformFill(Vector2 container, Vector2 size) {
        return size * Mathf.Max(container.x/size.x, container.y/size.y);
    }
    public static Vector2 UniformOrNone(Vector2 container, Vector2 size) {
        // Capping the factor at 1 means content only shrinks; the FillOrNone variant only grows.
        return size * Mathf.Min(Mathf.Min(container.x/size.x, container.y/size.y), 1);
    }
    public static Vector2 UniformFillOrNone(Vector2 container, Vector2 size) {
        return size*Mathf.Max(Mathf.Max(container.x/size.x, container.y/size.y), 1);
    }
    public static Vector2 Restricted(Vector2 container, Vector2 size) {
        return Vector2.Min(size, container);
    }
}
