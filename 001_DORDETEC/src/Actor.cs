/*
 * Moves a round actor through a 2D world of islands and water each frame. Update advances a timer
 * and calls UpdatePhysics, which splits the frame time into passes. While a runner is set, a pass
 * uses DoRunning to move along the island surface; otherwise it uses DoAir to cast against islands
 * and the water line. A hit island becomes the new runner through NotifyCollision. Runner changes
 * move the segment subscription to the new runner, so NotifySegment can drop the runner when the
 * slope is not ground. Subclasses hook in through UpdateInputs and the virtual Notify methods.
 */
using System;
using UnityEngine;

public class Actor : MonoBehaviour
{
	/// <summary>
	/// Serves two purposes: ResetRunner adds it to Radius as a grounding tolerance, and DoAir uses
	/// it to cap the horizontal slide of each collision pass.
	/// </summary>
	public const float RunningInterpolationDuration = 0.1f;

	public float Radius;

	public IslandCollection IslandCollection;

	public Water Water;

	[SerializeField]
	IslandRunner _runner;

	float timeSinceRunningChanged;

	public Action<Actor, IslandRunner, IslandRunner> OnRunnerChanged;
	public Action<Actor, IslandRunner, Vector2> OnSegment;
	public Action<Actor, Vector2, Vector2> OnMovement;

	public IslandRunner Runner
	{
		get
		{
			// Hack against deleting.
			if (_runner != null && _runner.Island == null)
			{
				return null;
			}
			return _runner;
		}
		set
		{
			if (_runner == value)
			{
				return;
			}

			// Read through the getter, so a runner on a removed island is passed on as null.
			var oldRunner = this.Runner;
			_runner = value;
			// The timer restarts only on a real change, since equal assignments return early
			// above.
			timeSinceRunningChanged = 0;
			NotifyRunnerChanged(oldRunner, _runner);
		}
	}

	public Island RunningIsland
	{
		get
		{
			return _runner?.Island;
		}
	}

	public Vector2 Position
	{
		get
		{
			return UnityHelper.XY(transform.position);
		}
		set
		{
			transform.position = new Vector3(value.x, value.y, transform.position.z);
		}
	}

	public Vector2 Velocity { get; protected set; }

	public bool IsGrounded
	{
		get
		{
			return Runner != null;
		}
	}

	public bool IsInWater
	{
		get
		{
			return this.Position.y < Water.WaterHeight;
		}
	}

	public float SubmergedAmount
	{
		get
		{
			var waterHeight = RequireWater().GetWaveHeightAt(this.Position.x, 0);

			const float submersionDepth = 0.4f;

			// This is the depth below the local wave surface, shifted by 0.4 and clamped to 0..1.
			// At the surface it gives 0.4, 0.6 below it gives 1, and 0.4 above it gives 0.
			return Mathf.Clamp01(submersionDepth - (this.Position.y - (Water.WaterHeight + waterHeight)));
		}
	}

	protected virtual void Start()
	{
		ResetRunner();
	}

	/// <summary>
	/// Picks the first island under the actor's x whose surface point lies within Radius plus 0.1
	/// of the position. If none is that close, the runner built for the last island checked is
	/// kept. With no islands in range, or no collection, the actor becomes ungrounded.
	/// </summary>
	public void ResetRunner()
	{
		IslandRunner runner = null;

		if (IslandCollection != null)
		{
			using (var islands = IslandCollection.FindChunksInRange(this.Position.x, this.Position.x))
			{
				for (int i = 0; i < islands.Count; i++)
				{
					runner = new IslandRunner(islands[i]);
					runner.SetPosition(this.Position);
					if (Vector2.Distance(runner.SurfacePosition, this.Position) < this.Radius + RunningInterpolationDuration)
					{
						break;
					}
				}
			}
		}

		// Assigning through the property notifies listeners and moves the segment subscription.
		this.Runner = runner;
	}

	protected virtual void Update()
	{
		timeSinceRunningChanged += Time.deltaTime;

		UpdateInputs();
		UpdatePhysics(Time.deltaTime);
	}

