using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Shopping errors.
	/// </summary>
	public enum ShoppingErrors {
		/// <summary>
		/// Result codes for store purchases. AlreadyOwned applies to non-consumable items that the
		/// store already reports as bought.
		/// </summary>
		None, //!< There are no errors.
		InternalError, //!< An unspecified error occured.
		ConnectionError, //!< A connection could not be made to the remote host.
		NotFound, //!< The selected item could not be found by the target store.
		OutOfDate, //!< The selected item was found, but it's data is out of date. Could be returned from cache.
		UserCancelled, //!< The user cancelled the transaction.
		AlreadyOwned, //!< The item has already been purchased (as reported by the device's store), but is specified as a non consumable item.
		RestrictedUser, //!< The user is restricted from making purchases.
		PendingAction //!< Another action is already in progress.
	}
}
