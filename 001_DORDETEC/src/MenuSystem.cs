using UnityEngine;
using DORDETEC;

/// <summary>
/// Navigation direction.
/// </summary>
public enum NavigationDirection
{
    /// <summary>
    /// Direction of travel through the menu stack.
    /// </summary>
    Backward, //!< The user is moving backwards down the menu stack.
    Forward //!< The user is moving forwards up the menu stack.
}

/// <summary>
/// Menu state.
/// </summary>
public enum MenuStates
{
    /// <summary>
    /// Lifecycle of a menu. Removing comes before Removed.
    /// </summary>
    Inactive, //!< Menu is inactive.
    Active, //!< Menu is active.
    Removing, //!< Menu is being removed.
    Removed, //!< Menu is removed.
}

/// <summary>
/// Animation results.
/// </summary>
public struct AnimationResults
{
    /// <summary>
    /// Per-frame rectangle and opacity produced by a menu animation.
    /// </summary>
    public Rect Rect;
    public float Alpha;
}
