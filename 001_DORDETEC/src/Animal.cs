/*
 * Player-controlled runner that moves across islands, jumps, skips off the water surface, dashes
 * through obstacles, loses and regains health, and respawns after a crash. Update does nothing
 * while Paused, which Awake sets; otherwise it ticks every countdown timer, applies water healing
 * and tutorial and achievement checks, calls base.Update, then refreshes animation, tilt and the
 * submerged state. UpdatePhysics sets velocity from speed targets and vertical forces before
 * handing movement to the base class. HealthFactor (HP over Features.HPMax) scales run speed, dash
 * speed, chase distance and camera distance, so damage slows the animal. Features and Visuals must
 * be assigned, for example through SetFeatures and SetVisuals, before unpaused updates, because
 * Update reads both without null checks.
 */
using UnityEngine;
using Rand = UnityEngine.Random;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DORDETEC;

public class Animal : Actor {
	/// <summary>
	/// Returned by HitObstacle: Destroy for trampled obstacles and for cages hit while not on a
	/// runner, Ignore while invulnerable, for a bubble-absorbed hit or a cage met while running,
	/// and TakeDamage when HP is lost or the hit kills.
	/// </summary>
	public enum HitResponses {
		Destroy,
		Ignore,
		TakeDamage,
	}

	public ChaseCamera ChaseCamera;
	public Bubble Bubble;
	public AnimalVisuals Visuals;
	public ParticleSystem Dust;
	public ParticleSystem DashDust;

	public event Action<Animal, Fruit> OnFruit;
	public event Action<Animal> OnDeath;
	public event Action<Animal, DangerousObstacle, HitResponses> OnObstacle;
	public event Action<Animal> OnSkip;
	public event Action<Animal> OnDash;

	public float Gravity;
	public float Buoyancy;
	public float WaterEntrySlowdownFactor;
	public float SplashVelocityThreshold;

	/// <summary>
	/// Countdown timers: a positive value means the state is active. Update decrements them, and
	/// the dash and trample timers are decremented by a scaled step.
	/// </summary>
	float dashTimer;
	float trampleTimer;
	float rageTimer;
	float damageInvulnerabilityTimer;

	/// <summary>
	/// Null while alive. StartCrashDeath sets it and Restart clears it, and IsDead and
	/// TimeSinceDeath are derived from it.
	/// </summary>
	public float? DeathTime;
	/// <summary>
	/// Each bubble absorbs one obstacle hit before HP is touched. SetBubbleCounter clamps it to
	/// 0..Features.BubblesFromWater.
	/// </summary>
	public int BubbleCounter;
	public float DeadDrag;

	public bool VariableJumpActive;
	public float JumpGroundGraceDuration;
	/// <summary>
	/// Reset by NotifyRunnerChanged whenever the runner changes. Whether it counts air time or
	/// ground time depends on IsGrounded.
	/// </summary>
	float timeSinceGroundedChanged;
	/// <summary>
	/// Refilled to Features.AirJumpMax every grounded frame and on each water skip.
	/// </summary>
	int airJumps;
	public float SwimDepth;
	public float SkipGraceAbove;
	public float SkipGraceBelow;
	public float DashVerticalVelocityFactor;
	public float DashGravityFactor;
	public float DashBurstFactor;

	public bool CanVariantDash;
	public float VariantDashTimerFactor;
	public bool VariableDashActive;
	public DamageEffect DamageEffectPrefab;
	public float CagedRotation {
		get {
			return Visuals.CagedRotation;
		}
	}

	public bool Paused { get; set; }

	public bool JumpInput { get { return heroInput != null ? heroInput.Jump.IsActive : false; } }
	public bool DashInput { get { return heroInput != null ? heroInput.Dash.IsActive : false; } }
	/// <summary>
	/// Boost is truncated, so a value of 0.9 does not allow a dash. At least one whole unit is
	/// needed.
	/// </summary>
	public bool IsDashReady { get { return (int)Boost > 0; } }
	public bool IsDashing { get { return dashTimer > 0; } }
	public bool IsTrampling { get { return trampleTimer > 0; } }
	public bool IsAngry { get { return rageTimer > 0; } }
	public bool IsInDamageInvulnerability { get { return damageInvulnerabilityTimer > 0; } }
	public bool IsVulnerable { get { return !IsAngry && !IsInDamageInvulnerability; } }
	public float TimeSinceDeath { get { return DeathTime != null ? Time.time - DeathTime.Value : 0; } }
	public bool IsDead { get { return DeathTime != null; } }
	/// <summary>
	/// True only when the animal is dead and StartReviving has no revives left to spend.
	/// </summary>
	public bool IsGameOver { get { return IsDead && ReviveCounter <= 0; } }
	public float TrampleDuration;

	/// <summary>
	/// Returns a large sentinel when grounded, so comparisons such as the jump grace check fail for
	/// the wrong state.
	/// </summary>
	public float TimeInAir {
		get {
			return IsGrounded ? 1000 : timeSinceGroundedChanged;
		}
	}
	public float TimeOnGround {
		get {
			return IsGrounded ? timeSinceGroundedChanged : 10000;
		}
	}
	/// <summary>
	/// Allows a ground jump shortly after leaving the ground. For example, 0.05 s airborne with a
	/// grace of 0.1 s still counts as grounded.
	/// </summary>
	public bool IsGroundedForJump {
		get {
			return IsGrounded || TimeInAir < JumpGroundGraceDuration;
		}
	}

