/*
 * Tutorial that is done once the animal's Boost reaches RequiredBoost. The island has the same
 * stepped surface as the other tutorials, with a 7 by 2 block of random fruit above the lower
 * ground. The chef slides down into the top-right corner with a horizontally mirrored bubble.
 */
using UnityEngine;

public class FruitTutorial : BaseTutorial {
    public int RequiredBoost;
    public Fruit[] FruitPrefabs;

    protected override void OnActivate() {
    }

    protected void Update() {
        // Boost is compared in absolute terms, with no baseline taken on activation.
        if (Animal != null && Animal.Boost >= RequiredBoost) {
            IsDone = true;
        }
    }

    public override void BuildIsland() {
        IslandBuilder.AddSurfaceVertex(0, 0);
        IslandBuilder.AddSurfaceVertex(10, 0);
        IslandBuilder.AddSurfaceVertex(12, 1);
        IslandBuilder.AddSurfaceVertex(24, 1);

        for (int y = 0; y < 2; y++) {
            for (int x = 0; x < 7; x++) {
                var fruit = FruitPrefabs[Random.Range(0, FruitPrefabs.Length)];
                float fx = x+4;
                // Fruit columns sit at x 4 to 10, and the rows are 2.5 and 3.5 above the surface.
                float fy = y+3.5f - 1;
                IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra {
                    Prefab = fruit.transform,
                    Position = new Vector2(fx, IslandBuilder.GetSurfaceY(fx) + fy),
                });
            }
        }
    }

    public TutorialChef FruitChef;
    public float FruitActivation { get { return GetUIActivation(0.4f, 0.4f); } }

    public override void DrawUI() {
        var timer = ActiveTimer ?? 1000;
        var animTime = timer - 0.4f;
        float fruitActive = FruitActivation;
        var fruitPos = new Vector2(ScreenExt.Width - 110, 130);
        if (fruitActive > 0) {
            // The chef drops in from y = -300, above the screen, to y=130.
            DrawChef(FruitChef, animTime, new Vector2(fruitPos.x, Easing.PowerOut(-300, fruitPos.y, 4, fruitActive)), 0.7f, new Vector2(-0.8f, 0.7f));
        }

        base.DrawUI();
    }
}
