// Stand-in for Unity's UnityEngine.GameObject (engine stand-in; Unity cannot run here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Holds a component list, with the transform first, and keeps EngineLoop informed of the
	/// object's life. The public constructors register it. SetActive sends Awake and OnEnable, or
	/// OnDisable, down the hierarchy when activeInHierarchy changes. AddComponent awakens a new
	/// component at once on an active object.
	/// </summary>
	public sealed class GameObject : Object
	{
		private readonly List<Component> _components = new List<Component>();
		private readonly Transform _transform;

		internal bool _activeSelf = true;
		internal int _sceneId;
		internal bool _registered;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			// Every object gets a RectTransform here, where Unity gives a plain Transform to
			// objects outside a UI.
			_transform = new RectTransform();
			_components.Add(_transform);
			_transform.gameObject = this;
			_sceneId = SceneRegistry.ActiveSceneId;
			if (register)
			{
				RegisterHierarchy();
			}
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return _activeSelf; } }
		public bool isStatic { get; set; }
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject._sceneId); } }

		public bool activeInHierarchy
		{
			get { return _activeSelf && !_destroyed && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}

		internal IReadOnlyList<Component> Components { get { return _components; } }

		public bool CompareTag(string value)
		{
			return tag == value;
		}

		public void SetActive(bool value)
		{
			if (value == _activeSelf)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			if (!wasActive && activeInHierarchy)
			{
				ActivateHierarchy();
			}
			else if (wasActive && !activeInHierarchy)
			{
				DeactivateHierarchy();
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Cloner.CreateOfType(type);
			AttachComponent(component);
			if (activeInHierarchy)
			{
				EngineLoop.Awaken(component);
			}
			return component;
		}

		internal void AttachComponent(Component component)
		{
			component.gameObject = this;
			_components.Add(component);
		}

		internal void DetachComponent(Component component)
		{
			_components.Remove(component);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
		}

		public Component GetComponent(string type)
		{
			return _components.FirstOrDefault(c => !c._destroyed && c.GetType().Name == type);
		}

		public T[] GetComponents<T>()
		{
			return _components.Where(c => !c._destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		private void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			found.AddRange(GetComponents<T>());
			foreach (Transform child in _transform.Children)
			{
				child.gameObject.CollectInChildren(found, includeInactive);
			}
		}

		/// <summary>
		/// Inactive parents are searched too here, while Unity's GetComponentInParent without
		/// includeInactive returns only components on active GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				T component = t.gameObject.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component component in _components.ToList())
			{
				if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
				{
					continue;
				}
				received |= value == null ? EngineLoop.SendMessage(component, methodName) : EngineLoop.SendMessage(component, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name)
		{
			return EngineLoop.AllObjects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
		}

		internal void RegisterHierarchy()
		{
			EngineLoop.Register(this);
			foreach (Transform child in _transform.Children)
			{
				child.gameObject.RegisterHierarchy();
			}
		}

		/// <summary>Awake and OnEnable, as Unity does when an object becomes active in the hierarchy.</summary>
		internal void ActivateHierarchy()
		{
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (Component component in _components.ToList())
			{
				EngineLoop.Awaken(component);
			}
			foreach (Transform child in _transform.Children.ToList())
			{
				child.gameObject.ActivateHierarchy();
			}
		}

		internal void DeactivateHierarchy()
		{
			foreach (Transform child in _transform.Children.ToList())
			{
				if (child.gameObject._activeSelf)
				{
					child.gameObject.DeactivateHierarchy();
				}
			}
			foreach (Component component in _components.ToList())
			{
				if (component is Behaviour behaviour && behaviour._enabled && behaviour._awoken)
				{
					EngineLoop.SendMessage(component, "OnDisable");
				}
			}
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
