/*
 * Spaces the children evenly along world z between the capture's near and far clip factors, each
 * pulled inward by 0.01. This runs on start, on enable, on inspector edits, and on each editor
 * frame outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlasmaQuadDistribute : MonoBehaviour {

	public HoloPlay.Capture Capture;

	// Use this for initialization
	void Start () {
		LayoutQuads ();
	}

	void OnEnable(){
		LayoutQuads ();
	}

	void Update () {
		if (Application.isEditor && !Application.isPlaying) {
			LayoutQuads ();
		}
	}

	void LayoutQuads () {
		var nearClip = -Capture.nearClipFactor + 0.01f;
		var farClip = Capture.farClipFactor - 0.01f;
		// Max(1, …) avoids dividing by zero for a single child. With 5 children and factors of 1,
		// the span −0.99..0.99 gives a step of 0.495.
		var dz = (farClip - nearClip) / Mathf.Max(1, transform.childCount - 1);

		for (int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild (i);
			var pos = child.position;
			pos.z = nearClip + i * dz;
			child.position = pos;
		}
	}

	void OnValidate(){
		LayoutQuads ();
	}
}
