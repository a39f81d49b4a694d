using System.Collections.Generic;
using UnityEngine;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.UI
{
	/// <summary>
	/// The content of a scroll view that shows a long list with a small pool of elements.
	/// Elements are laid out in lines along the scroll direction (rows that scroll left/right, or columns that scroll up/down);
	/// as the content moves, the pool is re-placed on the visible lines and each element is handed its data index
	/// through <see cref="UpdateElementAtIndex"/>. An element past the end of the data is kept inactive, so it never starts nor acts
	/// as a row, and is activated when it is handed data; its index is handed over too, so it clears, except with no data at all
	/// (a scroller's list may then be null), when the elements that are <see cref="IVirtualContentItem"/>s are hidden instead.
	/// </summary>
	public abstract class VirtualContentScroller : ManagedMonoBehaviour
	{
		[SerializeField]
		private bool _vertical;
		[SerializeField]
		private int _lines = 1;
		[SerializeField]
		private RectTransform _viewport;

		/// <summary>
		/// The gap between two elements.
		/// </summary>
		public Vector2 spacing;

		/// <summary>
		/// The pooled elements, children of this content.
		/// </summary>
		protected List<RectTransform> _elements = new List<RectTransform>();

		private Vector2 _elementSize;
		private Vector3 _origin;
		private int _firstLine = -1;

		/// <summary>
		/// The number of data items to show.
		/// </summary>
		public abstract int GetDataLength();

		/// <summary>
		/// Fills one pooled element with the data at index (which may be past the end of the data).
		/// </summary>
		protected abstract void UpdateElementAtIndex(RectTransform rt, int index);

		/// <summary>
		/// Creates the pool of elements from the prefab.
		/// </summary>
		public void Initialize(GameObject prefab, int poolSize)
		{
			_origin = transform.localPosition;
			_elementSize = ((RectTransform)prefab.transform).sizeDelta;

			for(int i = 0; i < poolSize; i++)
			{
				GameObject element = Instantiate(prefab);
				element.transform.SetParent(transform, false);
				_elements.Add((RectTransform)element.transform);
			}

			UpdateDataElements();
		}

		/// <summary>
		/// Refreshes every element from the data, after the data changed.
		/// </summary>
		public void UpdateDataElements()
		{
			RectTransform content = transform as RectTransform;
			if(content != null)
			{
				float length = Mathf.Max(0f, LineCount * Stride - Spacing);
				content.sizeDelta = _vertical ? new Vector2(content.sizeDelta.x, length) : new Vector2(length, content.sizeDelta.y);
			}

			PlaceElements(FirstVisibleLine());
		}

		/// <summary>
		/// Scrolls forward by one page.
		/// </summary>
		public void NextPage()
		{
			ScrollTo(Offset + PageLines * Stride);
		}

		/// <summary>
		/// Scrolls back by one page.
		/// </summary>
		public void PrevPage()
		{
			ScrollTo(Offset - PageLines * Stride);
		}

		/// <summary>
		/// Whether more than half of the pooled element is scrolled past the start of the viewport.
		/// </summary>
		public bool IsElementAboveViewingThreshold(int index)
		{
			return ElementCentre(index) < Offset;
		}

		/// <summary>
		/// Whether more than half of the pooled element lies past the end of the viewport.
		/// </summary>
		public bool IsElementBelowViewingThreshold(int index)
		{
			return ElementCentre(index) > Offset + ViewportLength;
		}

		protected override void OnManagedEnable()
		{
			EnableUpdate();
		}

		/// <summary>
		/// Re-places the pool when the content has moved onto other lines.
		/// </summary>
		public override void ManagedUpdate()
		{
			if(_elements.Count > 0)
			{
				int firstLine = FirstVisibleLine();
				if(firstLine != _firstLine)
				{
					PlaceElements(firstLine);
				}
			}
		}

		private int LineCount
		{
			get { return (GetDataLength() + _lines - 1) / _lines; }
		}

		private int PoolLines
		{
			get { return (_elements.Count + _lines - 1) / _lines; }
		}

		private float Spacing
		{
			get { return _vertical ? spacing.y : spacing.x; }
		}

		private float Stride
		{
			get { return (_vertical ? _elementSize.y : _elementSize.x) + Spacing; }
		}

		private float ViewportLength
		{
			get
			{
				if(_viewport == null)
				{
					return PoolLines * Stride;
				}
				return _vertical ? _viewport.rect.height : _viewport.rect.width;
			}
		}

		private int PageLines
		{
			get { return Mathf.Max(1, Mathf.FloorToInt((ViewportLength + Spacing) / Stride)); }
		}

		/// <summary>
		/// How far the content is scrolled from its start, along the scroll direction.
		/// </summary>
		private float Offset
		{
			get
			{
				Vector3 position = transform.localPosition;
				return _vertical ? position.y - _origin.y : _origin.x - position.x;
			}
		}

		private void ScrollTo(float offset)
		{
			float maxOffset = Mathf.Max(0f, (LineCount - PageLines) * Stride);
			offset = Mathf.Clamp(offset, 0f, maxOffset);

			Vector3 position = transform.localPosition;
			transform.localPosition = _vertical ? new Vector3(position.x, _origin.y + offset, position.z) : new Vector3(_origin.x - offset, position.y, position.z);

			int firstLine = FirstVisibleLine();
			if(firstLine != _firstLine)
			{
				PlaceElements(firstLine);
			}
		}

		private int FirstVisibleLine()
		{
			int maxLine = Mathf.Max(0, LineCount - PoolLines);
			return Mathf.Clamp(Mathf.FloorToInt(Offset / Stride), 0, maxLine);
		}

		private void PlaceElements(int firstLine)
		{
			_firstLine = firstLine;
			int dataLength = GetDataLength();
			bool noData = dataLength == 0;

			for(int i = 0; i < _elements.Count; i++)
			{
				int index = firstLine * _lines + i;
				int line = index / _lines;
				int across = index % _lines;

				RectTransform element = _elements[i];
				element.gameObject.SetActive(index < dataLength);
				element.localPosition = _vertical
					? new Vector3(across * (_elementSize.x + spacing.x), -line * Stride, 0f)
					: new Vector3(line * Stride, -across * (_elementSize.y + spacing.y), 0f);

				IVirtualContentItem item = element.GetComponent<IVirtualContentItem>();
				if(noData && item != null)
				{
					item.SetItemVisible(false);
				}
				else
				{
					UpdateElementAtIndex(element, index);
				}
			}
		}

		private float ElementCentre(int index)
		{
			Vector3 position = _elements[index].localPosition;
			float start = _vertical ? -position.y : position.x;
			return start + (_vertical ? _elementSize.y : _elementSize.x) / 2f;
		}
	}
}
