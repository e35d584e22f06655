/*
 * Displays a VectorBallsImpl simulation with one hidden, unsaved Prefab instance per dot, parented
 * here. Each update advances the simulation to Frame and places child i at dot i, with its height
 * flipped around BOTTOM and lifted by the ball radius. It then turns this transform around y by
 * the simulated rotation. Inspector edits rebuild the children later through Invoke.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class VectorBallBehavior : MonoBehaviour {
	VectorBallsImpl _impl;

	public Transform Prefab;

	[Range(0, 3000)]
	public int Frame = 0;
	public Vector3 DotScale = new Vector3(1, 1, 1);
	public float RotScale = 1f;

	Transform[] _dots;

	void _initializeImpl() {
		_impl = new VectorBallsImpl();
		_impl.setup_dots();
	}

	void _destroyChildren(){
		foreach (var t in GetComponentsInChildren<Transform>(true)) {
			if (t == transform) {
				continue;
			}
			DestroyImmediate (t.gameObject);
		}
	}

	void _initializeParticles(){
		_initializeImpl();
		_destroyChildren();
		_dots = new Transform[VectorBallsImpl.MAXDOTS];
		for (int i = 0; i < VectorBallsImpl.MAXDOTS; i++) {
			var p = Instantiate(Prefab);
			p.gameObject.hideFlags = HideFlags.HideAndDontSave;
			p.parent = transform;
			_dots [i] = p;
		}
	}

	void _updateParticlesAndTransform() {
		// The simulation only runs forward, so a smaller Frame restarts it from frame 0.
		if (_impl == null || Frame < _impl._frame) {
			_initializeImpl ();
		}
		// With no children yet, for instance before the deferred rebuild has run, there is nothing
		// to place.
		if (transform.childCount <= 0) {
			return;
		}
		_impl._frame = Frame;
		_impl.update_dots();
		const float scaleScale = 1f;
		// Half the length of the scale vector: a unit-scale prefab gives √3/2 ≈ 0.87, so a dot at
		// BOTTOM sits one radius above local y 0.
		var radius = Prefab.localScale.magnitude / 2 * scaleScale;
		for (var i = 0; i < _impl.dot.Length; i++) {
			var dot = _impl.dot[i];
			// Assumes child i is the i-th prefab instance created by _initializeParticles.
			var p = transform.GetChild(i);
			p.localPosition = new Vector3(
				dot.x * DotScale.x,
				(VectorBallsImpl.BOTTOM - dot.y) * DotScale.y + radius,
				dot.z * DotScale.z
			);
		}
		var angle = transform.localEulerAngles;
		transform.localEulerAngles = new Vector3(angle.x, _impl.rot * RotScale, angle.z);
	}

	#region MonoBehaviour functions

	private void Awake() {
		_initializeParticles();
	}

	void Update () {
		_updateParticlesAndTransform();
	}

	void OnValidate(){
		Invoke ("_initializeParticles", 0f);
		Invoke ("_updateParticlesAndTransform", 0f);
	}

	#endregion
}
