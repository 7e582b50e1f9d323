using UnityEngine;

/// <summary>
/// The hero's tuning values. GameManager clones one per hero and the archetype's upgrade paths
/// raise the fields by name (see UpgradePath).
/// </summary>
public class AnimalFeatures : MonoBehaviour
{
	public AnimalArchetype Archetype;

	public int HPMax;
	public float HPRegen;
	public float RunSpeedMin;
	public float RunSpeedMax;
	public float DashDuration;
	public float DashSpeedMin;
	public float DashSpeedMax;
	public float Acceleration;
	public float Deceleration;
	public float ChaseDistanceMin;
	public float ChaseDistanceMax;
	public float CameraDistanceMin;
	public float CameraDistanceMax;

	public int BoostMax;
	public float BoostPerFruit;
	public float BoostFromSmashingBrambles;
	public float BoostFromSmashingHives;

	public int AirJumpMax;
	public float AirJumpFactor;
	public float JumpVelocity;
	public float SkipVelocity;
	public float JumpingLungeSpeedFactorBonus;
	public float FallMitigationFactorBonus;

	public float WaterHealingMax;
	public float WaterHealingRate;
	public int BubblesFromWater;
	public float DamageInvulnerability;
	public float HealthFromAnimals;
	public int FruitFromAnimals;
}
