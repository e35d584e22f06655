using UnityEngine;

[ExecuteInEditMode]
public class GlenzMeshDeformer : MonoBehaviour {
	
	Mesh deformingMesh;
	Vector3[] originalVertices, originalNormals, displacedVertices;

	void Awake () {
	}

	// Use this for initialization
	void Start () {
		
	}
	
	void OnEnable(){
		// sharedMesh is the mesh asset itself, so the flattening shows on every object that uses
		// it.
		deformingMesh = GetComponent<MeshFilter>().sharedMesh;
		originalVertices = deformingMesh.vertices;
		originalNormals = deformingMesh.normals;
		displacedVertices = new Vector3[originalVertices.Length];
		for (int i = 0; i < originalVertices.Length; i++) {
					displacedVertices[i] = originalVertices[i];
				}
	}

	void OnDisable(){
		// Puts the untouched vertices and normals back so the shared mesh is not left flattened.
		deformingMesh.vertices = originalVertices;
		deformingMesh.normals = originalNormals;
	}

	// Update is called once per frame
	void Update () {
		Matrix4x4 m4l2w = transform.localToWorldMatrix;
		Matrix4x4 m4w2l = transform.worldToLocalMatrix;
		for (int i = 0; i < originalVertices.Length; i++) {
			Vector3 point = m4l2w.MultiplyPoint (originalVertices [i]);

			// Going through world space clamps vertices to the world y = 0 plane, whatever the
			// object's transform.
			point.y = Mathf.Max(0f,  point.y);

			displacedVertices [i] = m4w2l.MultiplyPoint (point);
		}
				
		deformingMesh.vertices = displacedVertices;
		deformingMesh.RecalculateNormals ();
	}
}
