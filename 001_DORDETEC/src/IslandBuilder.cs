/*
 * Builds a procedurally generated 2D island from lists of integer vertices, then turns them into
 * an Island instance. Surface vertices are kept in ascending X and are either generated as a
 * random walk or added by hand. The underside is derived by scanning under the surface, and
 * obstacles are fitted into free X ranges between earlier ones. Finish derives the underside if
 * none exists, then emits an outline, a walk chain of pathing nodes, obstacles and extras. It then
 * returns surface, underside, obstacle and extra records to the shared static pools and clears
 * every list, so the same builder can produce the next island.
 */
using DORDETEC;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IslandBuilder : MonoBehaviour
{
    public Island EmptyIslandPefab;

    public bool AutoSurface = false;
    public int AutoSurfaceYStart;
    public int AutoSurfaceYStartMin, AutoSurfaceYStartMax;
    public int AutoSurfaceLengthMin, AutoSurfaceLengthMax;
    public int AutoSurfaceYMin, AutoSurfaceYMax;
    /// <summary>
    /// Chance that a generated step is flat; otherwise the slope may change by at most one from the
    /// previous step.
    /// </summary>
    public float FlatBias = 0.5f;

    /// <summary>
    /// Static pools, so records released by one builder's Finish can be reused by any builder.
    /// </summary>
    public static Pool<IslandVertex> IslandVertexPool = new Pool<IslandVertex>();
    /// <summary>
    /// Kept in ascending X by AddSurfaceVertex; SurfaceScanner and GetSurfaceY both rely on that
    /// order.
    /// </summary>
    public List<IslandVertex> Surface = new List<IslandVertex>();
    public List<IslandVertex> Underside = new List<IslandVertex>();

    public DecorationTable[] DecorationTables;

    public bool AutomaticallyDecorate;

    public static Pool<PlacedObstacle> PlacedObstaclePool = new Pool<PlacedObstacle>();
    /// <summary>
    /// Sorted by Position.x through AddObstacle; AttemptPlacement scans gaps left to right and
    /// depends on that order.
    /// </summary>
    public List<PlacedObstacle> Obstacles = new List<PlacedObstacle>();

    public static Pool<PlacedExtra> PlacedExtraPool = new Pool<PlacedExtra>();
    public List<PlacedExtra> Extras = new List<PlacedExtra>();

    /// <summary>
    /// The scanner starts at X 0 on segment 0; a nonzero x advances it, clamped to the last surface
    /// X.
    /// </summary>
    public SurfaceScanner CreateScanner(int x = 0)
    {
        var scanner = new SurfaceScanner { Builder = this };

        if (x != 0)
            scanner.Advance(x);

        return scanner;
    }

    /// <summary>
    /// Inserts before the first vertex with a larger X, so a vertex with an equal X goes after the
    /// existing ones; this is a linear scan.
    /// </summary>
    public void AddSurfaceVertex(int x, int y)
    {
        var vx = IslandVertexPool.Obtain();

        vx.X = x;
        vx.Y = y;

        for (int i = 0; i < Surface.Count; ++i)
        {
            var p = Surface[i];
            if (p.X > vx.X)
            {
                Surface.Insert(i, vx);
                return;
            }
        }

        Surface.Add(vx);
    }

    /// <summary>
    /// Same ordered insertion as for surface vertices, keyed on Position.x.
    /// </summary>
    public void AddObstacle(PlacedObstacle placedObstacle)
    {
        for (int i = 0; i < Obstacles.Count; ++i)
        {
            var po = Obstacles[i];

            if (po.Position.x > placedObstacle.Position.x)
            {
                Obstacles.Insert(i, placedObstacle);
                return;
            }
        }

        Obstacles.Add(placedObstacle);
    }

    public struct EndInfo
    {
        public int X, Y;
    }

    /// <summary>
    /// Per-builder counter used only for the generated island names.
    /// </summary>
    int nextIslandIndex = 1;

    /// <summary>
    /// Random walk from (x0, y0) stepping 1 or 2 in X until x reaches x0 + length, so it can
    /// overshoot by one. Returns the final vertex.
    /// </summary>
    public EndInfo GenerateSurface(int x0, int y0, int length, int yMin, int yMax)
    {
        Surface.Add(new IslandVertex { X = x0, Y = y0 });

        int x = x0, y = y0;
        // Starting at 1 means the first sloped step can only be 0 or +1.
        int lastDeltaY = 1;

        while (x < x0 + length)
        {
            if (UnityEngine.Random.value < FlatBias)
            {
                lastDeltaY = 0;
            }
            else
            {
                // dy stays within -1..1 and cannot flip from +1 to -1 in one step, e.g. a last
                // step of 1 gives maxDY 1 and minDY 0.
                var maxDY = Mathf.Min(lastDeltaY + 1, 1);
                var minDY = Mathf.Max(lastDeltaY - 1, -1);
                lastDeltaY = UnityEngine.Random.Range(minDY, maxDY + 1);
            }

            // Integer Random.Range excludes its upper bound, so the step is 1 or 2.
            var nextX = x + UnityEngine.Random.Range(1, 3);
            // The band clamp is applied first and then limited to one unit from y. For example, y
            // 5 with yMax 3 becomes 4, so a start outside the band drifts toward it one unit per
            // step.
            var nextY = Mathf.Clamp(Mathf.Clamp(y + lastDeltaY, yMin, yMax), y - 1, y + 1);

            Surface.Add(new IslandVertex { X = nextX, Y = nextY });

            x = nextX;
            y = nextY;
        }

        return new EndInfo { X = x, Y = y };
    }

    /// <summary>
    /// Random walk from (x0, y0) toward x1 that bends toward y1 once the X left is too short to
    /// cover the vertical difference.
    /// </summary>
    public void GenerateSurface(int x0, int y0, int x1, int y1)
    {
        Surface.Add(new IslandVertex { X = x0, Y = y0 });

        int x = x0, y = y0;
        int lastDeltaY = 1;

        while (x < x1)
        {
            if (UnityEngine.Random.value < FlatBias)
            {
                lastDeltaY = 0;
            }
            else
            {
                var maxDY = Mathf.Min(lastDeltaY + 1, 1);
                var minDY = Mathf.Max(lastDeltaY - 1, -1);
                lastDeltaY = UnityEngine.Random.Range(minDY, maxDY + 1);
            }

            var nextX = Mathf.Min(x + UnityEngine.Random.Range(1, 3), x1);
            var nextY = y + lastDeltaY;

            // The extra minus one triggers the correction one step early, so the final step toward
            // x1 always takes the corrective path.
            var remainingX = x1 - nextX - 1;

            if (remainingX < Mathf.Abs(y1 - nextY))
            {
                // Moves diagonally by as many units as both distances allow. For example, from (6,
                // 0) toward (10, 3), a flat step to (7, 0) leaves remainingX 2 < 3, so the step
                // becomes min(4, 3) = 3, reaching (9, 3).
                int delta = Mathf.Min(x1 - x, Math.Abs(y1 - y));

                if (delta > 0)
                {
                    nextX = x + delta;
                    nextY = y + delta * Math.Sign(y1 - y);
                }
                else
                {
                    // When either distance is already zero, the step snaps straight to (x1, y1).
                    nextX = x1;
                    nextY = y1;
                }
            }

            Surface.Add(new IslandVertex { X = nextX, Y = nextY });

            x = nextX;
            y = nextY;
        }
    }

    [Serializable]
    public class IslandVertex
    {
        public int X, Y;
    }

    /// <summary>
    /// Walks the surface one X unit at a time from X 0, placing the underside 2 or 3 units below
    /// the smaller Y of the current segment's two vertices. Vertices are emitted only where that
    /// depth changes, which gives a stepped outline. Throws if an underside exists or the surface
    /// has fewer than two vertices.
    /// </summary>
    public void GenerateUnderside()
    {
        if (Underside.Count > 0)
            throw new InvalidOperationException("Cannot add underside to Island which already has an underside.");

        if (Surface.Count < 2)
            throw new InvalidOperationException("Cannot add underside to Island which has less than 2 surface vertices.");

        var scanner = CreateScanner(0);
        int? lastY = null;

        do
        {
            int highestY = int.MaxValue;

            var sy0 = scanner.GetVertex(0);
            if (sy0 != null)
                highestY = Mathf.Min(highestY, sy0.Y);
            
            var sy1 = scanner.GetVertex(1);
            if (sy1 != null)
                highestY = Mathf.Min(highestY, sy1.Y);

            var y = highestY - UnityEngine.Random.Range(2, 4);

            // The first column always emits. On a change, the old depth and the new one are both
            // written at the same X, e.g. (4, -3) then (4, -2), forming a vertical step.
            if (lastY != y || !lastY.HasValue)
            {
                if (lastY.HasValue)
                {
                    var lastVertex = IslandVertexPool.Obtain();
                    lastVertex.X = scanner.X;
                    lastVertex.Y = lastY.Value;

                    Underside.Add(lastVertex);
                }

                var vertex = IslandVertexPool.Obtain();

                vertex.X = scanner.X;
                vertex.Y = y;

                Underside.Add(vertex);
            }
            
            lastY = y;

            scanner.Advance(1);
        } while (!scanner.IsAtEnd());

        // Closes the underside at the last surface X with the most recent depth.
        var lastSurfaceVertex = IslandVertexPool.Obtain();
        lastSurfaceVertex.X = scanner.X;
        lastSurfaceVertex.Y = lastY.HasValue ? lastY.Value : 0;

        Underside.Add(lastSurfaceVertex);
    }

    /// <summary>
    /// Runs every decoration table against this builder, in array order.
    /// </summary>
    public void GenerateDecorations()
    {
        for (int i = 0; i < DecorationTables.Length; ++i)
        {
            DecorationTables[i].GenerateDecorations(this);
        }
    }

    /// <summary>
    /// Cursor over Surface: X is the scan position and SegmentIndex the index of the vertex
    /// starting the current segment. As a struct it is copied on assignment, so a copy advances
    /// independently.
    /// </summary>
    public struct SurfaceScanner
    {
        public IslandBuilder Builder;
        public int X;
        public int SegmentIndex;

        /// <summary>
        /// Moves past every vertex whose X is at most the new X, so at exactly a vertex the segment
        /// starts there. For example, with vertex Xs 0, 2, 3 and X = 0, Advance(2) lands on index 1
        /// with X = 2. With an empty surface X is left unchanged.
        /// </summary>
        public void Advance(int dx)
        {
            var next = GetVertex(1);

            while (next != null && next.X <= X + dx)
            {
                SegmentIndex++;
                next = GetVertex(1);
            }
            
            if (Builder.Surface.Count > 0)
                X = Mathf.Min(X + dx, Builder.Surface[Builder.Surface.Count - 1].X);
        }

        /// <summary>
        /// Offset 0 is the segment start and 1 its end; any index outside Surface yields null.
        /// </summary>
        public IslandVertex GetVertex(int offset)
        {
            if (SegmentIndex + offset < 0 || SegmentIndex + offset >= Builder.Surface.Count)
                return null;

            return Builder.Surface[SegmentIndex + offset];
        }

        /// <summary>
        /// Needs a non-empty Surface, since it reads the last element.
        /// </summary>
        public bool IsAtEnd()
        {
            return X >= Builder.Surface[Builder.Surface.Count - 1].X;
        }

        /// <summary>
        /// Linearly interpolates between the segment's end vertices. With only one of them present,
        /// for example at the last vertex, it returns that vertex's Y, and with neither it returns
        /// 0.
        /// </summary>
        public float GetY()
        {
            var v0 = GetVertex(0);
            var v1 = GetVertex(1);

            if (v0 == null && v1 == null) return 0;
            if (v0 == null || v1 == null) return (v0 ?? v1).Y;

            float t = (float)(X - v0.X) / (v1.X - v0.X);

            return Mathf.Lerp(v0.Y, v1.Y, Mathf.Clamp01(t));
        }
    }

    public struct PlacementRange
    {
        public float Start, End;
    }

    /// <summary>
    /// Finds free X intervals between existing obstacles that share a layer bit, picks one at
    /// random, then a random x inside it that leaves room for the margin. It samples the surface
    /// across PlacementWidth and places on the highest or lowest sample. Returns null when no
    /// interval is wide enough.
    /// </summary>
    public PlacedObstacle AttemptPlacement(Obstacle obstacle)
    {
        // A range must be at least the obstacle's full margin width to be usable.
        float w = obstacle.Margin * 2;
        List<PlacementRange> ranges = new List<PlacementRange>();
        // The search covers X 0 up to the last surface X, so Surface must not be empty.
        var max = Surface[Surface.Count - 1].X;
        var min = 0f;

        for (int i = 0; i < Obstacles.Count; ++i)
        {
            var obs = Obstacles[i];

            // Obstacles with no common layer bit are ignored and may overlap the new one.
            if ((obs.Prefab.Layer & obstacle.Layer) == 0)
                continue;

            // Each gap ends at the next obstacle's left margin. For example, with max 20, an
            // obstacle at 5 with margin 1, and w 2, the ranges are 0..4 and then 6..20.
            float end = obs.Position.x - obs.Prefab.Margin;
            if (end > max) end = max;

            if (end - min >= w)
                ranges.Add(new PlacementRange { Start = min, End = end });

            min = obs.Position.x + obs.Prefab.Margin;
            // Once the running start passes the surface end, no later gap can fit.
            if (min > max) break;
        }

        if (max - min >= w)
          ranges.Add(new PlacementRange { Start = min, End = max });

        if (ranges.Count == 0)
        {
            return null;
        }
        else
        {
            var range = ranges[UnityEngine.Random.Range(0, ranges.Count)];
            // Float Random.Range includes both ends; insetting by Margin keeps the new obstacle's
            // margin inside the chosen range.
            var x = UnityEngine.Random.Range(range.Start + obstacle.Margin, range.End - obstacle.Margin);
            var y = 0f;

            // Between 2 and 5 surface samples are taken. For example, width 3 gives three samples
            // at x - 1.5, x and x + 1.5.
            int numChecks = Mathf.Clamp(Mathf.RoundToInt(obstacle.PlacementWidth), 2, 5);
            float? min_y = null, max_y = null;

            for (int i = 0; i < numChecks; ++i)
            {
                float t = (float)i / (numChecks - 1);
                float cx = Mathf.Lerp(x - obstacle.PlacementWidth * 0.5f, x + obstacle.PlacementWidth * 0.5f, t);
                // Throws if the surface has fewer than two vertices.
                float cy = GetSurfaceY(cx);

                if (!min_y.HasValue || cy < min_y.Value)
                    min_y = cy;

                if (!max_y.HasValue || cy > max_y.Value)
                    max_y = cy;
            }

            // PlaceUpwards uses the largest sampled Y, otherwise the smallest.
            y = obstacle.PlaceUpwards ? max_y.HasValue ? max_y.Value : 0 : min_y.HasValue ? min_y.Value : 0;

            var placedObstacle = PlacedObstaclePool.Obtain();

            placedObstacle.Prefab = obstacle;
            placedObstacle.Position = new Vector2(x, y);

            // Inserted in X order so later placement attempts see it as occupied.
            AddObstacle(placedObstacle);

            return placedObstacle;
        }
    }

    /// <summary>
    /// Finds the first segment whose end X exceeds x and interpolates along it. Clamping t makes x
    /// left of the first vertex return the first Y, and x past the last vertex returns the last Y.
    /// For example, on (0, 0)-(2, 2), x = 1 gives 1.
    /// </summary>
    public float GetSurfaceY(float x)
    {
        if (Surface.Count < 2)
        {
            throw new InvalidOperationException("Cannot get Y of an island with less than 2 surface points.");
        }

        for (int i = 0; i < Surface.Count - 1; ++i)
        {
            var vx0 = Surface[i];
            var vx1 = Surface[i + 1];

            if (x < vx1.X)
            {
                float t = (x - vx0.X) / (vx1.X - vx0.X);
                return Mathf.Lerp(vx0.Y, vx1.Y, Mathf.Clamp01(t));
            }
        }

        return Surface[Surface.Count - 1].Y;
    }
    
    /// <summary>
    /// Starts the surface at X 0. When the start bounds differ, an inclusive random offset is added
    /// to AutoSurfaceYStart and the result is clamped to the Y band. When the bounds are equal, no
    /// offset or clamp is applied. The length ranges from LengthMin to LengthMax - 1.
    /// </summary>
    public void AutoGenerateSurface()
    {
        if (Surface.Count > 0)
            throw new InvalidOperationException("Cannot generate a surface on an island that already has a surface.");

        int yStart = AutoSurfaceYStart;

        if (AutoSurfaceYStartMin != AutoSurfaceYStartMax)
            yStart = Mathf.Clamp(yStart + UnityEngine.Random.Range(AutoSurfaceYStartMin, AutoSurfaceYStartMax + 1), AutoSurfaceYMin, AutoSurfaceYMax);

        GenerateSurface(0, yStart, UnityEngine.Random.Range(AutoSurfaceLengthMin, AutoSurfaceLengthMax), AutoSurfaceYMin, AutoSurfaceYMax);
    }

    /// <summary>
    /// Length and EndY are the last surface vertex's X and Y, relative to the island origin.
    /// </summary>
    public struct Result
    {
        public Island Island;
        public int Length;
        public int EndY;
    }

    /// <summary>
    /// Order matters: the surface must exist before the underside and decorations, and every list
    /// is read before the pools are refilled and the lists cleared at the end. Throws if fewer than
    /// two surface vertices remain after the optional auto surface.
    /// </summary>
    public Result Finish(Vector2 position)
    {
        if (Surface.Count == 0 && AutoSurface)
        {
            AutoGenerateSurface();
        }
        
        if (Surface.Count < 2)
            throw new InvalidOperationException("Cannot finish an island with less than 2 surface points.");

        if (Underside.Count == 0)
            GenerateUnderside();

        if (AutomaticallyDecorate)
            GenerateDecorations();

        Vector2[] points = new Vector2[Surface.Count + Underside.Count];

        for (int i = 0; i < Surface.Count; ++i)
        {
            points[i] = TransformForIsland(Surface[i]);
        }

        for (int i = 0; i < Underside.Count; ++i)
        {
            // The underside is appended in reverse, so the outline runs left to right along the
            // top and back right to left along the bottom, forming one loop.
            points[Surface.Count + i] = TransformForIsland(Underside[Underside.Count - 1 - i]);
        }

        // Links each surface node to the next with a Walk transition; this loop gives the last
        // node no Next.
        var pathing = new PathingNode[Surface.Count];

        for (int i = 0; i < Surface.Count; ++i)
        {
            var vertex = Surface[i];

            var node = new PathingNode
            {
                LocalPosition = new Vector2(vertex.X, vertex.Y),
                Position = position + new Vector2(vertex.X, vertex.Y),
            };

            pathing[i] = node;

            if (i > 0)
            {
                var prevNode = pathing[i - 1];

                prevNode.Transition = PathingNode.Transitions.Walk;
                prevNode.Next = node;
            }
        }

        var island = Instantiate(EmptyIslandPefab).GetComponent<Island>();
        island.Points = points;
        island.NotifyChanged(Island.ChangedFlags.All);
        island.Pathing = pathing;
        // Post-increment makes the first island of this builder #1.
        island.name = "Generated Island #" + nextIslandIndex++;
        island.gameObject.SetActive(true);

        for (int i = 0; i < Obstacles.Count; ++i)
        {
            var obstacleInst = Obstacles[i];
            // Goes through each prefab's virtual Place, so subclasses such as FruitLine can spawn
            // several objects.
            obstacleInst.Prefab.Place(island, obstacleInst.Position);
        }

        for (int i = 0; i < Extras.Count; ++i)
        {
            var extraInst = Extras[i];

            // Extras are instantiated directly and kept at their local positions under the island.
            var go = Instantiate(extraInst.Prefab).GetComponent<Transform>();
            go.transform.parent = island.transform;
            go.transform.localPosition = extraInst.Position;
        }

        // Children were attached with local positions, so moving the island afterwards carries
        // them along.
        island.transform.position = position;

        var result = new Result();

        result.Island = island;
        // Read before the surface list is released and cleared below.
        result.Length = Surface[Surface.Count - 1].X;
        result.EndY = Surface[Surface.Count - 1].Y;

        // Releases happen after the island has its own point and node arrays, leaving the builder
        // empty for the next island.
        for (int i = 0; i < Surface.Count; ++i)
        {
            IslandVertexPool.Release(Surface[i]);
        }
        
        Surface.Clear();

        for (int i = 0; i < Underside.Count; ++i)
        {
            IslandVertexPool.Release(Underside[i]);
        }

        Underside.Clear();

        for (int i = 0; i < Obstacles.Count; ++i)
        {
            PlacedObstaclePool.Release(Obstacles[i]);
        }

        Obstacles.Clear();

        for (int i = 0; i < Extras.Count; ++i)
        {
            PlacedExtraPool.Release(Extras[i]);
        }

        Extras.Clear();

        return result;
    }

    /// <summary>
    /// Plain integer to float conversion with no offset, so outline points are island-local.
    /// </summary>
    Vector2 TransformForIsland(IslandVertex vertex)
    {
        return new Vector2 {  x = vertex.X,  y = vertex.Y };
    }

    [Serializable]
    public class PlacedObstacle
    {
        public Obstacle Prefab;
        public Vector2 Position;
    }
    
    [Serializable]
    public class PlacedExtra
    {
        public Transform Prefab;
        public Vector2 Position;
    }
}
