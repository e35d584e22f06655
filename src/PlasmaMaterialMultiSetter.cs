/*
 * Writes four float parameters into every assigned material each frame and on each inspector edit,
 * skipping empty slots, so that one component keeps a whole set of materials in step.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlasmaMaterialMultiSetter : MonoBehaviour {
	public Material[] Materials;
	public float C1, C2, C3, C4;

	void ApplyValues(){
		foreach (var Material in Materials) {
			if (Material == null) {
				continue;
			}
			Material.SetFloat ("_C1", C1);
			Material.SetFloat ("_C2", C2);
			Material.SetFloat ("_C3", C3);
			Material.SetFloat ("_C4", C4);
		}
	}

	// Update is called once per frame
	void Update () {
		ApplyValues ();
	}

	void OnValidate(){
		ApplyValues ();
	}
}
