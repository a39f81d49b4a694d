using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A/B test settings of the customer service flow (ABTestModel.customerServiceFlow).
	/// </summary>
	[Serializable]
	public class CustomerServerFlow
	{
		/// <summary>
		/// Who gets the help desk button: SettingsPopup compares it with its CUSTSERV_* values.
		/// </summary>
		public string helpDesk;
	}
}