	protected virtual void UpdateInputs()
	{

	}

	/// <summary>
	/// Looks up a Water in the scene on first use and caches it in the field.
	/// </summary>
	protected Water RequireWater()
	{
		if (Water == null)
		{
			Water = GameObject.FindObjectOfType<Water>();
		}
		return Water;
	}

	/// <summary>
	/// Advances along a ground runner and uses up time. A runner that is not ground leaves position
	/// and time unchanged.
	/// </summary>
	public static void DoRunning(ref IslandRunner runner, ref Vector2 position, Vector2 velocity, ref float timeLeft, float radius)
	{
		// Move the actor as far as he can go along this runner.
		if (IslandRunner.IsGround(runner.Gradient))
		{
			var surfacePosition = runner.SurfacePosition;
			if (position.x < surfacePosition.x - float.Epsilon)
			{
				var surfaceTarget = surfacePosition + new Vector2(0, radius);

				// Example: position.x 0, surface x 1 and velocity.x 5 give dt 0.2. With timeLeft
				// 0.1 the lerp amount is 0.5 and no time is left.
				var dt = (surfaceTarget.x - position.x) / velocity.x;
				var lerpAmount = Mathf.Min(1, timeLeft / dt);

				position = Vector2.Lerp(position, surfaceTarget, lerpAmount);

				timeLeft = timeLeft - lerpAmount * dt;

				// We have to return because this move completely used our velocity for this frame.
				return;
			}
			else
			{
				// ProgressX moves the runner and reports the x distance actually covered. Covering
				// less than requested means the move ends before timeLeft runs out.
				var progress = runner.ProgressX(velocity.x * timeLeft);
				var finalTime = progress / velocity.x;
				if (finalTime < timeLeft)
				{
					timeLeft = finalTime;
					position = runner.SurfacePosition + new Vector2(0, radius);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Moves through the air for the remaining time and stops at the first island hit or water
	/// crossing. hitWater is true on entering water, false on leaving it, and null when the water
	/// line was not crossed.
	/// </summary>
	public static void DoAir(IslandCollection islands, ref Vector2 position, Vector2 velocity, ref float timeLeft, float radius, out Island hitIsland, out Vector2 hitNormal, out bool? hitWater)
	{
		var movement = velocity * timeLeft;
		// amount is the fraction of the movement reached before a hit. Negative values are treated
		// as no movement.
		var amount = islands.RayCast(position, movement, radius, out hitIsland, out hitNormal);
		if (amount < 0)
		{
			amount = 0;
		}

		// Check for water.
		var was = position.y < Water.WaterHeight;
		var isNow = (position + movement * amount).y < Water.WaterHeight;
		if (was != isNow)
		{
			// Compute exactly where the water surface was hit.
			var waterAmount = (Water.WaterHeight - position.y) / (movement.y);
			if (waterAmount < 0 || waterAmount > amount)
			{
				Debug.LogError("Amount is invalid! " + waterAmount + " from " + amount);
			}

			amount = waterAmount + 0.001f; // To make sure he's just inside. Floaating point errors might otherwise put him just outside.
			hitIsland = null;
			hitWater = isNow;
		}
		else
		{
			hitWater = null;
		}

		// Move the actor as far as he can go along this runner.
		position = position + movement * amount;
		// The free fraction of the movement uses the same fraction of the time.
		timeLeft -= amount * timeLeft;

		if (amount <= float.Epsilon && hitWater == null && hitIsland == null)
		{
			Debug.Log("No island or water hit, with 0 amount!" + amount);
		}

		// Resolve collision, if required.
		if (hitIsland != null && hitWater == null)
		{
			// Slides along x by at most 0.1 per pass and pushes out of the island surface. Time is
			// then reduced by the x actually gained divided by velocity.x.
			var canMove = ResolveCollision(position, hitIsland, Mathf.Clamp(velocity.x * timeLeft, -RunningInterpolationDuration, RunningInterpolationDuration), radius);

			timeLeft = timeLeft - (canMove.x - position.x) / velocity.x;

			position = canMove;
		}
	}

	/// <summary>
	/// Runs up to 51 passes. Each pass moves by ground or by air and spends time, and the loop ends
	/// when less than a microsecond is left. The last pass logs the trail of R and A letters and
	/// returns without a movement notification.
	/// </summary>
	protected virtual void UpdatePhysics(float dt)
	{
		var timeLeft = dt;
		var debugString = string.Empty;
		var extraIterations = 50;
		for (int i = 0; i <= extraIterations; i++)
		{
			if (timeLeft <= 0.000001f)
			{
				break;
			}

			var startPosition = this.Position;

			if (Runner != null)
			{
				debugString += "R";

				// Move the actor as far as he can go along this runner.
				// Reduce time left.
				var runner = Runner;
				var position = this.Position;
				DoRunning(ref runner, ref position, this.Velocity, ref timeLeft, Radius);
				this.Position = position;
			}
			else
			{
				debugString += "A";

				// Move the actor as far as he can go in the air.
				// Reduce time left.
				Island hitIsland;
				Vector2 hitNormal;
				bool? hitWater;
				var position = this.Position;
				DoAir(IslandCollection, ref position, this.Velocity, ref timeLeft, Radius, out hitIsland, out hitNormal, out hitWater);
				this.Position = position;

				if (hitWater != null)
				{
					NotifyWaterState(hitWater.Value);
				}

				if (hitIsland != null)
				{
					NotifyCollision(hitIsland, hitNormal);
				}
			}

			if (i == extraIterations)
			{
				Debug.LogError("Spun out while " + (Runner != null ? "Running" : "Falling") + " with " + timeLeft + " remaining, doing " + debugString);
				return;
			}

			// Notify outside collisions and movement.
			NotifyMovement(startPosition, this.Position);
		}
	}

	protected virtual void NotifyMovement(Vector3 from, Vector3 to)
	{
		if (OnMovement != null)
		{
			OnMovement(this, from, to);
		}
	}

	protected virtual void NotifyWaterState(bool inWater)
	{
	}

	/// <summary>
	/// If the slid point lies within radius of the nearest surface point, it is pushed out along
	/// that direction to exactly radius away.
	/// </summary>
	static Vector2 ResolveCollision(Vector2 position, Island island, float movement, float radius)
	{
		// Move along the X as if he can, then check if positive.
		var canMove = position + new Vector2(movement, 0);
		var nearest = island.GetNearestSurfacePoint(canMove);
		if ((canMove - nearest).sqrMagnitude < radius * radius)
		{
			canMove = nearest + (canMove - nearest).normalized * radius;
		}

		if (Mathf.Abs(canMove.x - position.x) > 1)
		{
			Debug.LogError("Incremetal physics resulted in massive change! with movement of " + movement);
		}

		return canMove;
	}

	/// <summary>
	/// Landing drops vertical speed and binds a runner. NotifySegment then clears the runner again
	/// if the landing gradient is not ground. Always returns false.
	/// </summary>
	protected virtual bool NotifyCollision(Island island, Vector2 normal)
	{
		this.Velocity = new Vector2(this.Velocity.x, 0);
		var newRunner = new IslandRunner(island, Radius);
		newRunner.SetPosition(Position);
		this.Runner = newRunner;
		NotifySegment(newRunner, newRunner.Gradient);
		return false;
	}

	/// <summary>
	/// Only the current runner's OnSegment reaches this actor, because the handler moves from the
	/// old runner to the new one.
	/// </summary>
	protected virtual void NotifyRunnerChanged(IslandRunner oldRunner, IslandRunner newRunner)
	{
		if (OnRunnerChanged != null)
			OnRunnerChanged(this, oldRunner, newRunner);

		if (oldRunner != null)
		{
			oldRunner.OnSegment -= NotifySegment;
		}

		if (newRunner != null)
		{
			newRunner.OnSegment += NotifySegment;
		}
	}

	protected virtual void NotifySegment(IslandRunner runner, Vector2 gradient)
	{
		if (OnSegment != null)
			OnSegment(this, runner, gradient);

		if (!IslandRunner.IsGround(runner.Gradient))
		{
			this.Runner = null;
		}
	}
}
