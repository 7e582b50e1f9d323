/*
 * Tutorial that ends at once. Its island has no custom surface; after generating it tells the
 * animal the tutorial ends at the island's left edge. The chef slides up into the lower right.
 */
using UnityEngine;

public class StateClearTutorial : BaseTutorial {
    public TutorialChef Chef;

    public override void BuildIsland() {
        // No surface vertices are added; only the starting surface height is set.
        IslandBuilder.AutoSurfaceYStart = 1;
    }

    public override IslandBuilder.Result Generate(int x, int y) {
        var result = base.Generate(x, y);
        // Animal is set only by Activate, so Activate must come before Generate.
        Animal.SetTutorialEnd(result.Island.LeftX);
        IsDone = true;
        return result;
    }

    public override void DrawUI() {
        var timer = ActiveTimer ?? 1000;
        var animTime = timer - 0.4f;
        var chefPos = new Vector2(ScreenExt.Width * 0.8f, ScreenExt.Height * 0.8f + 30);
        DrawChef(Chef, animTime, new Vector2(chefPos.x, Easing.PowerOut(800, chefPos.y, 4, GetUIActivation(0.4f, 0.4f))), 0.7f, new Vector2(-0.75f, 0.7f));

        base.DrawUI();
    }
}
