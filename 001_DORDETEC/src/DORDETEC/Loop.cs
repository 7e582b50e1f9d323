/*
 * Defers actions on the Loop singleton. NextTick queues actions and schedules a single Tick
 * through Invoke with zero delay, and Tick runs the queue in order. Delay uses a coroutine for
 * positive times.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DORDETEC {
[AddComponentMenu("")]
public class Loop : Singleton<Loop> {
	private static List<Action> nextTick = new List<Action>();
	private bool tickInvoked = false;
	protected void Start () {
	}
	
	public static void NextTick (Action action) {
		if (action == null) return;
		nextTick.Add(action);
		// The flag keeps one pending Invoke however many actions are queued before Tick runs.
		if (!Instance.tickInvoked) {
			Instance.tickInvoked = true;
			Instance.Invoke("Tick", 0);
		}
	}
	
	protected void Tick () {
		// The flag is cleared before draining, so a NextTick from inside an action schedules
		// another Tick.
		tickInvoked = false;
		while (nextTick.Count > 0) {
			Action action = nextTick[0];
			nextTick.RemoveAt(0);
			action();
		}
	}
	
	public static void Delay (Action action, float time) {
		if (time <= 0) {
			Loop.NextTick(action);
		} else {
			Instance.StartCoroutine(Instance.DelayAction(action, time));
		}
	}

	private IEnumerator DelayAction (Action action, float time) {
		if (action == null) yield break;
		yield return new WaitForSeconds(time);
		action();
	}
}
}
