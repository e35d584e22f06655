/*
 * Bakes the Gradient into a 256×32 texture with clamped wrapping and hands it to the renderer's
 * shared material as _GradientMap. It then sets _ControlledByBehavior to 1 and feeds the running
 * time into _T every frame. The texture is rebaked on each inspector change, and on enable when
 * running outside the editor. Disabling sets the flag back to 0 and drops the cached material, so
 * the next access fetches it again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GradientShaderBehavior : MonoBehaviour {
	public Gradient gradient;
	Material _material;
	[HideInInspector]
	public Texture2D texture;
	string textureName = "_GradientMap";

	Material material {
		get {
			if (!_material) {
				_material = GetComponent<Renderer>().sharedMaterial;
			}
			return _material;
		}
	}

	void ApplyGradient(){
		// The texture of the call before is released, as a new one takes its place.
		if (texture) {
			DestroyImmediate (texture);
		}
		if (!material.HasProperty (textureName)) {
			Debug.LogWarning ("property " + textureName + " does not exist. Ignoring gradient.");
			texture = null;
			return;
		}
		texture = new Texture2D (256, 32){ wrapMode = TextureWrapMode.Clamp };
		for (int x = 0; x < 256; x++) {
			// x / 256f runs from 0 to 255/256, so t = 1 is never sampled exactly; for example, x =
			// 128 samples t = 0.5.
			var color = gradient.Evaluate (x / 256f);
			for (int y = 0; y < 32; y++) {
				texture.SetPixel (x, y, color);
			}
		}
		texture.Apply ();
		material.SetTexture (textureName, texture);
		tellControlledByBehavior (true);
	}

	void tellControlledByBehavior(bool controlled){
		if (material.HasProperty ("_ControlledByBehavior")) {
			material.SetFloat ("_ControlledByBehavior", controlled ? 1 : 0);
		} else {
			Debug.LogWarning ("property _ControlledByBehavior does not exist");
		}
	}

	void OnEnable(){
		if (!Application.isEditor) {
			ApplyGradient ();
		}
	}

	void OnDisable(){
		tellControlledByBehavior (false);
		_material = null;
	}

	void OnValidate(){
		ApplyGradient ();
	}

	void Update () {
		material.SetFloat ("_T", Time.time);
	}
}
