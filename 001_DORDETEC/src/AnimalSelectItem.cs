/*
 * Keeps a row of upgrade slots that act like radio buttons, where the sign of a slot's
 * Interpolation is its on or off state, and stamps Time.time so bobble timers can read elapsed
 * seconds.
 */
using DORDETEC;
using UnityEngine;

public class AnimalSelectItem
{
    public UpgradeItem[] Upgrades;
    public float BobbleTime;

	public struct UpgradeItem
	{
		public float Interpolation;
		public float BobbleTime;

		public bool Value { get { return Interpolation > 0; } }
		/// <summary>
		/// Turning on maps 0 to float.Epsilon and -0.3 to 0.3, and turning off maps 0.4 to -0.4. It
		/// returns true when the slot ends up off.
		/// </summary>
		public bool Toggle(bool? value = null)
		{
			// If false, animate towards -1
			Interpolation = (value ?? !Value) ? Mathf.Max(float.Epsilon, Mathf.Clamp01(-Interpolation)) : Mathf.Min(0, -Mathf.Clamp01(Interpolation));

			return Interpolation <= 0;
		}

		public float BobbleTimer { get { return Time.time - BobbleTime; } }
		public void Bobble() { BobbleTime = Time.time; }
	}

	public float BobbleTimer { get { return Time.time - BobbleTime; } }
	public void Bobble() { BobbleTime = Time.time; }

    /// <summary>
    /// Indexing the array changes each struct in place, and every slot other than uId is forced
    /// off.
    /// </summary>
    public bool ToggleUpgrade(int uId)
    {
		bool ret = false;
		for (int n = 0; n < Upgrades.Length; n++)
		{
			if (uId == n)
			{
				ret = Upgrades[n].Toggle();
			}
			else
			{
				Upgrades[n].Toggle(false);


			}
		}
		return ret;
	}
}