	public float Boost;
	public float TimeSinceBoost { get { return Time.time - lastBoostTime; } }
	public float TimeSinceObstacle { get { return Time.time - lastObstacleTime; } }
	/// <summary>
	/// NaN until the first dash, so TimeSinceBoost is NaN and any comparison against it is false.
	/// </summary>
	float lastBoostTime = float.NaN;
	float lastSplashTime;
	float lastObstacleTime;
	float megaBoostTimer;

	float reviveTimer;
	public int ReviveCounter;
	public float ReviveDuration;
	public float ReviveInvulnerabilityDuration;

	public float HP;
	public float waterHeal;

	bool tutorialActive;
	float tutorialEnd;
	public bool IsMegaBoostActive { get { return megaBoostTimer > 0; } }
	public bool IsReviving { get { return reviveTimer > 0; } }

	public int HPMax { get { return Features.HPMax; } }
	/// <summary>
	/// For example, HP 2 with HPMax 4 gives 0.5. With RunSpeedMin 8 and RunSpeedMax 12, Speed is
	/// then 10.
	/// </summary>
	public float HealthFactor { get { return Mathf.Clamp01(HP / HPMax); } }
	public float Speed { get { return Mathf.Lerp(Features.RunSpeedMin, Features.RunSpeedMax, HealthFactor); } }
	public float DashDuration { get { return Features.DashDuration; } }
	public float DashSpeed { get { return Mathf.Lerp(Features.DashSpeedMin, Features.DashSpeedMax, HealthFactor); } }
	public float Acceleration { get { return Features.Acceleration; } }
	public float Deceleration { get { return Features.Deceleration; } }
	public float ChaseDistance { get { return Mathf.Lerp(Features.ChaseDistanceMin, Features.ChaseDistanceMax, HealthFactor); } }
	public float CameraDistance { get { return Mathf.Lerp(Features.CameraDistanceMin, Features.CameraDistanceMax, HealthFactor); } }
	public int BoostMax { get { return Features.BoostMax; } }
	public int StartingBoost { get { return 1; } }
	public bool TutorialActive { get { return tutorialActive; } }
	public float TutorialEndX { get { return tutorialEnd; } }
	public bool IsMagnetic { get { return magnetTimer > 0; } }

	float currentTilt;
	public float AirTiltRate;
	public float TiltRate;

	public AudioSource MovementAudioSource;
	public AudioSource FruitAudioSource;
	public AudioClip FruitPickupSound;
	public AudioClip FruitComboSound;
	public float FruitPickupPitchDuration;
	public float FruitPickupPitchBonus;
	int fruitPickupPitchAmount;
	float fruitPickupPitchTimer;

	public AudioClip JumpSound;
	public AudioClip DoubleJumpSound;
	public AudioClip DashSound;
	public AudioClip CrashSound;
	public AudioClip LandSound;
	public AudioClip SinkSound;
	public AudioClip BoostReadySound;
	public SoundGenerator CriticalHPSound;
	public SoundGenerator DeathSplashSound;
	public int SkipsInARow;
	public int FruitBonusPeriod;
	int fruitBonusCounter;

	HeroInputs heroInput;

	public int FruitScoreMultiplier;
	public float MagnetDuration;
	float magnetTimer;

	public AnimalFeatures Features;
	public StatCounter RunStats;

	public float GameTime;
	public bool ThornIn60SecondsCheck;

	/// <summary>
	/// Clones this prefab and hands the island set to the clone, not to the prefab.
	/// </summary>
	public Animal Instantiate(IslandCollection islandCollection) {
		var animal = Instantiate (this).GetComponent<Animal> ();
		animal.IslandCollection = islandCollection;
		return animal;
	}

