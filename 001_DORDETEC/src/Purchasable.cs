/*
 * Tracks whether one store product is owned. It restores a cached flag from PlayerPrefs on Awake
 * and binds to the matching shopping product when Load is called. After that it recomputes and
 * stores ownership whenever the product's purchases change.
 */
using UnityEngine;

public class Purchasable : MonoBehaviour {
	public string ProductId;
	DORDETEC.Product product;
	public bool IsOwned;

	public MonoBehaviour Button;

	public Purchasable Bundle;
	public Purchasable[] BundledItems;

	public DORDETEC.Product Product { get { return product; } }

	public bool IsReady {
		get { return !(Product == null); }
	}
	/// <summary>
	/// Recurses up the Bundle chain, so an item counts as owned when any bundle that contains it,
	/// directly or further up, is owned.
	/// </summary>
	public bool IsOwnedOrInOwnedBundle {
		get {
			if( IsOwned ) { return true; }
			if( Bundle != null && Bundle.IsOwnedOrInOwnedBundle ) { return true; }
			return false;
		}
	}

	public bool IsPackIn {
		get { return Bundle != null; }
	}
	public bool ContainsPackIns {
		get { return BundledItems != null && BundledItems.Length != 0; }
	}

	protected void Awake() {
		// The key has the form "Purchasable.<ProductId>.IsOwned"; a missing key reads as 0,
		// meaning not owned.
		IsOwned = PlayerPrefs.GetInt("Purchasable."+ProductId+".IsOwned") != 0;
	}

	public void Load() {
		// Returns early once bound, so repeated calls never subscribe to the same product twice.
		if( product != null ) { return; }
		foreach( var prod in DORDETEC.Shopping.Products ) {
			if( prod.ProductId == ProductId ) {
				product = prod;
				Debug.Log("Purchasable " + name + " bound to product " + ProductId);
				prod.PurchasesUpdated += Shopping_PurchasesUpdated;
				Shopping_PurchasesUpdated();
				break;
			}
		}
		if( product == null ) {
			Debug.LogError("Purchaseable " + name + " couldn't be bound to any product.");
		}
	}

	/// <summary>
	/// Ownership is rebuilt from scratch: any purchase not marked consumed sets it, and an empty
	/// purchase list leaves it false.
	/// </summary>
	private void Shopping_PurchasesUpdated() {
		IsOwned = false;
		var all = product.Purchases;
		for( int i = 0; i < all.Length; i++ ) {
			var p = all[i];
			// We're owning something if what we bought is a durable.
			if( p.isConsumed == false ) {
				IsOwned = true;
			}
		}
		PlayerPrefs.SetInt("Purchasable."+ProductId+".IsOwned", IsOwned ? 1 : 0);
		PlayerPrefs.Save();
		Debug.Log("Updated purchase status for " + name + " to " + IsOwned + ".");
	}
}
