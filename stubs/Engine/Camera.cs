// Stand-in for Unity's UnityEngine.Camera and Physics raycasts (Ray, RaycastHit) (engine stand-in; Unity cannot run here).
// A camera sees an orthographic box around its position (height 2 x orthographicSize, width by the screen's aspect);
// the stand-in has no colliders, so a raycast hits nothing.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField]
		private float _depth;
		[SerializeField]
		private float _orthographicSize = 5f;

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}

		/// <summary>The enabled cameras of active objects.</summary>
		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.isActiveAndEnabled).ToArray(); }
		}

		public float depth
		{
			get { return _depth; }
			set { _depth = value; }
		}

		public float orthographicSize
		{
			get { return _orthographicSize; }
			set { _orthographicSize = value; }
		}

		public float aspect
		{
			get { return Screen.width / (float)Screen.height; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = position - transform.position;
			float height = 2f * _orthographicSize;
			return new Vector3(local.x / (height * aspect) + 0.5f, local.y / height + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float height = 2f * _orthographicSize;
			return transform.position + new Vector3((position.x - 0.5f) * height * aspect, (position.y - 0.5f) * height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
		}
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		/// <summary>The stand-in has no colliders: nothing is hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}
}
