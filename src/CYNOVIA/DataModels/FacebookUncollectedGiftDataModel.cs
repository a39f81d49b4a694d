using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// An app request (gift) still waiting on Facebook (FacebookUncollectedGiftsModel.data).
	/// </summary>
	[Serializable]
	public class FacebookUncollectedGiftDataModel
	{
		public string id;
	}
}
