using UnityEngine;

/// <summary>
/// The model of an animal, shared by the hero, caged animals and followers. The hero's visuals
/// also carry whatever head objects it has picked up.
/// </summary>
public class AnimalVisuals : MonoBehaviour
{
	public Animator Animator;
	/// <summary>
	/// May be null; the visuals' own transform is used instead.
	/// </summary>
	public Transform RootBone;
	public float CagedRotation;

	public HeadHive HeadHive { get; set; }
	public Thorns Thorns { get; set; }

	/// <summary>
	/// Removes the head objects for a new life.
	/// </summary>
	public void Reset()
	{
		if (HeadHive != null)
		{
			Destroy(HeadHive.gameObject);
		}
		if (Thorns != null)
		{
			Destroy(Thorns.gameObject);
		}
		HeadHive = null;
		Thorns = null;
	}
}
