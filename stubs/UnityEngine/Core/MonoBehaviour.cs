// Stands in for the game engine's script base class, its Invoke and coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started;

		/// <summary>Awake on the first activation, then OnEnable / OnDisable as enabled and active change.</summary>
		internal void Refresh()
		{
			if (!awoken && !destroyed && gameObject.activeInHierarchy)
			{
				awoken = true;
				Host.Call(this, "Awake", null);
			}
			var on = !destroyed && enabled && gameObject.activeInHierarchy;
			if (on == live)
				return;
			live = on;
			Host.Call(this, on ? "OnEnable" : "OnDisable", null);
			if (!on && !gameObject.activeInHierarchy)
				Host.StopCoroutines(this, null);
		}

		public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Time.now + time));
		public void CancelInvoke() => Host.invokes.RemoveAll(i => ReferenceEquals(i.target, this));
		public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(i => ReferenceEquals(i.target, this) && i.method == methodName);
		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => Host.StartCoroutine(this, Host.Method(GetType(), methodName)?.Invoke(this, null) as IEnumerator, methodName);
		public void StopCoroutine(string methodName) => Host.StopCoroutines(this, methodName);
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal bool done;
		internal long frame;
		internal double until;
		internal Coroutine waitFor;

		internal Coroutine() { }
	}

	/// <summary>Waits in scaled time.</summary>
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}
}
