/*
 * Full-screen damage flash that plays HitSound at start, fades Texture in and out over Duration,
 * then destroys its GameObject.
 */
using UnityEngine;

public class DamageEffect : MonoBehaviour
{
	public Texture2D Texture;
	public float Alpha;
	public float Duration;

	private float timer;

	public SoundGenerator HitSound;

	protected void Start()
	{
		HitSound.Play(transform.position);
	}

	protected void Update()
	{
		timer += Time.deltaTime;

		if (timer >= Duration)
		{
			Destroy(gameObject);
		}
	}

	protected void OnGUI()
	{
		// The sine of 0..π peaks at Alpha halfway through Duration and is zero at both ends.
		float t = Mathf.Sin(Mathf.Clamp01(timer / Duration) * Mathf.PI) * Alpha;
		var col = GUI.color;
		GUI.color = new Color(1, 1, 1, t);
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), Texture);
		GUI.color = col;
	}
}
