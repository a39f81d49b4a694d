/*
 * Shakes a set of meshes and transforms for a set time by moving each by one shared random offset
 * per frame, with the offset's range following a curve over the shake. Shake records the original
 * vertices and local positions and turns on the managed update. Each update first puts those back,
 * then either ends the shake or applies a fresh offset, so offsets never build up from frame to
 * frame.
 */
using System.Collections.Generic;
using CYNOVIA.ProcessManagement;

using UnityEngine;

namespace CYNOVIA.UI
{
	public class ShakeMesh : ManagedMonoBehaviour
	{
		[SerializeField]
		protected bool 	  		_shakeOnLoad;
		[SerializeField]
		protected float 		_shakeTime;
		[SerializeField]
		protected bool			_recompileTest;
		
		protected float 		_shakeTimer;
		private bool			_shaking;
		[SerializeField]
		protected float 		_waveHeight;
		
		[SerializeField]
		protected List<Transform> _transforms = new List<Transform>();
		/// <summary>
		/// Index-aligned with _transforms and filled by StorePositions.
		/// </summary>
		protected List<Vector3> 	_originalPositions = new List<Vector3>();

		[SerializeField]
		protected List<MeshFilter> 	_meshes = new List<MeshFilter>();
		/// <summary>
		/// One vertex array per entry of _meshes, in the same order.
		/// </summary>
		protected List<Vector3[]> 	_originalVerts = new List<Vector3[]>();

		/// <summary>
		/// Scales _waveHeight over normalized shake time; the default curve is zero at the start,
		/// middle and end and peaks at 0.25 and 0.75.
		/// </summary>
		[SerializeField]
		protected AnimationCurve _waveCurve = new AnimationCurve(
			new Keyframe(0.00f, 0.00f),
			new Keyframe(0.25f, 2.00f),
			new Keyframe(0.50f, 0.00f),
			new Keyframe(0.75f, 2.00f),
			new Keyframe(1.00f, 0.00f)
		);

		protected override void OnResourcesLoaded() 
		{
			if (_shakeOnLoad) 
				Shake();
		}

		public void Shake() 
		{
			// Originals are stored only when idle, because mid-shake the current state carries an
			// offset and storing it would make it the new rest pose; calling again while shaking
			// only restarts the timer.
			if (!_shaking) {
				StoreVerts();
				StorePositions();
			}
			_shaking = true;
			_shakeTimer = 0;
			_recompileTest = false;
			EnableUpdate();
		}

		public void StorePositions() 
		{
			_originalPositions.Clear();
			for (int i = 0; i < _transforms.Count; i++) {
				_originalPositions.Add(_transforms[i].localPosition);
			}
		}

		public void RestorePositions() 
		{
			for (int i = 0; i < _transforms.Count; i++) {
				_transforms[i].localPosition = _originalPositions[i];
			}
		}

		public void StoreVerts() 
		{
			_originalVerts.Clear();

			for (int i = 0; i < _meshes.Count; i++) {
				Vector3[] verts = _meshes[i].mesh.vertices;

 				Vector3[] vertsCopy = new Vector3[verts.Length];
				for (int j = 0; j < verts.Length; j++) {
					vertsCopy[j] = verts[j];
				}
				_originalVerts.Add(vertsCopy);
			}
		}

		public void RestoreVerts() 
		{
			for (int i = 0; i < _meshes.Count; i++) {			
				Vector3[] verts = _originalVerts[i];

				Vector3[] newVerts = _meshes[i].mesh.vertices;
				for (int j = 0; j < newVerts.Length; j++) {
					newVerts[j] = verts[j];
				}

				_meshes[i].mesh.vertices = newVerts;
			}
		}

		public override void ManagedUpdate() 
		{
			// Last frame's offset is undone first, so the frame that stops the shake leaves
			// everything at its stored original state.
			RestoreVerts();
			RestorePositions();

			_shakeTimer += Time.deltaTime;
			if (_shakeTimer >= _shakeTime) {
				_shaking = false;
				DisableUpdate();
				return;
			}

			float t = _shakeTimer/_shakeTime;
			float h = _waveHeight*_waveCurve.Evaluate(t);
			// Each axis gets a value in [-h/2, h/2]; e.g. _waveHeight 1 at t 0.25 gives h 2, so
			// offsets lie in [-1, 1], and all meshes and transforms share these same three
			// offsets.
			float offsetX = Random.Range(0, h) - 0.5f * h;
			float offsetY = Random.Range(0, h) - 0.5f * h;
			float offsetZ = Random.Range(0, h) - 0.5f * h;

			for (int i = 0; i < _meshes.Count; i++) {
				if (_meshes[i] == null) continue;
				
				Vector3[] verts = _meshes[i].mesh.vertices;

				for (int j = 0; j < verts.Length; j++) {
					verts[j].x += offsetX;
					verts[j].y += offsetY;
					verts[j].z += offsetZ;
				}

				_meshes[i].mesh.vertices = verts;
			}

			for (int i = 0; i < _transforms.Count; i++) {
				if (_transforms[i] == null) continue;
				
				Vector3 pos = new Vector3();
				pos.x = _transforms[i].localPosition.x + offsetX;
				pos.y = _transforms[i].localPosition.y + offsetY;
				pos.z = _transforms[i].localPosition.z + offsetZ;
				_transforms[i].localPosition = pos;
			}
		}
	}
}
