/*
 * A serializable node in a linked path, where Transition describes the move from this node to
 * Next.
 */
using UnityEngine;

[System.Serializable]
public class PathingNode
{
	public enum Transitions {
		Walk,
		Jump,
	}

	public Vector2 LocalPosition;
	public Vector2 Position;
	public PathingNode Next;
	public Transitions Transition;
}
