using UnityEngine;

namespace DORDETEC {
/// <summary>
/// Loaded by Sharing from Resources at "DORDETEC/Sharing". It is hidden from the Add Component
/// menu.
/// </summary>
[AddComponentMenu("")]
public class SharingConfig : MonoBehaviour {
	public string FacebookAppId;
	public string[] TwitterRelatedHandles;
}
}
