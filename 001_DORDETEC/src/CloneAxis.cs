/*
 * Each LateUpdate, moves the object along Axis so its component on that axis is Factor times the
 * followed transform's, leaving the other components alone. Start normalizes Axis, which this
 * projection needs.
 */
using System;
using UnityEngine;

public class CloneAxis : MonoBehaviour
{
    public Transform Following;
    public Vector3 Axis = Vector3.right;
    public float Factor = 1;

    private void Start()
    {
        Axis.Normalize();
    }
    
    private void LateUpdate()
    {
        if (Following != null){
            var othPos = transform.position;
            othPos += Axis*(Vector3.Dot(Axis, Following.position)*Factor - Vector3.Dot(Axis, othPos));
            transform.position = othPos;
        }
    }
}
