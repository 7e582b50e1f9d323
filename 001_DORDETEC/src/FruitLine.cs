/*
 * Places a grid of randomly chosen fruit prefabs on an island, centred horizontally on the given
 * position. Every fruit in the grid shares one combo group whose counter starts at the total fruit
 * count, Rows times FruitsSpawned.
 */
using System;
using UnityEngine;

public class FruitLine : Obstacle
{
    public Fruit[] FruitPrefabs;
    public int FruitsSpawned;
    public float Separation;
    public float Height;
    public int Rows;

    protected void Reset()
    {
        FruitsSpawned = 5;
        Separation = 1;
        Height = 0.5f;
        Rows = 1;
    }

    public override void Place(Island island, Vector2 position)
    {
        // Width covered by one row, e.g. 5 fruits at separation 1 span 4 units, so x runs from -2
        // to +2 around the position.
        float totalDistance = Separation * (FruitsSpawned - 1);

        Fruit.ComboGroup group = new Fruit.ComboGroup();
        group.Counter = Rows * FruitsSpawned;

        for (int j = 0; j < Rows; ++j)
        {
            for (int i = 0; i < FruitsSpawned; ++i)
            {
                var prefab = FruitPrefabs[UnityEngine.Random.Range(0, FruitPrefabs.Length)];

                var f = DORDETEC.ManagedPool.Instantiate(prefab).GetComponent<Fruit>();
                f.Group = group;

                f.transform.parent = island.transform;

                // A single fruit gets t = 0.5, which puts it at offset zero and avoids dividing by
                // zero.
                float t = FruitsSpawned > 1 ? (float)i / (FruitsSpawned - 1) : 0.5f;

                // Each further row sits Separation higher, starting Height plus PlacementHeight
                // above the given position.
                f.transform.localPosition = position 
                                              + new Vector2(-totalDistance*0.5f + totalDistance * t, Height + Separation * j + PlacementHeight);
            }
        }
    }
}
