using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// One of the player's ids for business on Facebook (FacebookIDsForBusinessModel.data): the id and the app it belongs to.
	/// </summary>
	[Serializable]
	public class FacebookIDsForBusinessDataModel
	{
		/// <summary>
		/// The app of an id for business.
		/// </summary>
		[Serializable]
		public class AppDataModel
		{
			public string name;
		}

		public string id;
		public AppDataModel app;
	}
}
