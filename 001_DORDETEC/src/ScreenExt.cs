/*
 * Scoped scaling for immediate-mode GUI. The constructor scales GUI.matrix, records the screen
 * size in scaled units and makes itself Current, and Dispose restores the previous matrix and
 * Current. Each scope remembers the one it replaced, so scopes nest like a stack and must be
 * disposed in reverse order, as using blocks do. The static size properties read Current's bounds,
 * or raw screen pixels when no scope is open.
 */
using UnityEngine;
using System;

public class ScreenExt: IDisposable {
    public static ScreenExt Current;

    public readonly Rect OriginalBounds;
    public readonly float Scale;
    Rect bounds;
    Matrix4x4 oldGUIMat;
    ScreenExt oldScreen;
    public ScreenExt(float scale)
    {
        Scale = scale;
        oldGUIMat = GUI.matrix;
        GUIUtility.ScaleAroundPivot(Vector2.one * Scale, Vector2.zero);
        // Bounds are the screen in scaled units: at scale 2 a 1600 x 960 screen becomes 800 x 480.
        OriginalBounds = bounds = new Rect(0f, 0f, Screen.width/scale, Screen.height/scale);
        
        oldScreen = Current;
        Current = this;
    }
    public static Rect Bounds {
        get {
            return Current != null ? Current.bounds : new Rect(0, 0, Screen.width, Screen.height);
        }
    }
    public static float OffsetX {
        get {
            return Current != null ? Current.bounds.x : 0f;
        }
    }
    public static float OffsetY {
        get {
            return Current != null ? Current.bounds.y : 0f;
        }
    }
    public static float Width {
        get {
            return Current != null ? Current.bounds.width : Screen.width;
        }
    }
    public static float Height {
        get {
            return Current != null ? Current.bounds.height : Screen.height;
        }
    }
    public static float width {
        get {
            return Current != null ? Current.bounds.width : Screen.width;
        }
    }
    public static float height {
        get {
            return Current != null ? Current.bounds.height : Screen.height;
        }
    }
    public static Vector2 Size {
        get {
            return Current != null ? new Vector2(Current.bounds.width, Current.bounds.height) : new Vector2(Screen.width, Screen.height);
        }
    }
    public void Dispose()
    {
        GUI.matrix = oldGUIMat;
        Current = oldScreen;
    }
    public void Inset(float left, float top, float right, float bottom)
    {
        // Only bounds changes; OriginalBounds stays the full scaled screen, which the coordinate
        // conversions rely on.
        bounds = bounds.Inset(left, top, right, bottom);
    }

    public Vector2 ScreenToScaled(Vector2 screenPos) {
        return screenPos / Scale;
    }

    public Vector2 ScreenToGUI(Vector2 vec) {
        vec = ScreenToScaled(vec);
        // Input positions start at the bottom left and GUI positions at the top left, hence the
        // flip: at scale 2 on a 960-high screen, mouse (100, 200) gives (50, 379).
        return new Vector2(vec.x, OriginalBounds.height-vec.y-1);
    }

    public Vector2 ScaledToScreen(Vector2 scaled) {
        return scaled * Scale;
    }

    internal Vector2 GUIToScreen(Vector2 vec) {
        vec.y = OriginalBounds.height-vec.y-1;
        vec = ScaledToScreen(vec);
        return new Vector2(vec.x, vec.y);
    }

    public Vector2 mousePosition {
        get {
            return ScreenToScaled(Input.mousePosition);
        }
    }
    public Vector2 guiMouse {
        get {
            return ScreenToGUI(Input.mousePosition);
        }
    }

    public static float DPI {
        get {
            var dpi = Screen.dpi;
            // When the platform reports 0, a value is estimated from the screen size.
            return dpi == 0 ? (float)Math.Min(Screen.height/2.5f, Screen.width/4.5f) : dpi;
        }
    }
    public static float ScreenScale {
        get {
            // Scale relative to an 800 x 480 reference: a 1600 x 960 screen gives min(2, 2) = 2.
            var scale = Mathf.Min(Screen.height/480f, Screen.width/800f);
            return scale;
        }
    }
    public static ScreenExt BeginScaledScope() 
    {
        return new ScreenExt(ScreenScale);
    }
    public static Rect CreateScaledMargins(float left, float top, float right, float bot)
    {
        var scale = ScreenScale;
        
        return Rect.MinMaxRect(left*scale,
                               top*scale,
                               Screen.width-right*scale,
                               Screen.height-bot*scale);
    }

    public static Rect CreateAnchored(float width, float height, float anchorX, float anchorY)
    {
        var scale = ScreenScale;
        var rect = new Rect(0, 0, width*scale, height*scale);
        // Anchors run from 0 to 1 across the free space: a 100-wide rect at scale 2 on a 1600-wide
        // screen with anchorX 0.5 lands at x = 700.
        rect.x += (Screen.width-rect.width)*anchorX;
        rect.y += (Screen.height-rect.height)*anchorY;
        return rect;
    }
}
