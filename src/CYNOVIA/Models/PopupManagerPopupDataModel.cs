using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A promo popup the server schedules (PopupManagerModel.popups): what it shows, from when, and the events that trigger it.
	/// </summary>
	[Serializable]
	public class PopupManagerPopupDataModel
	{
		/// <summary>
		/// An event that shows the popup, with the popup's priority for that event.
		/// </summary>
		[Serializable]
		public class TriggerDataModel
		{
			public string type;
			public int priority;
		}

		public string id;
		public string type;
		public string category;
		public long availableTime;
		public TriggerDataModel[] triggers;

		/// <summary>
		/// The priority of the trigger that queued the popup (set by PromoPopupController).
		/// </summary>
		[NonSerialized]
		public int activeEventPriority;
	}
}
