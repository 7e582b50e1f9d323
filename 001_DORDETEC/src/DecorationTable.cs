/*
 * Decorates one island. It makes a single roll against Chance, then places obstacles for each
 * DecorationSet in proportion to the island's surface width, plus that set's GuaranteedSpawns. A
 * set picks entries either independently or from a pool that refills only when empty, so in the
 * pool mode every entry is used once before any entry repeats. Each pick gets up to five placement
 * tries and is dropped if all of them fail.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecorationTable : MonoBehaviour
{
    [Range(0, 1)]
    public float Chance;

    public DecorationSet[] Sets;

    public void GenerateDecorations(IslandBuilder target)
    {
        // A Chance of 0 means the table never decorates.
        if (Random.value >= Chance)
            return;

        for (int ii = 0; ii < Sets.Length; ii++)
        {
            DecorationSet set = Sets[ii];
            // Skips sets that have no density and no guaranteed spawns, since they could only
            // produce zero placements.
            if (set.Density <= 0 && set.GuaranteedSpawns < 1)
                continue;

            // Width is the x distance between the first and last surface points. For example,
            // Density 0.1 on a width of 25 gives 2.5 before the random rounding, and
            // GuaranteedSpawns is then added.
            int width = Mathf.Abs(target.Surface[0].X - target.Surface[target.Surface.Count - 1].X);
            int count = MathHelper.RoundToRandomInt(set.Density * width) + set.GuaranteedSpawns;
            if (!set.ForceMinimumDuplicates)
            {
                Place(target, set, count);
            }
            else
            {
                PlaceWithMinimumDuplicates(target, set, count);
            }
        }
    }
    private static void Place(IslandBuilder target, DecorationSet set, int count)
    {
        for (int ii = 0; ii < count; ii++)
        {
            Obstacle entry = set.Entries[Random.Range(0, set.Entries.Length)];
            for (int jj = 0; jj < 5; jj++)
            {
                if (target.AttemptPlacement(entry) != null)
                    break;
            }
        }
    }
    private static void PlaceWithMinimumDuplicates(IslandBuilder target, DecorationSet set, int count)
    {
        List<Obstacle> pool = new List<Obstacle>();
        for (int ii = 0; ii < count; ii++)
        {
            if(pool.Count == 0)
            {
                pool.AddRange(set.Entries);
            }
            // The drawn entry is removed from the pool, so no entry repeats until the pool empties
            // and is refilled.
            int poolIndex = Random.Range(0, pool.Count);
            Obstacle entry = pool[poolIndex];
            pool.RemoveAt(poolIndex);
            for (int jj = 0; jj < 5; jj++)
            {
                if (target.AttemptPlacement(entry) != null)
                    break;
            }
        }
    }

    [System.Serializable]
    public class DecorationSet
    {
        public Obstacle[] Entries;
        [Range(0, 1)]
        public float Density;
        public int GuaranteedSpawns;
        public bool ForceMinimumDuplicates;
    }
}
