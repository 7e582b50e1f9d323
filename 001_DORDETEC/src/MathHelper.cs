/*
 * Rounds randomly up or down so the mean equals the input: 2.3 gives 3 with chance 0.3.
 */
using UnityEngine;

public static class MathHelper
{
    public static int RoundToRandomInt(float val)
    {
        var floor = Mathf.FloorToInt(val);
        var ceil = Mathf.CeilToInt(val);
        return Random.value < val - floor ? ceil : floor;
    }
}
