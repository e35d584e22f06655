/*
 * Image effect that builds a hidden, unsaved material from a named shader on Awake and copies five
 * palette colors into it every frame. It blits each rendered image through that material, and the
 * material is destroyed together with the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlasmaPalettePostprocessor : MonoBehaviour {

	Material _material;
	public Color C0, C1, C2, C3, C4;
	
	void Awake(){
		var shader = Shader.Find ("Hidden/PlasmaPaletteEffect");
		_material = new Material (shader){ hideFlags = HideFlags.HideAndDontSave };
	}

	void OnDestroy(){
		DestroyImmediate (_material);
	}

	// Update is called once per frame
	void Update () {
		_material.SetColor ("_C0", C0);
		_material.SetColor ("_C1", C1);
		_material.SetColor ("_C2", C2);
		_material.SetColor ("_C3", C3);
		_material.SetColor ("_C4", C4);
	}

	void OnRenderImage(RenderTexture src, RenderTexture dest){
		Graphics.Blit (src, dest, _material);
	}
}
