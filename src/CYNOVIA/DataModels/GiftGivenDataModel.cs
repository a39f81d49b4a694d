using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A gift the server recorded as sent (GiftsGivenModel.giftIds): the gift's id and the friend it went to.
	/// </summary>
	[Serializable]
	public class GiftGivenDataModel
	{
		public string id;
		public string facebookId;
	}
}
