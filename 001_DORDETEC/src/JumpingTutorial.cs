/*
 * Tutorial that is done after the animal hits enough targets since activation. It places one
 * bramble on the raised ground with a target above it at height 4. The chef slides up into the
 * lower right.
 */
using UnityEngine;

public class JumpingTutorial : BaseTutorial {
    public int RequiredObjectives;
    public Obstacle BramblePrefab;
    public Transform ObjectivePrefab;
    public TutorialChef Chef;

    private int initialObjectives;

    protected override void OnActivate() {
        // A baseline is taken so that only targets hit during this tutorial count.
        initialObjectives = Animal.RunStats.GetValue("TargetsHit");
    }

    protected void Update() {
        if (Animal != null && Animal.RunStats.GetValue("TargetsHit") >= this.initialObjectives + this.RequiredObjectives) {
            IsDone = true;
        }
    }

    public override void BuildIsland() {
        IslandBuilder.AddSurfaceVertex(0, 0);
        IslandBuilder.AddSurfaceVertex(10, 0);
        IslandBuilder.AddSurfaceVertex(12, 1);
        IslandBuilder.AddSurfaceVertex(24, 1);

        IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle {
            Prefab = BramblePrefab,
            Position = new Vector2(17, 1),
        });

        IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra {
            Prefab = ObjectivePrefab,
            Position = new Vector2(17, 4),
        });
    }

    public override void DrawUI() {
        var timer = ActiveTimer ?? 1000;
        // Without an offset, the slide-in starts as soon as the UI is switched on.
        float jumpActive = GetUIActivation(0.4f);
        var fruitPos = new Vector2(ScreenExt.width*0.8f + 50, ScreenExt.height*0.8f);
        // The timer is passed unshifted, so the bubble appears 0.1 s after activation instead of
        // 0.5 s.
        DrawChef(Chef, timer, new Vector2(fruitPos.x, Easing.PowerOut(800, fruitPos.y, 4, jumpActive)), 0.7f, new Vector2(-0.95f, 0.7f));

        base.DrawUI();
    }
}
