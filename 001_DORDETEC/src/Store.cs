/*
 * Keeps the shopping catalog loading while the store is enabled. It retries after
 * ReloadAttemptCooldown whenever the load state returns to NotLoaded, and binds every listed
 * purchasable once the catalog is Loaded.
 */
using UnityEngine;

public class Store : MonoBehaviour {
	public float ReloadAttemptCooldown;
	public Purchasable[] AvailablePurchases;

	#region MonoBehavior Implementation

	protected void OnEnable() {
		DORDETEC.Shopping.LoadStateChanged += Shopping_LoadStateChanged;
		AttemptLoad();
	}

	protected void OnDisable() {
		DORDETEC.Shopping.LoadStateChanged -= Shopping_LoadStateChanged;
		CancelInvoke("AttemptLoad");
	}

	#endregion

	#region Public Interface

	/// <summary>
	/// Cancels any scheduled retry first, so at most one is pending; a load starts only from the
	/// NotLoaded state.
	/// </summary>
	public void AttemptLoad() {
		CancelInvoke("AttemptLoad");
		if (DORDETEC.Shopping.LoadState == DORDETEC.LoadStates.NotLoaded) {
			DORDETEC.Shopping.Load();
		}
	}

	/// <summary>
	/// Does nothing when the purchasable has not yet been bound to a product.
	/// </summary>
	public void Purchase(Purchasable purchasable) {
		if (purchasable.Product != null) {
			Debug.Log("Initiating purchase of " + purchasable.name + ".");
			DORDETEC.Shopping.InitiatePurchase(purchasable.Product);
		}
	}

	#endregion

	#region Event Handling

	private void Shopping_LoadStateChanged(DORDETEC.LoadStates loadState) {
		if (loadState == DORDETEC.LoadStates.NotLoaded) {
			Invoke("AttemptLoad", ReloadAttemptCooldown);
		} else if (loadState == DORDETEC.LoadStates.Loaded) {
			for (var i = 0; i < AvailablePurchases.Length; i++) {
				AvailablePurchases[i].Load();
			}
		}
	}

	#endregion
}