	/// <summary>
	/// Destroys the previous Features object first. With clone false the given object itself is
	/// adopted and reparented under this animal.
	/// </summary>
	public void SetFeatures(AnimalFeatures featuresPrefab, bool clone) {
		if (Features != null) {
			Destroy (Features.gameObject);
			Features = null;
		}

		if (clone) {
			Features = Instantiate (featuresPrefab);
		} else {
			Features = featuresPrefab;
		}

		Features.transform.parent = transform;
	}
	/// <summary>
	/// Also zeroes the local transform, so the visuals sit exactly on the animal's origin.
	/// </summary>
	public void SetVisuals(AnimalVisuals visualsPrefab, bool clone) {
		if (Visuals != null) {
			Destroy (Visuals.gameObject);
			Visuals = null;
		}

		if (clone) {
			Visuals = Instantiate (visualsPrefab);
		} else {
			Visuals = visualsPrefab;
		}

		Visuals.transform.parent = transform;
		Visuals.transform.localPosition = Vector3.zero;
		Visuals.transform.localRotation = Quaternion.identity;
		Visuals.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Uses a point 4 units to the local left of the root bone. Water-level checks, splashes and
	/// the gizmo measure from here.
	/// </summary>
	Vector3 GetVisualCenter() {
		if (Visuals == null)
			return transform.position;
		
		Transform rootBone = Visuals.RootBone;
		return rootBone == null ? Visuals.transform.position : rootBone.TransformPoint (Vector3.left * 4);
	}

	protected void Awake() {
		if (heroInput == null) {
			heroInput = GetComponent<HeroInputs> ();
		}
		Paused = true;
	}
	/// <summary>
	/// Restart calls this too, so bubbles, GameTime and the 60-second thorn check reset on every
	/// respawn.
	/// </summary>
	protected override void Start() {
		SetBubbleCounter (0);
		Velocity = new Vector2 (GetTargetVelocityX (), 0);
		GameTime = 0f;
		ThornIn60SecondsCheck = false;
		base.Start ();
	}
	protected override void Update() {
		if (Paused)
			return;

		// Landing ends the skip streak, refills air jumps and resets the water-heal budget for the
		// next swim.
		if (IsGrounded) {
			SkipsInARow = 0;
			airJumps = Features.AirJumpMax;
			waterHeal = 0;
		} else {
			if (IsInWater) {
				// Healing per swim is capped. With a max of 1 and a rate of 2 per second, HP rises
				// for 0.5 s and then stops until the animal is grounded again.
				if (waterHeal < Features.WaterHealingMax) {
					float increment = Mathf.Min (Time.deltaTime * Features.WaterHealingRate, Features.WaterHealingMax - waterHeal);
					if (increment > 0) {
						waterHeal += increment;
						HP = Mathf.Clamp (HP + increment, 0, HPMax);
					}
				}
			}
		}

		var customMaterial = Visuals.GetComponentInChildren<Renderer>().material;
		// Blinks while invulnerable: the timer times 10 is truncated, and even values show 0.7
		// white. A timer of 0.35 gives 3, which is odd, so the frame shows nothing. The state
		// toggles every 0.1 s.
		float vulnerabilityFlicker = damageInvulnerabilityTimer > 0 ? (int)(damageInvulnerabilityTimer * 10) % 2 < 1 ? 1 : 0 : 0;
		customMaterial.SetColor("_PremultColor", Color.white * vulnerabilityFlicker * 0.7f);

		// SetTutorial(true) puts the end at float.MaxValue, so the tutorial lasts until
		// SetTutorialEnd gives a real x. Crossing that x grants the starting boost.
		if (tutorialActive) {
			if (transform.position.x >= tutorialEnd ) {
				tutorialActive = false;
				Boost = StartingBoost;

			}
		}

		// While the dash button is held, dash and trample drain at VariantDashTimerFactor speed. A
		// factor of 0.5 makes them last twice as long in seconds.
		float variableTimer = Time.deltaTime;
		if (VariableDashActive) {
			
			variableTimer *= VariantDashTimerFactor;
		}
		dashTimer -= variableTimer;
		trampleTimer -= variableTimer;

		rageTimer -= Time.deltaTime;
		damageInvulnerabilityTimer -= Time.deltaTime;
		fruitPickupPitchTimer -= Time.deltaTime;
		reviveTimer -= Time.deltaTime;
		megaBoostTimer -= Time.deltaTime;
		magnetTimer -= Time.deltaTime;
		timeSinceGroundedChanged += Time.deltaTime;
		GameTime += Time.deltaTime;
		// Runs once, when GameTime first passes 60 s. The achievement needs both bramble counters,
		// which HitObstacleInternal builds from obstacle.Identifier, to be zero.
		if (ThornIn60SecondsCheck == false) {
			if(GameTime > 60f) {
				ThornIn60SecondsCheck = true;
				if(RunStats.GetValue("BramblesHit") == 0 && RunStats.GetValue("BramblesSmashed") == 0) {
					Social.UnlockAchievement("NoThornsBefore60");
				}
			}
		}

		// The pickup pitch ramp restarts once FruitPickupPitchDuration passes without a fruit.
		if (fruitPickupPitchTimer <= 0) {
			fruitPickupPitchAmount = 0;
		}

		base.Update ();

		

		UpdateAnimation ();

		RunStats.ChangeMax ("DistanceRun", Mathf.FloorToInt(transform.localPosition.x));
		currentTilt = Easing.PowerEase (currentTilt, GetTargetTilt (), 1.5f, (IsGrounded ? TiltRate : AirTiltRate) * Time.deltaTime);

		var visualCenter = GetVisualCenter ();
		var waterHeight = RequireWater ().GetWaveHeightAt (visualCenter.x, visualCenter.z);
		// Hysteresis: the animal becomes submerged below the wave height plus 0.2 and surfaces
		// only above plus 0.5, and between those it keeps its state. More than 0.6 s after death
		// it counts as submerged regardless of height.
		if (visualCenter.y < waterHeight + 0.2f || TimeSinceDeath > 0.6f) {
			NotifySubmerged (true);
		} else if (visualCenter.y > waterHeight + 0.5f) {
			NotifySubmerged (false);
		}
	}
	bool wasSubmerged;
	/// <summary>
	/// More than 0.3 s after a crash, an animal that is already under stays under. Entering the
	/// water splashes only after a crash or when falling faster than 3 units per second. While
	/// submerged and alive, a pooled wake follows the root bone, and clearing Tracking releases it.
	/// </summary>
	void NotifySubmerged(bool submerged) {
		bool afterCrash = IsDead && TimeSinceDeath > 0.3f;
		if (afterCrash && wasSubmerged)
			submerged = true;
		if (wasSubmerged != submerged) {
			if (submerged) {
				if (afterCrash || Velocity.y < -3f)
					DoSplash (false);
				if (afterCrash)
					DeathSplashSound.Play (null, 1, 0);
			}

			wasSubmerged = submerged;
		}
		if (submerged && !IsDead) {
			if (wake == null) {
				Water water = RequireWater ();
				wake = ManagedPool.Instantiate (water.WakePrefab);
				wake.gameObject.SetActive (true);

				var rootBone = Visuals.RootBone;
				wake.Tracking = rootBone == null ? transform : rootBone;
			}
		} else {
			if (wake != null) {
				wake.Tracking = null;
			}
			wake = null;
		}
	}

	/// <summary>
	/// Splashes closer together in time than RunningInterpolationDuration are dropped.
	/// </summary>
	void DoSplash(bool isSkip) {
		if (Time.time < lastSplashTime + RunningInterpolationDuration)
			return;

		lastSplashTime = Time.time;

		var water = RequireWater ();
		if (water != null) {
			var center = GetVisualCenter ();
			center.y = Water.WaterHeight;
			water.AddRipple (center, 0.5f, 4, 1, isSkip);
			this.Water.PlaySplashSound (center, 1f);
		}
	}

	Wake wake;

	/// <summary>
	/// An action's input is consumed only when the attempt succeeds. A failed jump is not consumed,
	/// so NotifyWaterState can still act on it.
	/// </summary>
	protected override void UpdateInputs() {
		var input = heroInput;
		if (input.Jump.IsWaiting && AttemptJump()) {
			input.Jump.Consume();
		}
		if (input.Dash.IsWaiting && AttemptDash()) {
			input.Dash.Consume();
		}
		base.UpdateInputs ();
	}

	void UpdateAnimation() {
		Visuals.Animator.SetBool ("IsDashing", IsDashing);
		Visuals.Animator.SetBool ("IsGrounded", IsGrounded);
		Visuals.Animator.SetBool ("IsSwimming", !IsGrounded && SubmergedAmount > 0);
		Visuals.Animator.SetFloat ("VelocityY", Velocity.y);
		// The visuals stay upright while dashing or dead. Otherwise they take the eased slope
		// tilt, which is in radians.
		if (IsDashing || IsDead) {
			Visuals.transform.localRotation = Quaternion.identity;
		} else {
			Visuals.transform.localRotation = Quaternion.EulerRotation (0, 0, currentTilt);
		}
		if (!IsGrounded || IsInWater) Dust.Stop ();
		if (!IsDashing || !IsGrounded) DashDust.Stop ();
	}

	/// <summary>
	/// The skip window is y relative to the water in the range (-SkipGraceBelow, SkipGraceAbove].
	/// With 0.5 above and 0.3 below, a y of water+0.2 is a skip and needs no ground or air jump.
	/// Off the ground and outside the window, an air jump is spent or the attempt fails.
	/// </summary>
	public bool AttemptJump() {
		if (IsDead)
			return false;

		var distFromWaterSurface = Position.y - Water.WaterHeight;
		bool wasSkip = distFromWaterSurface <= SkipGraceAbove && distFromWaterSurface > -SkipGraceBelow;
		bool wasAir = false;
		if (!IsGroundedForJump && !wasSkip) {
			if (airJumps > 0) {
				airJumps--;
				wasAir = true;
			} else {
				return false;
			}
		}

		// The lunge bonus multiplies x speed but is capped at twice the target. Vertical speed is
		// JumpVelocity or SkipVelocity, scaled by AirJumpFactor for air jumps.
		Velocity = new Vector2 (Mathf.Min (Velocity.x * (1 + Features.JumpingLungeSpeedFactorBonus), GetTargetVelocityX () * 2), (!wasSkip ? Features.JumpVelocity : Features.SkipVelocity) * (wasAir ? Features.AirJumpFactor : 1));
		// Only jumps that are not skips can be cut short by releasing the button (see
		// UpdatePhysics).
		if (wasSkip) {
			VariableJumpActive = false;
		} else {
			VariableJumpActive = true;


		}
		
		Runner = null;
		AudioSource.PlayClipAtPoint (JumpSound, transform.position);

		if (VibrationManager.Instance != null) {
			VibrationManager.Instance.VibrateSmall();
		}

		// A skip made while not grounded refills air jumps and adds a full turn to the tilt.
		// Easing back toward the airborne target of 0 therefore spins the visuals. It also snaps
		// the animal just above the water and refills bubbles.
		if (!IsGroundedForJump && wasSkip) {
			airJumps = Features.AirJumpMax;

			currentTilt = currentTilt % (Mathf.PI * 2) + 2 * Mathf.PI;

			Vector3 newPos = transform.position;
			newPos.y = Water.WaterHeight + 0.001f;
			transform.position = newPos;

			DoSplash(wasSkip);
			SetBubbleCounter(Mathf.Max(BubbleCounter, Features.BubblesFromWater));

			if (OnSkip != null)
				OnSkip (this);
		}
		RunStats.Increment (wasSkip ? "Skips" : "Jumps", 1);

		if (wasSkip) {
			SkipsInARow += 1;
			RunStats.ChangeMax ("SkipsInARow", SkipsInARow);
		}

		return true;
	}
	/// <summary>
	/// Mega boost dashes cost nothing; otherwise a dash costs one boost unit. Trampling outlasts
	/// the dash by TrampleDuration. The burst speed DashSpeed×DashBurstFactor is then eased back
	/// toward DashSpeed by UpdatePhysics.
	/// </summary>
	public bool AttemptDash() {
		if (IsDead || IsDashing)
			return false;
		

		if (IsMegaBoostActive || IsDashReady) {
			if (!IsMegaBoostActive) {
				Boost = Mathf.Max (Boost - 1, 0);
			}

			dashTimer = Features.DashDuration;
			lastBoostTime = Time.time;

			trampleTimer = Mathf.Max (Features.DashDuration + TrampleDuration, trampleTimer);
			VariableDashActive = true;

			Velocity = new Vector2 (DashSpeed * DashBurstFactor, Velocity.y * DashVerticalVelocityFactor);
			RunStats.Increment ("Dashes", 1);
			AudioSource.PlayClipAtPoint (DashSound, transform.position);
			VibrationManager.Instance.VibrateSmall ();
			if (OnDash != null)
				OnDash (this);

			if (ChaseCamera != null)
				ChaseCamera.Shake (0.05f, 0.5f);

			if (IsGrounded) {
				DashDust.Play ();
			}

			return true;
		}
		return false;
		
	}

	/// <summary>
	/// Solves dy + b·t + a·t²/2 = 0. For example, a = -10, b = 0 and a height 5 above y give (0 -
	/// 10) / -10 = 1 s. If the height is never reached, the square root is of a negative number and
	/// the result is NaN.
	/// </summary>
	public float EstimateTimeUntilHit(float y) {
		float dy = Position.y - y;
		float b = Velocity.y;
		float a = GetVerticalForce ();
		return (-b - Mathf.Sqrt(b * b - 2 * a * dy)) / a;
	}
	public float EstimateYAt(float x) {
		float dx = x - Position.x;
		float time = dx / Velocity.x;
		// Adds the force term as the velocity integration in UpdatePhysics does; Velocity.x of
		// zero divides by zero.
		return Position.y + Velocity.y * time + GetVerticalForce () * time * time / 2;
	}

	protected override void UpdatePhysics(float dt) {
		//We calculate velocity here so that we're performing the correct calculations
		//before allowing the superclass to perform the actual movement... in case there's
		//a last moment collision coming
		if (!IsDead) {
			//Changed this to no longer regen health if invulnerability from starting jump/boost
			if (damageInvulnerabilityTimer <= 0) {
				HP = Mathf.Clamp (HP + Features.HPRegen * dt, 0, HPMax);
			}

			if (!IsGrounded) {
				if (Velocity.y > 0) {
					// Releasing jump while rising halves vertical speed once, for example from 10
					// to 5, and ends the variable jump.
					if (VariableJumpActive && !JumpInput) {
						if (Velocity.y > 0) {
							Velocity = Vector2.Scale (Velocity, new Vector2 (1, 0.5f));
						}

						VariableJumpActive = false;
					}


				} else {
					VariableJumpActive = false;
				}
			} else {
				VariableJumpActive = false;
			}
			// A variable dash stays active only while the button is held throughout the dash.
			if (IsDashing) {
				if (!DashInput) {
					VariableDashActive = false;
				}
			} else {
				VariableDashActive = false;
			}
		} else {
			// A dead body drifts toward z = -1.5 at 3 units per second.
			var pos = transform.position;
			pos.z = Mathf.MoveTowards (pos.z, -1.5f, 3 * dt);
			transform.position = pos;
		}

		Vector2 velocity = Velocity;

		float targetVelocityX = GetTargetVelocityX ();

		if (velocity.x != targetVelocityX) {
			// Acceleration applies when speeding up and Deceleration when slowing down, and
			// neither overshoots the target.
			velocity.x = Mathf.MoveTowards (velocity.x, targetVelocityX, (targetVelocityX > velocity.x ? Acceleration : Deceleration) * dt);
		}
		if (!IsGrounded) {
			velocity.y += GetVerticalForce () * dt;

			//Modulate the vertical speed by the "water drag"
			float waterDrag = SubmergedAmount * Mathf.Clamp01 (0.3f - velocity.y / 8);
			// Fully submerged, falling at -8 gives a drag of 1, which zeroes vertical speed. At
			// rest the drag is 0.3, and rising faster than 2.4 gives none.
			if (waterDrag > 0) {
				velocity.y *= Mathf.Pow (1 - waterDrag, Time.deltaTime * 5);
			}
		}
		Velocity = velocity;

		// Only a live animal moves through the base class. A dead one is integrated directly, with
		// vertical damping in water.
		if (!IsDead) {
			base.UpdatePhysics (dt);

		} else {
			//Water drag!
			if (IsInWater)
				Velocity = Vector2.Scale (Velocity, new Vector2 (1, 1 - dt * 4));
			Position += Velocity * dt;
		}
	}

	/// <summary>
	/// Entering water scales vertical speed by WaterEntrySlowdownFactor and refills bubbles,
	/// creating the bubble visual if there were none. It then retries a waiting jump so a skip can
	/// trigger on contact.
	/// </summary>
	protected override void NotifyWaterState(bool inWater) {
		if (inWater) {
			Velocity = new Vector2 (Velocity.x, Velocity.y * WaterEntrySlowdownFactor);
			if (Features.BubblesFromWater > 0) {
				if (BubbleCounter == 0) {
					Bubble.Create ();
				}
				BubbleCounter = Mathf.Max (BubbleCounter, Features.BubblesFromWater);
			}
		}

		if (heroInput != null && heroInput.Jump.IsWaiting && AttemptJump ()) {
			heroInput.Jump.Consume ();
		}
		base.NotifyWaterState (inWater);
	}

	/// <summary>
	/// Each runner change restarts the grounded timer. A new runner triggers landing effects and
	/// the wall check in NotifySegment.
	/// </summary>
	protected override void NotifyRunnerChanged(IslandRunner oldRunner, IslandRunner newRunner) {
		base.NotifyRunnerChanged (oldRunner, newRunner);
		if (newRunner != null) {
			StartRunning (newRunner);
			NotifySegment (newRunner, newRunner.Gradient);
		}
		timeSinceGroundedChanged = 0;
	}

	/// <summary>
	/// On an upward wall it probes the wall's height ahead. The height is 10 times one minus
	/// RayCast's result, so a result of 0.95 gives 0.5. A dash climbs up to 1.5 units and a run up
	/// to 0.8, by advancing the runner up to 10 times until it reaches ground; otherwise the animal
	/// crashes and detaches.
	/// </summary>
	protected override void NotifySegment(IslandRunner runner, Vector2 gradient) {
		if (IslandRunner.IsWall (gradient) && gradient.y > 0) {
			bool canClimb = false;
			Island island = runner.Island;
			Vector2 hitGradient;
			Vector2 runnerLocal = runner.Position - island.Position;
			Vector2 animalLocal = Position - island.Position;
			float wallHeight = 10 * (1 - island.RayCast (new Vector3 (runnerLocal.x + RunningInterpolationDuration, animalLocal.y + 10, 0), Vector3.down * 10, 0, out hitGradient));
			if (IslandRunner.IsWall (hitGradient)) {
				if (IsDashing) {
					canClimb = wallHeight <= 1.5f;
				} else {
					canClimb = wallHeight <= 0.8f;
				}
			}
			Debug.Log (wallHeight);

			if (canClimb) {
				for (int i = 0; i < 10 && !IslandRunner.IsGround (runner.Gradient); i++) {
					runner.ProgressX (float.PositiveInfinity);
				}
			} else {
				if (gradient.y > 0) {
					StartCrashDeath ();
				} else {
					StartFalling ();
				}
				Runner = null;
			}
		}
		base.NotifySegment (runner, gradient);
	}

	/// <summary>
	/// While reviving, speed grows as the timer drains: the start gives 0 and halfway gives half
	/// speed. A dead animal keeps its x speed in the air and loses DeadDrag per second in water.
	/// </summary>
	float GetTargetVelocityX() {
		if (!IsDead) {
			float targetVelocityX;

			if (IsDashing) {
				targetVelocityX = DashSpeed;
			} else {
				targetVelocityX = Speed;
			}

			if (VariableJumpActive) {
				targetVelocityX *= 1f + Features.JumpingLungeSpeedFactorBonus;
			}

			if (IsReviving) {
				targetVelocityX *= 1 - Mathf.Clamp01 (reviveTimer / ReviveDuration);
			}

			return targetVelocityX;
		} else {
			if (IsInWater) {
				
				return Mathf.MoveTowards (Velocity.x, 0, DeadDrag * Time.deltaTime);
			} else {
				
				return Velocity.x;
			}
		}
	}

	/// <summary>
	/// Falling scales gravity by one minus the fall mitigation bonus. Below y = 0, buoyancy grows
	/// with SubmergedAmount and holding jump adds the paddle force. Dashing scales the whole
	/// result.
	/// </summary>
	public float GetVerticalForce() {
		float gravity = Gravity;
		if (Velocity.y < 0)
			gravity *= 1f - Features.FallMitigationFactorBonus;
		
		if (Position.y < 0) {
			gravity += Buoyancy * SubmergedAmount;
			if (JumpInput && !IsDead) {
				gravity += WaterPaddleForce;
			}
		}
		if (IsDashing)
			gravity *= DashGravityFactor;
		return gravity;
	}

	/// <summary>
	/// The slope angle of the runner's gradient, in radians, is the target tilt on ground; in the
	/// air the target is 0.
	/// </summary>
	float GetTargetTilt() {
		if (!IsGrounded)
			return 0;
		
		return Mathf.Atan2 (Runner.Gradient.y, Runner.Gradient.x);
	}

	/// <summary>
	/// Landing clears vertical speed. Outside the water the tilt is wrapped and given a full extra
	/// turn before easing toward the slope angle.
	/// </summary>
	public void StartRunning(IslandRunner runner) {
		Velocity = new Vector2(Velocity.x, 0);

		if (!IsInWater) {
			currentTilt = (currentTilt + Mathf.PI) % (Mathf.PI * 2) - Mathf.PI;
			currentTilt += Mathf.PI * 2;
		}
		if (!Paused  && MovementAudioSource != null) {
			MovementAudioSource.PlayOneShot (LandSound);
		}
		Bubble.Wobble (0.5f);
		Dust.Play ();
	}

	void StartFalling() {

	}

	public float WaterPaddleForce = 200;

	/// <summary>
	/// Bounces the body back at half the incoming speed, overriding the fixed speed of 3 that
	/// StartCrashDeath sets.
	/// </summary>
	public void StartObstacleDeath() {
		if (IsDead)
			return;
		var incomingX = Velocity.x;
		StartCrashDeath();

		Velocity = new Vector2 (-incomingX * 0.5f, Velocity.y);
	}
	/// <summary>
	/// Repeat calls do nothing once dead. It detaches from the runner, clears bubbles and starts
	/// the revive coroutine.
	/// </summary>
	public void StartCrashDeath() {
		if (IsDead)
			return;

		Visuals.Animator.SetTrigger ("Crash");
		if (ChaseCamera != null) ChaseCamera.Shake(0.2f, 0.3f);
		Velocity = new Vector2(Mathf.Sign(Velocity.x) * -3, Velocity.y);
		DeathTime = Time.time;
		Runner = null;

		MovementAudioSource.clip = CrashSound;
		MovementAudioSource.Play();

		SetBubbleCounter(0);

		StartCoroutine("StartReviving");

		if (VibrationManager.Instance != null) {
			VibrationManager.Instance.Vibrate();
		}


	}

	/// <summary>
	/// After 2 s it spends one revive if any remain. It starts from the last pathed island in the
	/// list and switches to any pathed island that begins ahead of the animal and further left than
	/// the current choice. The animal respawns just above that island's first path point, with a
	/// speed ramp and invulnerability.
	/// </summary>
	public IEnumerator StartReviving() {
		yield return new WaitForSeconds(2);

		if (ReviveCounter <= 0)
			yield break;
		ReviveCounter--;
		Debug.Log ("Starting revival...");
		VibrationManager.Instance.Vibrate ();
		Island targetIsland = null;
		for (int i = IslandCollection.Islands.Count - 1; i >= 0; i--) {
			var island = IslandCollection.Islands [i];
			if (island.Pathing == null)
				continue;
			if (targetIsland != null) {
				if (!(island.LeftX > Position.x && targetIsland.LeftX > island.LeftX))
					continue;
			}
			targetIsland = island;
		}

		Restart (targetIsland.Position + targetIsland.Pathing[0].LocalPosition + new Vector2(0, Radius + 0.05f));
		reviveTimer = ReviveDuration;
		damageInvulnerabilityTimer = Mathf.Max(damageInvulnerabilityTimer, ReviveInvulnerabilityDuration);
	}
	/// <summary>
	/// Respawns 10 units up at the current x.
	/// </summary>
	public void Revive() {
		Restart (new Vector2(Position.x, 10));
		Velocity = new Vector2(GetTargetVelocityX(), 0);
	}

	/// <summary>
	/// Restores full HP and StartingBoost, clears every action timer and destroys all followers.
	/// </summary>
	public void Restart(Vector2 position) {
		transform.position = new Vector3 (position.x, position.y, 0);
		HP = HPMax;
		DeathTime = null;

		dashTimer = trampleTimer = rageTimer = damageInvulnerabilityTimer = 0;
		currentTilt = 0;
		Velocity = new Vector2(GetTargetVelocityX(), 0);
		transform.rotation = Quaternion.identity;

		Boost = StartingBoost;

		Visuals.Reset ();
		Start ();
		UpdateAnimation ();
		Visuals.Animator.SetTrigger ("Start");

		for (int i = 0; i < Followers.Count; i++) {
			Destroy (Followers [i].gameObject);
		}
		Followers.Clear ();
	}

	/// <summary>
	/// In the tutorial the fruit's FruitGranted is zeroed on the fruit itself. The pickup pitch
	/// climbs by FruitPickupPitchBonus per fruit in a streak. The boost-ready sound is pitched by
	/// the whole boost level reached.
	/// </summary>
	public void PickupFruit(Fruit fruit, bool wasCombo) {

		

		RunStats.Increment ("FruitGathered", 1);
		if (tutorialActive)
			fruit.FruitGranted = 0;

		var oldBoost = (int)Boost;
		Boost = Mathf.Min(Boost + Features.BoostPerFruit * fruit.BoostGranted, BoostMax);

		fruitPickupPitchAmount += 1;
		fruitPickupPitchTimer = FruitPickupPitchDuration;
		FruitAudioSource.clip = FruitPickupSound;
		FruitAudioSource.pitch = 1 + FruitPickupPitchBonus * fruitPickupPitchAmount;
		FruitAudioSource.Play();

		if ((int)Boost != oldBoost) {
			SoundSourcePool.Instance.Play (BoostReadySound, Vector3.zero, 1, 1 + ((int)Boost - 1) * RunningInterpolationDuration);
		}

		int onFruitMultiplier = 1;

		// Every FruitBonusPeriod-th fruit raises OnFruit twice. With a period of 5, fruits 5 and
		// 10 count double.
		if (FruitBonusPeriod > 0) {
			fruitBonusCounter += 1;
			if (fruitBonusCounter >= FruitBonusPeriod) {
				onFruitMultiplier =  onFruitMultiplier + 1;
				fruitBonusCounter = 0;
			}

		}


		for (int i = 0; i < onFruitMultiplier; i++) {
			if (OnFruit != null) {
				OnFruit (this, fruit);
			}
		}

	
	}

	/// <summary>
	/// Clamps to 0..BubblesFromWater. Rising from 0 creates the bubble visual, reaching 0 pops it,
	/// and an unchanged value does nothing.
	/// </summary>
	public void SetBubbleCounter(int value) {
		value = Mathf.Clamp (value, 0, Features.BubblesFromWater);

		if (value == BubbleCounter)
			return;
		
		if (BubbleCounter == 0) {
			Bubble.Create ();
		}

		BubbleCounter = value;

		if (BubbleCounter == 0) {
			Bubble.Pop ();
		}
	}

	public HitResponses HitObstacle(DangerousObstacle obstacle) {
		HitResponses response = HitObstacleInternal(obstacle);
		if(OnObstacle != null)
			OnObstacle(this, obstacle, response);
		return response;
	}

	/// <summary>
	/// Checks run in order: trampling destroys the obstacle (brambles and hives grant boost), then
	/// invulnerability ignores the hit, then cages, then bubbles absorb it, then HP. At HP 1.3 a
	/// hit leaves 0.3 and plays the critical sound, and the next hit kills. In the tutorial the
	/// damage branch is always taken, so HP floors at 0 without death.
	/// </summary>
	HitResponses HitObstacleInternal(DangerousObstacle obstacle) {
		if (IsTrampling) {
			if (obstacle.GetComponent<Bramble> () != null) {
				Boost = Mathf.Clamp (Boost + Features.BoostFromSmashingBrambles, 0, BoostMax);
			}
			if (obstacle.GetComponent<Hive> () != null) {
				Boost = Mathf.Clamp (Boost + Features.BoostFromSmashingHives, 0, BoostMax);
			}

			RunStats.Increment (obstacle.Identifier + "sSmashed", 1);
			return HitResponses.Destroy;
		}

		if (!IsVulnerable)
			return HitResponses.Ignore;

		if (obstacle.GetComponent<Cage> () != null) {
			if(Runner == null)
				return HitResponses.Destroy;
			else
				return HitResponses.Ignore;
		}
		if (BubbleCounter > 0) {
			SetBubbleCounter(BubbleCounter - 1);
			VibrationManager.Instance.Vibrate ();
			RunStats.Increment (obstacle.Identifier + "sHit", 1);
			return HitResponses.Ignore;
		}

		lastObstacleTime = Time.time;
		if (HP > 0.5f || tutorialActive) {
			HP = Mathf.Clamp(HP - 1, 0, HPMax);
			var de = Instantiate (DamageEffectPrefab).GetComponent<DamageEffect> ();
			de.transform.parent = transform;
			damageInvulnerabilityTimer = Mathf.Max(Features.DamageInvulnerability, damageInvulnerabilityTimer);
			VibrationManager.Instance.Vibrate();

			if(HP <= 0.5f) {
				CriticalHPSound.Play (transform.position);
			}
			
		} else {
			HP = 0;
			
			StartObstacleDeath();
		}
		RunStats.Increment (obstacle.Identifier + "sHit", 1);
		if (ChaseCamera != null)
			ChaseCamera.Shake (0.2f, 0.2f);
		return HitResponses.TakeDamage;
	}

	public void NotifyRescue() {
		HP = Mathf.Clamp (HP + Features.HealthFromAnimals, 0, HPMax);
	}

	public void SetTutorial(bool active) {
		if (active) {
			tutorialActive = true;
			tutorialEnd = float.MaxValue;
			Boost = 0;
		} else {
			tutorialActive = false;
			tutorialEnd = 0;
		}
	}
	public void SetTutorialEnd(float x) {
		tutorialEnd = x;
	}

	/// <summary>
	/// Max keeps a longer remaining magnet time from being shortened.
	/// </summary>
	public void GrantMagnet() {
        magnetTimer = Mathf.Max(magnetTimer, MagnetDuration);
	}
	/// <summary>
	/// Fills boost and makes dashes free until the timer runs out.
	/// </summary>
	public void GrantMegaBoost(float duration) {
		Boost = BoostMax;
		megaBoostTimer = Mathf.Max(megaBoostTimer, duration);
	}
	public void GrantScoreMultiplier() {
		FruitScoreMultiplier += 1;
	}

	public float FollowerSpacing;
	public List<Follower> Followers;
	/// <summary>
	/// The newest follower goes to the front and indices are renumbered, so FollowerIndex 0 is
	/// always the latest one added.
	/// </summary>
	public void AddFollower(Follower follower) {
		Followers.Insert(0, follower);
		follower.IslandCollection = IslandCollection;
		follower.Target = this;

		NotifyFollowersUpdated();
	}
	public void RemoveFollower(Follower follower) {
		Followers.Remove(follower);
		follower.IslandCollection = null;
		follower.Target = null;

		NotifyFollowersUpdated();
	}
	void NotifyFollowersUpdated() {
		for (int i = 0; i < Followers.Count; i++) {
			Followers [i].FollowerIndex = i;
		}
	}

	protected void OnDrawGizmosSelected() {
		Gizmos.DrawWireCube(GetVisualCenter(), new Vector3(1, RunningInterpolationDuration, 1));
	}
}
