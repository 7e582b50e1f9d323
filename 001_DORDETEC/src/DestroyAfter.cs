/*
 * Once Duration seconds have passed, destroys its object or hands it back to the managed pool. The
 * timer resets, so a recycled object counts down again when reused.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour
{
	public bool Recycle = false;
	public float Duration;
	float timer = 0;
	void Update()
	{
		{
			timer += Time.deltaTime;
			if (timer > Duration)
			{
				timer = 0;
				if(Recycle) DORDETEC.ManagedPool.Destroy(gameObject);
				else Destroy(gameObject);
			}
		}
	}
}
