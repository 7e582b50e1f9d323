/*
 * Tutorial that is done once the animal has smashed enough brambles since activation. The island
 * has a step up, three brambles in a row on the raised part, and two rows of random fruit before
 * them. The chef slides up from the bottom left with a vertically mirrored bubble.
 */
using UnityEngine;

public class DashingTutorial : BaseTutorial {
    public int RequiredObstacles;
    public Obstacle BramblePrefab;
    public Fruit[] FruitPrefabs;
    private int initialObstacles;

    protected override void OnActivate() {
        // A baseline is taken so that only brambles smashed during this tutorial count toward
        // RequiredObstacles.
        initialObstacles = Animal.RunStats.GetValue("BramblesSmashed");
    }

    protected void Update() {
        if (Animal != null && Animal.RunStats.GetValue("BramblesSmashed") >= this.initialObstacles + this.RequiredObstacles) {
            IsDone = true;
        }
    }

    public override void BuildIsland() {
        // The surface is flat at 0 up to x=10, rises to 1 at x=12 and stays flat to x=24.
        IslandBuilder.AddSurfaceVertex(0, 0);
        IslandBuilder.AddSurfaceVertex(10, 0);
        IslandBuilder.AddSurfaceVertex(12, 1);
        IslandBuilder.AddSurfaceVertex(24, 1);

        IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle {
            Prefab = BramblePrefab,
            Position = new Vector2(14, 1),
        });
        IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle {
            Prefab = BramblePrefab,
            Position = new Vector2(15, 1),
        });
        IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle {
            Prefab = BramblePrefab,
            Position = new Vector2(16, 1),
        });

        for (int y = 0; y < 2; y++) {
            for (int x = 0; x < 7; x++) {
                var fruit = FruitPrefabs[Random.Range(0, FruitPrefabs.Length)];
                // The grid is 7 columns at x 2 to 8 and 2 rows at 0.5 and 1.5 above the surface.
                float fx = x+2;
                float fy = y+1.5f - 1;
                IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra {
                    Prefab = fruit.transform,
                    Position = new Vector2(fx, IslandBuilder.GetSurfaceY(fx) + fy),
                });
            }
        }
    }

    public TutorialChef DashChef;

    public float DashActivation { get { return GetUIActivation(0.4f, 0.4f); } }

    public override void DrawUI() {
        // 1000 stands in for "long finished" while the UI is off, so the chef is not shaking.
        var timer = ActiveTimer ?? 1000;
        var animTime = timer - 0.4f;
        float dashActive = DashActivation;
        var dashPos = new Vector2(100, ScreenExt.Height*0.8f - 30);
        if (dashActive > 0) {
            // The chef slides from y=800 to its resting height as the activation goes from 0 to 1.
            DrawChef(DashChef, animTime, new Vector2(dashPos.x, Easing.PowerOut(800, dashPos.y, 4, dashActive)), 0.7f, new Vector2(0.95f, -0.7f));
        }

        base.DrawUI();
    }
}
