/*
 * Draws a stack of IMGUI layers, with OnGUI calling Render on each entry of Layers in list order.
 * GUIShimLayer.Render sets GUI.depth from Depth around OnRender and then restores it.
 * EasyGUIShimLayer also sets a skin and a uniform scale matrix, and runs the base Render inside a
 * GUILayout area, restoring the skin and matrix afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DORDETEC {
[AddComponentMenu("")]
public class GUIShim : MonoBehaviour {
	public abstract class GUIShimLayer : ScriptableObject {
		public float Depth;

		// Separate from Render to abstract the caching of GUI.depth.
		public abstract void OnRender();
		
		public virtual void Render () {
			var oldDepth = GUI.depth;
			try {
				// The cast truncates, so a Depth of 2.7 draws at depth 2.
				GUI.depth = (int)Depth;
				this.OnRender();
			} finally {
				GUI.depth = oldDepth;
			}
		}
	}
	
	public abstract class EasyGUIShimLayer : GUIShimLayer {
		public float LongSideTargetSize;
		public GUISkin Skin;
		public override void Render () {
			var oldSkin = GUI.skin;
			var oldMatrix = GUI.matrix;
			try {
				// Maps the longer screen side to LongSideTargetSize units. At 1920x1080 with a
				// target of 960 the scale is 2, and the layout area below covers 960x540 units.
				var scale = Screen.width > Screen.height
					? Screen.width / LongSideTargetSize
					: Screen.height / LongSideTargetSize;
				GUI.skin = Skin;
				GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
				GUILayout.BeginArea(new Rect(0, 0, Screen.width / scale, Screen.height / scale));
				base.Render();
				GUILayout.EndArea();
			} finally {
				GUI.skin = oldSkin;
				GUI.matrix = oldMatrix;
			}
		}
	}
	
	public List<GUIShimLayer> Layers = new List<GUIShimLayer>();
	
	public Ty GetLayerOfType<Ty> () where Ty : GUIShimLayer {
		for (int i = 0; i < Layers.Count; i++) {
			var layer = Layers[i];
			if (layer is Ty) return (Ty)layer;
		}
		return null;
	}
	
	protected void OnGUI () {
		for (int i = 0; i < Layers.Count; i++) {
			Layers[i].Render();
		}
	}
}
}
