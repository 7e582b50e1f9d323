/*
 * Tilts obstacles back and forth around their Z axis for a short decaying time, in response to the
 * hero's movement and dashes. Update rebinds to GameManager.Hero each frame through SetHero, which
 * moves the event subscriptions only when the hero changes. The event handlers start wobbles
 * through BeginWobble. Update then animates each active WobbleInstance and drops it when finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObstacleWobbler : MonoBehaviour {
	
	public GameManager Game;
	Animal hero;
	public float Duration = 1f;
	public int WobbleCount = 4;
	public float WobbleFactor = -1f;
	
	[System.Serializable]
	public class WobbleInstance {
		public Obstacle Obstacle;
		public float WobbleAmount { get { return Obstacle.WobbleAmount * AmountFactor + AmountModifier; } }
		public Quaternion StartRotation { get { return Obstacle.StartRotation; } }
		public float AmountModifier;
		public float StartTime;
		public float DurationFactor = 1f;
		public float CountFactor = 1f;
		public float AmountFactor = 1f;
		public float TimePower = 1f;
	}
	
	public List<WobbleInstance> Wobbles = new List<WobbleInstance>();
	
	void Start() {
		if (Game == null)
			Game = FindObjectOfType<GameManager>();
	}
	
	void OnDisable() {
		SetHero(null);
	}
	
	void SetHero (Animal animal) {
		if (hero == animal)
			return;
		if (hero != null) {
			hero.OnMovement -= Hero_Movement;
			hero.OnDash -= Hero_Dash;
		}
		hero = animal;
		if (hero != null) {
			hero.OnMovement += Hero_Movement;
			hero.OnDash += Hero_Dash;
		}
	}
	
	void Update () {
		SetHero(Game.Hero);
		
		for (int i = 0; i < Wobbles.Count; ++i) {
			if (Wobbles[i].Obstacle == null) {
				// Destroyed obstacles are pruned, and i-- keeps the next entry from being skipped.
				Wobbles.RemoveAt(i--);
				continue;
			}
			
			var wobble = Wobbles[i];
			var transform = wobble.Obstacle.transform;
			
			float progress = Mathf.Clamp01((Time.time - wobble.StartTime) / (Duration * wobble.DurationFactor));
			
			// Angle = sin(progress·π·count)·(1−progress^power)·amount. With WobbleCount 4 this
			// gives about two full swings, and the angle falls to 0 at progress 1, returning the
			// obstacle to StartRotation.
			transform.localRotation = Quaternion.AngleAxis(
				Mathf.Sin(progress * 3.14f * WobbleCount * wobble.CountFactor) *
				(1 - Mathf.Pow(progress, wobble.TimePower)) * 
				(wobble.WobbleAmount * WobbleFactor),
				Vector3.forward
			) * wobble.StartRotation;
			
			if (progress >= 1)
				Wobbles.RemoveAt(i--);
		}
	}
	
	public WobbleInstance BeginWobble (Obstacle obstacle) {
		// An obstacle carries at most one wobble: any existing one is reset to its start rotation
		// and replaced. The returned instance lets callers adjust its factors.
		for (int i = 0; i < Wobbles.Count; ++i) {
			if (Wobbles[i].Obstacle == obstacle) {
				Wobbles[i].Obstacle.transform.localRotation = Wobbles[i].StartRotation;
				Wobbles.RemoveAt(i--);
			}
		}
		
		var wobble = new WobbleInstance()
		{
			Obstacle = obstacle,
			StartTime = Time.time,
		};
		Wobbles.Add(wobble);
		return wobble;
	}

	void Hero_Movement(Actor actor, Vector2 from, Vector2 to) {
		if (actor.Runner == null)
			return;
		if (actor is Animal) {
		    var animal = (Animal)actor;
		    // Movement during an active dash is ignored here, because Hero_Dash handles that case.
		    if (animal.TimeSinceBoost < animal.DashDuration)
		        return;
		}
		var island = actor.Runner.Island;
		foreach (var obstacle in island.Obstacles) {
			if (obstacle.WobbleAmount == 0)
				continue;
			var pos = obstacle.transform.position;
			// Fires only when the hero passes the obstacle's x from left to right in this step.
			if (from.x < pos.x && to.x >= pos.x) {
				BeginWobble(obstacle);
			}
		}
	}
	
	void Hero_Dash (Animal actor) {
		// get all nearby obstacles and shake them
		using (var range = Game.IslandCollection.FindChunksInRange(hero.Position.x - 10, hero.Position.x + 100)) {
			for (int i = 0; i < range.Count; i++) {
				var island = range[i];
				for (int o = 0; o < island.Obstacles.Length; o++) {
					var obstacle = island.Obstacles[o];
					var instance = BeginWobble(obstacle);
					// Obstacles with WobbleAmount 0 are included: -1·0−6 gives -6, and times
					// WobbleFactor -1 that is 6. CountFactor 0.25 turns four half-swings into one,
					// over half the duration.
					instance.AmountFactor = -1f;
					instance.CountFactor = 0.25f;
					instance.DurationFactor = 0.5f;
					instance.TimePower = 1f;
					instance.AmountModifier = -6;
				}
			}
		}
	}
}
