/*
 * Base component for objects placed on generated islands. Its width, margin, direction and layer
 * fields are read by IslandBuilder.AttemptPlacement, and Place spawns a pooled copy parented to
 * the island at a local position.
 */
using System;
using DORDETEC;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public float PlacementWidth;
    public float PlacementHeight;
    public float Margin;
    public bool PlaceUpwards;
    public ObstacleLayers Layer;

    public Quaternion StartRotation { get; private set; }

    public void Awake()
    {
        StartRotation = transform.rotation;
    }

    protected void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.red;

        // The red box shows the reserved margin width and the blue box the width sampled for
        // surface height.
        Gizmos.DrawWireCube(Vector3.up * 0.2f, new Vector3(Margin * 2, 0.4f, 0.4f));
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(Vector3.up * 0.2f, new Vector3(PlacementWidth, 0.4f, 0.4f));
    }

    [Flags]
    public enum ObstacleLayers
    {
        None = 0,
        Main = 1,
        Front = 2,
        /// <summary>
        /// Fruit is 5, which includes the Main bit, so fruit and Main obstacles block each other in
        /// the layer test.
        /// </summary>
        Fruit = 4 | 1,
        
        MainAndFront = Main | Front,
    }

    public float WobbleAmount = 20.0f;

    public virtual void Place(Island island, Vector2 position)
    {
        var obs = ManagedPool.Instantiate(this).GetComponent<Obstacle>();

        obs.transform.parent = island.transform;
        obs.transform.localPosition = position;

        // After spawning, the copy's StartRotation is taken from this prefab's local rotation.
        obs.StartRotation = transform.localRotation;
    }
}
