/*
 * Drives a sleeping chaser that wakes once the target animal runs far enough past it. Once awake,
 * it follows through a Follower placed behind the animal's own followers. BeginRound binds the
 * target, and EndRound sends the chef back to its start position and to sleep. Update sets
 * animator values and starts the celebration once the target is dead and the follower has stopped.
 */
using UnityEngine;

public class Chef : MonoBehaviour
{
	public Animator Animator;
	public Follower Follower;

	Animal target;

	Vector3 startPosition;
	Quaternion startRotation;

	public bool IsAwake;
	public bool IsCelebrating;
	public float WakeupDistance;

	public float SleepRotation = -90;

	protected void Start()
	{
		this.startPosition = this.transform.position;
		this.startRotation = this.transform.rotation;

		BeginSleep();
	}

	public void BeginRound(Animal animal)
	{
		Follower.Target = animal;
		this.target = animal;

		// Unbind from any islands so he knows nothing.
		Follower.UnbindFromIslands();
	}

	public void EndRound()
	{
		this.transform.position = startPosition;
		// Cleared so the first awake frame reports zero vertical velocity instead of a jump from
		// the reset position.
		this.lastPosition = null;

		Follower.Target = null;
		this.target = null;

		BeginSleep();
	}

	void BeginSleep()
	{
		IsAwake = false;
		IsCelebrating = false;
		Animator.SetTrigger("Sleep");
		this.transform.rotation = Quaternion.AngleAxis(SleepRotation, Vector3.up);
	}

	void BeginRunning()
	{
		IsAwake = true;
		IsCelebrating = false;
		Animator.SetTrigger("WakeUp");
		this.transform.rotation = startRotation;
	}

	void BeginCelebration()
	{
		IsCelebrating = true;
		Animator.Play("Celebrate");
		this.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
	}

	protected void Update()
	{
		if (!IsAwake && this.target != null && !this.target.TutorialActive)
		{
			// Wake up when animal gets close.
			if (this.target.Position.x > this.transform.position.x + WakeupDistance)
			{
				BeginRunning();
			}
		}

		this.Follower.enabled = IsAwake;

		if (this.Follower.Target != null)
		{
			this.Follower.FollowerIndex = this.Follower.Target.Followers.Count;
			// The extra gap keeps the chef ChaseDistance behind the target: ChaseDistance 10,
			// spacing 2 and 3 followers give 10 - 8 = 2.
			this.Follower.ExtraFollowDistance = Mathf.Max(0, this.Follower.Target.ChaseDistance - this.Follower.Target.FollowerSpacing * (this.Follower.Target.Followers.Count + 1));
		}

		if (IsAwake)
		{
			Vector3 velocity = Vector3.zero;

			if (lastPosition != null)
			{
				var delta = this.transform.position - lastPosition.Value;
				velocity = delta / Time.deltaTime;
			}

			lastPosition = this.transform.position;

			Animator.SetBool("IsJumping", this.Follower.IsJumping);
			Animator.SetFloat("VelocityY", velocity.y);
		}

		// Celebrate!
		if (IsAwake && this.Follower.Target.IsDead && !this.IsCelebrating && this.Follower.IsStopped)
		{
			BeginCelebration();
		}
	}

	private Vector3? lastPosition;
}
