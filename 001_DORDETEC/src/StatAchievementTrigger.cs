/*
 * On enable, each Hook subscribes through StatCounter.OnChange to its stat and forwards the new
 * value to Social.SetAchievement. The returned unhook actions are combined into one delegate,
 * which is invoked and cleared on disable.
 */
using System;
using UnityEngine;

public class StatAchievementTrigger : MonoBehaviour
{
	public StatCounter StatCounter;
	
	[Serializable]
	public class Hook
	{
		public string StatName;
		public string AchievementId;
	}
	
	public Hook[] Hooks;

	private Action unhook;

	protected void OnEnable()
	{
		for (int i = 0; i < Hooks.Length; i++)
		{
			var hook = Hooks[i];

			AddHook(hook);
		}
	}
	
	public void AddHook(Hook hook)
	{
		// The action returned by OnChange is added to one multicast delegate, so OnDisable removes
		// every hook with a single call.
		unhook += StatCounter.OnChange(hook.StatName,
				delegate (StatCounter.Stat stat, int last, int now)
		{
			Social.SetAchievement(hook.AchievementId, now);
		});
	}
	
	protected void OnDisable()
	{
		if (unhook != null)
		{
			unhook();
			unhook = null;
		}
	}
}
