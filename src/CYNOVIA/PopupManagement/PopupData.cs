using UnityEngine;
using System;

namespace CYNOVIA.PopupManagement
{
	/// <summary>
	/// Contains basic information about a popup.
	/// </summary>
	[Serializable]
	[CreateAssetMenu( menuName = "Popup/Data", fileName = "PopupData" )]
	public class PopupData : ScriptableObject 
	{
		/// <summary>
		/// The name of the AssetBundle that contains the prefab used for this popup.
		/// </summary>
		public string bundleName;
		/// <summary>
		/// The name of the prefab within the asset bundle.
		/// </summary>
		public string prefabName;
		/// <summary>
		/// Indicates that this popup is shown over a modal blocker.
		/// </summary>
		public bool isModal = true;
		/// <summary>
		/// Indicates this popup supports queuing(by default all popups do).
		/// </summary>
		public bool isQueuable = true;
		/// <summary>
		/// Only 1 popup of this type can exist at a time.
		/// </summary>
		public bool isUnique = true;
		/// <summary>
		/// Indicates that this popup should queue even if another popup of the same type currently exists.
		/// </summary>
		public bool isQueuedIfExists;
		/// <summary>
		/// Indicates order this popup is relative to others in the queue. Higher numbers are displayed after lower numbers.
		/// </summary>
		public int priority;
		/// <summary>
		/// Indicates when the popup itself should close after shown if still open. 0 means this time limit is ignored.
		/// </summary>
		public int expireTimeInSeconds;
	}
}
