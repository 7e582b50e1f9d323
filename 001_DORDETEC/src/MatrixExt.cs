/*
 * Builds translation matrices: the identity with the offset in the fourth column, so multiplying a
 * point with w = 1 adds the offset.
 */
using UnityEngine;
public static class MatrixExt
{
    public static Matrix4x4 Translate(float x, float y, float z)
    {
        return Translate(new Vector3(x,y,z));
    }
    public static Matrix4x4 Translate(Vector3 vec)
    {
        Matrix4x4 m = Matrix4x4.identity;
        m.SetColumn(3, new Vector4(vec.x, vec.y, vec.z, 1));
        return m;
    }
}
