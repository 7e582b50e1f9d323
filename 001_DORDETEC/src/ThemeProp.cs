/*
 * Destroys the current prop and puts an instance of the given prefab at this transform's origin;
 * passing null only clears it.
 */
using UnityEngine;

public class ThemeProp : MonoBehaviour {
	public Transform CurrentProp;

	public void Change(Transform prefab) {
		if( CurrentProp != null ) {
			Destroy(CurrentProp.gameObject);
			CurrentProp = null;
		}
		if( prefab != null ) {
			CurrentProp = Instantiate(prefab);
			CurrentProp.transform.parent = transform;
			CurrentProp.transform.localPosition = Vector3.zero;
		}
	}
}
