// Stands in for the engine's animation and particles: nothing moves or is emitted; Animator, Animation and
// ParticleSystem keep the values set on them for the host to read.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		sealed class Values
		{
			internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
			internal readonly Dictionary<int, float> weights = new Dictionary<int, float>();
			internal string played;
		}

		/// <summary>
		/// Per instance: a clone starts afresh, as the engine's does.
		/// </summary>
		static readonly ConditionalWeakTable<Animator, Values> values = new ConditionalWeakTable<Animator, Values>();

		Values V => values.GetOrCreateValue(this);

		public float speed { get; set; } = 1;
		/// <summary>
		/// The state last given to Play (the host's reading).
		/// </summary>
		public string PlayedState => V.played;

		public void Play(string stateName) => V.played = stateName;
		public void SetBool(string name, bool value) => V.parameters[name] = value;
		public void SetFloat(string name, float value) => V.parameters[name] = value;
		/// <summary>
		/// A trigger stays set (no state machine consumes it); GetBool reads it.
		/// </summary>
		public void SetTrigger(string name) => V.parameters[name] = true;
		public void SetLayerWeight(int layerIndex, float weight) => V.weights[layerIndex] = weight;
		public bool GetBool(string name) => V.parameters.TryGetValue(name, out var v) && v is bool b && b;
		public float GetFloat(string name) => V.parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
		public float GetLayerWeight(int layerIndex) => V.weights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1 : 0;
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public float speed { get; set; } = 1;
		public bool enabled { get; set; }
	}

	/// <summary>
	/// Its states are the animations played on it so far; Play enables that one alone.
	/// </summary>
	public class Animation : Behaviour, IEnumerable
	{
		static readonly ConditionalWeakTable<Animation, List<AnimationState>> states = new ConditionalWeakTable<Animation, List<AnimationState>>();

		List<AnimationState> States => states.GetOrCreateValue(this);

		public bool Play(string animation)
		{
			var state = States.Find(s => s.name == animation);
			if (state == null)
				States.Add(state = new AnimationState { name = animation });
			foreach (var s in States)
				s.enabled = s == state;
			return true;
		}

		public bool IsPlaying(string name) => States.Exists(s => s.name == name && s.enabled);
		public IEnumerator GetEnumerator() => States.GetEnumerator();
	}

	/// <summary>
	/// Not simulated: Emit adds nothing and no particle collides.
	/// </summary>
	public class ParticleSystem : Component
	{
		public struct CollisionEvent
		{
			public Vector3 intersection { get; internal set; }
		}

		public bool isPlaying { get; private set; }
		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5;
		public float startSize { get; set; } = 1;
		public int safeCollisionEventSize => 0;

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
		}

		public int GetCollisionEvents(GameObject go, CollisionEvent[] collisionEvents) => 0;
	}
}
