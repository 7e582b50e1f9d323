/*
 * Sequence that spawns evenly spaced copies of SpawnPrefab across the gap after its first island.
 * After element 0 it records where that gap starts. After each later element it fills the span up
 * to the new island's left edge, parenting the spawns to that island. Generate sets the start Y
 * before OnWillGenerate runs, so the override here wins.
 */
using UnityEngine;

public class SkipSequence : Sequence
{
    float skipStart;

    public float Margin;
    public float SpawnPeriod;
    public int MaxSpawns;

    public Obstacle SpawnPrefab;

    public float SpawnHeight;
    public float SkipPickupSpawnHeight;

    protected override void OnWillGenerate(Element el)
    {
        if (CurrentElementIndex == Elements.Length - 1)
        {
            // Forces the last element to start at Y -1, replacing the y passed to Generate.
            el.Builder.AutoSurfaceYStart = -1;
        }

        base.OnWillGenerate(el);
    }

    protected override void OnGenerated(IslandBuilder.Result res)
    {
        if (CurrentElementIndex == 0)
        {
            // skipStart is set only after the first element, so every later gap is measured from
            // the first island.
            skipStart = res.Island.RightX + Margin;
        }
        else
        {
            float gapEnd = res.Island.LeftX - Margin;

            // The count is capped by the floored gap width as well as by MaxSpawns. An example
            // with u = 1/(n+1) spaces n items strictly inside the gap.
            int maxSpawns = Mathf.Clamp(Mathf.FloorToInt(gapEnd - skipStart), 0, MaxSpawns);

            for (int i = 0; i < maxSpawns; ++i)
            {
                float u = (float)(i + 1) / (maxSpawns + 1);
                float x = Mathf.Lerp(skipStart, gapEnd, u);
                float y = SpawnHeight;

                if (SpawnPrefab != null)
                {
                    // Place sets a local position, so the world point is shifted by the island's
                    // position.
                    SpawnPrefab.Place(res.Island, new Vector2(x, y) - res.Island.Position);
                }
            }
        }

        base.OnGenerated(res);
    }
}
