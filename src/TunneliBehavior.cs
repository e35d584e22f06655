/*
 * Shows a TunneliImpl tunnel as particles. Frame, StartFrame and Veke drive the simulation, and
 * each dot it yields becomes a particle scaled by DotScale and faded by depth fog. The simulation
 * only steps forward, so lowering Frame rebuilds it. Inspector edits defer a full reset and
 * refresh through Invoke.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TunneliBehavior : MonoBehaviour {
	TunneliImpl _impl;

	[Range(0, 3000)]
	public int Frame = 0;
	public int Veke = 0;
	public int StartFrame = 0;
	public Vector3 DotScale = new Vector3(1, 1, 1);

	Tuple<Transform, Material>[] _dots;

	public float FogStart;
	public float FogEnd;

	void _initializeImpl() {
		_impl = new TunneliImpl();
		_impl.init_effect();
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
		_destroyChildren ();
		_dots = new Tuple<Transform, Material>[TunneliImpl.MAXDOTS];
	}

	void _updateParticlesAndTransform() {
		// update only advances toward frames, so a rewound Frame needs a fresh simulation.
		if (_impl == null || Frame < _impl.frames || _dots == null) {
			_initializeImpl();
		}
		_impl.frames = Frame;
		_impl.startFrame = StartFrame;
		_impl.veke = Veke;
		_impl.update();
		int i = 0;
		var ps = GetComponent<ParticleSystem>();
		var particles = new ParticleSystem.Particle[TunneliImpl.MAXDOTS];
		foreach (var dot in _impl.dots()) {
			var pos = new Vector3(
				(float)dot.x * DotScale.x,
				(float)dot.y * DotScale.y,
				(float)dot.z * DotScale.z);
			var a = (byte)dot.c;
			// fog is 0 at FogStart and 1 at FogEnd; for example, start 10, end 50 and z 30 give
			// 0.5, which halves the alpha. Color32.Lerp clamps fog to 0..1.
			var fog = (pos.z - FogStart) / (FogEnd - FogStart);
			particles[i].position = pos;
			particles[i].startSize = 0.2f;
			particles[i].startColor = Color32.Lerp(
				new Color32(255, 255, 255, a),
				new Color32(255, 255, 255, 0),
				fog);
			particles[i].remainingLifetime = 1f;
			i++;
		}
		ps.SetParticles(particles, particles.Length);
	}

	#region MonoBehaviour functions

	private void Awake() {
		_initializeParticles();
	}

	void Update () {
		_updateParticlesAndTransform();
	}

	void OnValidate(){
		// Zero-delay Invoke runs the reset after OnValidate returns, where destroying children is
		// permitted.
		Invoke ("_initializeParticles", 0f);
		Invoke ("_updateParticlesAndTransform", 0f);
	}

	#endregion
}
