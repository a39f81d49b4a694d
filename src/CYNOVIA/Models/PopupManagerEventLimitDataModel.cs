using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// How many promo popups one event may show (PopupManagerModel.eventLimits).
	/// </summary>
	[Serializable]
	public class PopupManagerEventLimitDataModel
	{
		public string type;
		public int viewLimit;
	}
}
