using UnityEngine;

/// <summary>
/// Something stuck on the animal by an obstacle. It stays Duration seconds and then goes; another
/// hit while it is on restarts that time instead of adding a second one.
/// </summary>
public abstract class HeadObject : MonoBehaviour
{
	public float Duration;

	float timeLeft;

	protected abstract HeadObject GetExisting(Animal animal);
	protected abstract HeadObject AttachNew(Animal animal);

	/// <summary>
	/// Called on the prefab.
	/// </summary>
	public HeadObject InstantiateOrExtend(Animal animal)
	{
		var headObject = GetExisting(animal);
		if (headObject == null)
		{
			headObject = AttachNew(animal);
			headObject.transform.parent = animal.Visuals.transform;
			headObject.transform.localPosition = transform.localPosition;
			headObject.transform.localRotation = transform.localRotation;
		}
		headObject.timeLeft = Mathf.Max(headObject.timeLeft, Duration);
		return headObject;
	}

	protected void Update()
	{
		// Only attached copies count down; the prefab's time stays zero.
		if (timeLeft > 0)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
