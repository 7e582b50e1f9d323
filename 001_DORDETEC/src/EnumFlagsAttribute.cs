/*
 * Data-free PropertyAttribute that serves only as a marker on serialized fields.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{

    public EnumFlagsAttribute()
    {
    }
}
