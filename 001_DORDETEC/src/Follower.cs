using System;
using UnityEngine;

/// <summary>
/// Moves along x toward a slot behind Target and takes y from a chain of pathing nodes, walking or
/// hopping over water.
/// </summary>
public class Follower : MonoBehaviour
{
	public struct UpdateInfo
	{
		public Vector3 LastPosition;
		public Vector3 CurrentPosition;
		public Vector3 Delta
		{
			get
			{
				return this.CurrentPosition - this.LastPosition;
			}
		}

		public PathingNode.Transitions Transition;
	}

	public event Action<UpdateInfo> Updated;

	public event Action Skipped;

	public IslandCollection IslandCollection;
	public Animal Target;
	public Water Water;

	public int FollowerIndex;
	public float ExtraFollowDistance;

	public float SpeedConstant;
	public float SpeedDistanceFactor;
	public bool SlowDownAfterTargetDies;
	public float SlowDownDeceleration;

	public float WaterDip;
	public float JumpHeight;
	public float JumpDistance;

	public bool IsJumping
	{
		get
		{
			return this.lastJump != null;
		}
	}

	public bool IsStopped
	{
		get
		{
			return this.SlowDownAfterTargetDies && Mathf.Abs(this.windDownVelocity) < 0.01f;
		}
	}

	PathingNode currentNode; // Node he's walking to, or jumping from.
	int? lastJump; // The jump he did most recently.

	float lastTargetVelocity;
	float windDownVelocity;

	protected void Update()
	{
		var info = new UpdateInfo();
		info.LastPosition = this.transform.position;
		var x = this.transform.position.x;

		if (!this.Target.IsDead)
		{
			// Check if he needs to move at all to catch up. If so move at some constant speed plus proprtional distance.
			var targetX = this.Target.transform.position.x - ((this.FollowerIndex + 1) * Target.FollowerSpacing + ExtraFollowDistance);
			if (targetX > x)
			{
				x = Mathf.MoveTowards(x, targetX, (SpeedConstant + SpeedDistanceFactor * Mathf.Abs(targetX - x)) * Time.deltaTime);
			}

			// Check for the node he should be within.
			if (this.currentNode == null && this.IslandCollection != null)
			{
				// The list is handed back through Recycle even if the loop throws.
				var islands = this.IslandCollection.FindChunksAt(x);
				try
				{
					for (int i = 0; i < islands.Count; i++)
					{
						var island = islands[i];
						if (island.Pathing != null && island.Pathing.Length > 0)
						{
							this.currentNode = island.Pathing[0];
							break;
						}
					}
				}
				finally
				{
					this.IslandCollection.Recycle(islands);
				}
			}

			// Keeps a mid-range speed while the target lives, used to coast on after it dies.
			this.lastTargetVelocity = Mathf.Lerp(this.Target.Features.RunSpeedMin, this.Target.Features.RunSpeedMax, 0.5f);
			this.windDownVelocity = this.lastTargetVelocity;
		}
		else
		{
			// Never stops in the middle of a jump, so the follower is not left hanging above
			// water.
			if (!this.SlowDownAfterTargetDies || (this.currentNode != null && this.currentNode.Transition == PathingNode.Transitions.Jump))
			{
				this.windDownVelocity = this.lastTargetVelocity;
			}
			else
			{
				var viewport = Camera.main.WorldToViewportPoint(this.transform.position);

				// If viewport is on the outs, don't stop yet.
				if (viewport.y >= 0 && viewport.y <= 1)
				{
					// If viewport is within 15% of either edge. Oversized to avoid having threshold too sensitive.
					if ((viewport.x >= 0 && viewport.x <= 0.15f) || (viewport.x >= 0.85f && viewport.x <= 1))
					{
						// Windown down.
						this.windDownVelocity = Mathf.MoveTowards(this.windDownVelocity, 0, SlowDownDeceleration * Time.deltaTime);
					}
				}
			}

			x += this.windDownVelocity * Time.deltaTime;
		}

		var y = this.transform.position.y;

		if (this.currentNode != null)
		{
			// Progress past completed island nodes (they don't give enough tranitional info)
			// If there is no next node we'll continue along with the node we're already doint.
			// Most likely he's no longer bound to any island anyway. Shouldn't happen.
			while (this.currentNode.Next != null && this.currentNode.Next.Position.x < x)
			{
				this.currentNode = this.currentNode.Next;
			}

			if (this.currentNode.Next != null)
			{
				var amount = Mathf.Clamp01((x - this.currentNode.Position.x) / (this.currentNode.Next.Position.x - this.currentNode.Position.x));

				switch (this.currentNode.Transition)
				{
					default:
					case PathingNode.Transitions.Walk:
						y = Mathf.Lerp(this.currentNode.Position.y, this.currentNode.Next.Position.y, amount);
						this.lastJump = null;
						break;
					case PathingNode.Transitions.Jump:
						var distance = this.currentNode.Next.Position.x - this.currentNode.Position.x;
						// The gap is split into hops of about JumpDistance, at least one; for
						// example a 10 gap with JumpDistance 3 gives 3 hops.
						var amountCount = Mathf.Max(Mathf.RoundToInt(distance / JumpDistance), 1);
						var currentAmount = Mathf.Clamp(Mathf.FloorToInt(amount * amountCount), 0, amountCount - 1);
						var actualAmount = (amount * amountCount) % 1;

						// Only the first hop starts at the node height and only the last ends at
						// the next node; hops in between go from water to WaterDip below it.
						var startHeight = currentAmount == 0 ? this.currentNode.Position.y : Water.WaterHeight;
						var endHeight = currentAmount == amountCount - 1 ? this.currentNode.Next.Position.y : Water.WaterHeight - WaterDip;
						y = Mathf.Lerp(startHeight, endHeight, actualAmount) + Mathf.Abs(Mathf.Sin(amount * Mathf.PI * amountCount)) * JumpHeight;

						if (this.lastJump == null)
						{
							this.lastJump = currentAmount;
						}
						else
						{
							// A new hop index means a water touch, so a ripple and splash are made
							// and Skipped is raised.
							if (this.lastJump.Value != currentAmount)
							{
								if (this.Water == null)
								{
									this.Water = GameObject.FindObjectOfType<Water>();
								}
								if (this.Water != null)
								{
									var position = this.transform.position;
									position.y = Water.WaterHeight;
									this.Water.AddRipple(position, 0.5f, 4, 1, true);
									this.Water.PlaySplashSound(position, 0.5f);
								}

								this.lastJump = currentAmount;
								if (this.Skipped != null)
								{
									this.Skipped();
								}
							}
						}

						break;
				}
			}

		}

		this.transform.position = new Vector3(x, y, this.transform.position.z);

		info.CurrentPosition = this.transform.position;

		if (this.currentNode != null)
		{
			info.Transition = this.currentNode.Transition;
		}

		if (this.Updated != null)
		{
			this.Updated(info);
		}
	}

	public void UnbindFromIslands()
	{
		this.currentNode = null;
	}
}
