/*
 * Small helpers: an integer clamp and a check for mobile runtime platforms.
 */
using System;
using UnityEngine;

#region "Math extensions"
public static class MathEx
{
    /// <summary>
    /// The value comes last, unlike Mathf.Clamp. Clamp(0, 10, 15) returns 10 and Clamp(0, 10, -3)
    /// returns 0.
    /// </summary>
    public static int Clamp(int min, int max, int val)
    {
        if (val > max)
        {
            return max;
        }
        else if (val < min)
        {
            return min;
        }
        return val;
    }    
}
#endregion

#region "Misc extensions"
public static class RuntimePlatformEx
{
    public static bool IsMobile(this RuntimePlatform plat)
    {
        return
            plat == RuntimePlatform.Android ||
            plat == RuntimePlatform.IPhonePlayer ||
            plat == RuntimePlatform.WP8Player;
    }
}
#endregion
