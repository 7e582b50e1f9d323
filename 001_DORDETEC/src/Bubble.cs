using UnityEngine;

/// <summary>
/// The protective bubble around the hero. It sits on its own child object, which is shown while
/// the bubble is up: it grows in on Create, vanishes on Pop and wobbles when knocked.
/// </summary>
public class Bubble : MonoBehaviour
{
	public float GrowDuration = 0.2f;
	public float WobbleDecay = 2;
	public float WobbleFrequency = 20;

	float createTime;
	float wobble;

	public void Create()
	{
		gameObject.SetActive(true);
		createTime = Time.time;
		transform.localScale = Vector3.zero;
	}

	public void Pop()
	{
		gameObject.SetActive(false);
		wobble = 0;
	}

	public void Wobble(float amount)
	{
		wobble = Mathf.Max(wobble, amount);
	}

	protected void Update()
	{
		wobble = Mathf.MoveTowards(wobble, 0, WobbleDecay * Time.deltaTime);
		float size = Mathf.Clamp01((Time.time - createTime) / GrowDuration);
		// Squashes one axis while stretching the other, by up to a fifth at full wobble.
		float squash = Mathf.Sin(Time.time * WobbleFrequency) * wobble * 0.2f;
		transform.localScale = new Vector3(size * (1 + squash), size * (1 - squash), size);
	}
}
