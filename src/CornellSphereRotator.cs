using UnityEngine;

[ExecuteInEditMode]
public class CornellSphereRotator : MonoBehaviour {
	public float rotSpeed;

	// Update is called once per frame
	void Update () {
		// rotSpeed is in degrees per second about local Y. This also runs in edit mode.
		transform.Rotate(0f, Time.deltaTime * rotSpeed, 0f);
	}
}
