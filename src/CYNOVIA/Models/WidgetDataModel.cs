using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A dashboard widget the server turns on (WidgetModel.widgets); its priority is its place in the server's list.
	/// </summary>
	[Serializable]
	public class WidgetDataModel
	{
		public string id;

		/// <summary>
		/// Set by WidgetModel from the widget's index.
		/// </summary>
		[NonSerialized]
		public int priority;
	}
}
