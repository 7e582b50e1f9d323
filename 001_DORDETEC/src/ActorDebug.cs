/*
 * Runs in the editor as well as in play and holds debug motion settings for an Actor. Awake
 * fetches the Actor on the same object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ActorDebug : MonoBehaviour
{
	public Actor Actor;
	public Vector2 Velocity = new Vector2(5,0);
	public Vector2 Position
	{
		get
		{
			return UnityHelper.XY(this.transform.position);
		}
	}
	public int FrameCount = 50;
	public float FrameRate = 60;
	public float Radius = 0.5f;

	void Awake()
	{
		Actor = GetComponent<Actor>();
	}

	int hashCache = -1;
}
