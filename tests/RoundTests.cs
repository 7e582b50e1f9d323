using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RoundTests : HostTest
{
	readonly ITestOutputHelper o;
	public RoundTests(ITestOutputHelper o) { this.o = o; }

	void P(string tag)
	{
		var h = scene.Game.Hero;
		o.WriteLine($"{tag} t={Time.time:F2} x={h.Position.x:F2} y={h.Position.y:F2} vx={h.Velocity.x:F1} vy={h.Velocity.y:F1} g={h.IsGrounded} dead={h.IsDead} hp={h.HP:F2} boost={h.Boost:F2} dash={h.IsDashing} bub={h.BubbleCounter} stats={string.Join(",", h.RunStats.Stats.Where(s => s.Value != 0).Select(s => s.Identifier + "=" + s.Value))} fruit={scene.Game.GameFruit} score={scene.Game.Score}");
	}

	Obstacle Prefab(string name) => scene.Game.Composer.GetComponentsInChildren<DecorationTable>(true).SelectMany(t => t.Sets).SelectMany(x => x.Entries).First(e => e.name == name);
	Island StartIsland => scene.Game.IslandCollection[0];
	void Press(string b) { Host.ButtonDown(b); Host.RunFrame(); Host.ButtonUp(b); }

	[Fact]
	public void ExploreIslands()
	{
		Start();
		Click("play");
		var h = scene.Game.Hero;
		var islands = scene.Game.IslandCollection;
		Island first = null;
		for (int f = 0; f < 30 * 12; f++)
		{
			var isle = h.RunningIsland;
			if (isle != null && h.Position.x > isle.RightX - 1.5f) Host.ButtonDown("Jump");
			if (h.Velocity.y < 0) Host.ButtonUp("Jump");
			Host.RunFrame();
			if (first == null && islands.Count > 1) first = islands[1];
			if (f % 30 == 0) { P("f"); o.WriteLine(string.Join(" ", islands.Islands.Select(s => $"{s.name}:{s.LeftX:F1}-{s.RightX:F1} next={(s.Pathing.Last().Next?.Position.ToString() ?? "-")} {s.Pathing.Last().Transition} first={s.Pathing[0].Position}")) + " firstAlive=" + (first != null)); }
		}
	}

	[Fact]
	public void ExploreDash()
	{
		Start();
		Click("play");
		Host.Run(1);
		var h = scene.Game.Hero;
		Press("Dash"); P("dash1");
		Host.Run(1); P("after");
		Press("Dash"); P("dash2");
		h.GrantMegaBoost(3);
		var x = h.Position.x;
		Prefab("Bramble").Place(StartIsland, new Vector2(x + 4, 1));
		Prefab("Hive").Place(StartIsland, new Vector2(x + 7, 1));
		Press("Dash"); P("dash3");
		Host.Run(1); P("after3");
		Prefab("Cage").Place(StartIsland, new Vector2(h.Position.x + 6, 1));
		Host.ButtonDown("Jump");
		for (int i = 0; i < 30 && h.Velocity.y >= 0; i++) Host.RunFrame();
		Host.ButtonUp("Jump");
		Press("Dash"); P("dash4");
		for (int i = 0; i < 20; i++) { Host.RunFrame(); P("f"); }
		foreach (var l in Host.Log.Distinct().Skip(11).Take(40)) o.WriteLine(l);
	}

	[Fact]
	public void ExploreObstacles()
	{
		Start();
		Click("play");
		Host.Run(0.5f);
		var h = scene.Game.Hero;
		Prefab("Bramble").Place(StartIsland, new Vector2(6, 1));
		Prefab("Bramble").Place(StartIsland, new Vector2(9, 1));
		Prefab("Hive").Place(StartIsland, new Vector2(20, 1));
		Prefab("Bramble").Place(StartIsland, new Vector2(31, 1));
		Prefab("Bramble").Place(StartIsland, new Vector2(35, 1));
		for (int i = 0; i < 30 * 7; i++)
		{
			if (h.Position.x > 29 && h.Position.x < 29.3f) h.SetBubbleCounter(1);
			if (h.Position.x > 33 && h.Position.x < 33.3f) h.HP = 0.45f;
			Host.RunFrame();
			if (i % 5 == 0) P("f thorns=" + (h.Visuals.Thorns != null) + " hive=" + (h.Visuals.HeadHive != null) + " bees=" + string.Join(",", Object.FindObjectsOfType<Swarm>().Select(b => b.Target?.name + "@" + b.transform.position.x.ToString("F1"))));
		}
		foreach (var l in Host.Log.Distinct().Skip(11).Take(40)) o.WriteLine(l);
	}

	[Fact]
	public void ExploreFruit()
	{
		Start();
		Click("play");
		Host.Run(0.5f);
		var line = Prefab("FruitLine");
		foreach (var x in new[] { 5, 10, 15 }) line.Place(StartIsland, new Vector2(x, 1));
		for (int i = 0; i < 10; i++) { Host.Run(0.3f); P("f"); o.WriteLine(string.Join(" ", Host.Drawn.Where(d => d.Text != null).Select(d => d.Text))); }
	}

	[Fact]
	public void ExploreSkip()
	{
		Start();
		Click("play");
		Host.Run(1f);
		var h = scene.Game.Hero;
		h.Runner = null;
		h.Position = new Vector2(-45, 2);
		bool held = false;
		for (int i = 0; i < 90; i++)
		{
			if (h.Position.y < 0.3f && h.Velocity.y < 0 && !held) { Host.ButtonDown("Jump"); held = true; }
			else if (held) { Host.ButtonUp("Jump"); held = false; }
			if (i == 20 || i == 22) Host.ButtonDown("Jump");
			Host.RunFrame(); P("f" + i);
		}
	}

	[Fact]
	public void ExploreTutorial()
	{
		Start(false);
		Click("play");
		var h = scene.Game.Hero;
		string last = null;
		bool held = false;
		Island done = null;
		for (int f = 0; f < 30 * 80 && !scene.Game.Hero.IsGameOver; f++)
		{
			var isle = h.RunningIsland;
			var t = isle?.Tutorial;
			var name = scene.Game.CurrentlyRunningTutorial?.GetType().Name;
			if (name != last) { P("tut " + name + " island " + isle?.name); last = name; }
			if (isle != null && isle != done && t != null)
			{
				var lx = h.Position.x - isle.Position.x;
				var (button, at) = t is JumpingTutorial ? ("Jump", 13f) : t is DashingTutorial ? ("Dash", 10f) : t is FruitTutorial ? ("Jump", 3f) : (null, 0f);
				if (button != null && lx > at && (t is JumpingTutorial == false || isle.name != "Generated Island #1"))
				{
					Host.ButtonDown(button);
					held = true;
					done = isle;
				}
			}
			if (held && h.Velocity.y < 0) { Host.ButtonUp("Jump"); Host.ButtonUp("Dash"); held = false; }
			Host.RunFrame();
			if (f % 60 == 0) P("f" + f);
		}
		P("end");
		o.WriteLine(scene.Menus.CurrentMenu.name + " " + PlayerPrefs.GetInt("TutorialState", -1) + " end " + h.TutorialEndX);
	}

	[Fact]
	public void ExploreJump()
	{
		Start();
		Click("play");
		Host.Run(1.5f);
		P("before");
		Host.MouseDown(300, 400);
		for (int i = 0; i < 8; i++) { Host.RunFrame(); P("held"); }
		Host.MouseUp(300, 400);
		Host.MouseDown(300, 400);
		Host.RunFrame(); P("air");
		Host.MouseUp(300, 400);
		Host.RunFrame(); P("air");
		Host.ButtonDown("Jump");
		Host.RunFrame(); P("air2");
		Host.ButtonUp("Jump");
		for (int i = 0; i < 30; i++) { Host.RunFrame(); P("fall"); }
		Host.ButtonDown("Dash");
		Host.RunFrame(); P("dash");
		Host.ButtonUp("Dash");
		for (int i = 0; i < 20; i++) { Host.RunFrame(); P("dashing"); }
		foreach (var l in Host.Log.Distinct().Skip(10).Take(40)) o.WriteLine(l);
	}
}
