// Stand-in for Unity's UnityEngine.Transform and RectTransform (engine stand-in; Unity cannot run here).
// Positions are kept as a parent's position plus the local offset; rotation and scale do not transform children.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		private readonly List<Transform> _children = new List<Transform>();
		private Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		/// <summary>
		/// This is kept apart from localRotation here, whereas in Unity setting either one changes
		/// the other.
		/// </summary>
		public Vector3 localEulerAngles { get; set; }

		internal IReadOnlyList<Transform> Children { get { return _children; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return _parent == null ? this : _parent.root; }
		}

		public int childCount { get { return _children.Count; } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		public Quaternion rotation
		{
			get { return localRotation; }
			set { localRotation = value; }
		}

		public Vector3 eulerAngles
		{
			get { return localEulerAngles; }
			set { localEulerAngles = value; }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent)
			{
				return;
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 world = position;
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = world;
			}
			if (p != null)
			{
				gameObject._sceneId = p.root.gameObject._sceneId;
			}
			if (gameObject._registered)
			{
				if (!wasActive && gameObject.activeInHierarchy)
				{
					gameObject.ActivateHierarchy();
				}
				else if (wasActive && !gameObject.activeInHierarchy)
				{
					gameObject.DeactivateHierarchy();
				}
			}
		}

		internal void SetParentRaw(Transform p)
		{
			if (_parent != null)
			{
				_parent._children.Remove(this);
			}
			_parent = p;
			if (p != null)
			{
				p._children.Add(this);
			}
		}

		internal void CopyPose(Transform source)
		{
			localPosition = source.localPosition;
			localRotation = source.localRotation;
			localScale = source.localScale;
			localEulerAngles = source.localEulerAngles;
			if (this is RectTransform rect && source is RectTransform sourceRect)
			{
				rect.CopyRect(sourceRect);
			}
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public Transform Find(string n)
		{
			string[] parts = n.Split('/');
			Transform current = this;
			foreach (string part in parts)
			{
				current = current._children.FirstOrDefault(c => c.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public int GetSiblingIndex()
		{
			// A root gives 0 here and SetSiblingIndex leaves it in place, whereas Unity orders
			// root objects among the scene's roots.
			return _parent == null ? 0 : _parent._children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (_parent == null)
			{
				return;
			}
			_parent._children.Remove(this);
			_parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public void DetachChildren()
		{
			foreach (Transform child in _children.ToList())
			{
				child.SetParent(null);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _children.ToList().GetEnumerator();
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			// The size always comes from sizeDelta here, whereas in Unity stretched anchors also
			// add the parent's size times the anchor spread.
			get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
		}

		internal void CopyRect(RectTransform source)
		{
			anchoredPosition = source.anchoredPosition;
			sizeDelta = source.sizeDelta;
			anchorMin = source.anchorMin;
			anchorMax = source.anchorMax;
			pivot = source.pivot;
		}
	}
}
