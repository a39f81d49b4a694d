using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The app request a player launched the game from (Graph answer read by FacebookManager): its id, its data
	/// ("type=invite…" or "type=gift…") and who sent it.
	/// </summary>
	[Serializable]
	public class FacebookLinkDataModel
	{
		/// <summary>
		/// The sender of the request.
		/// </summary>
		[Serializable]
		public class FromDataModel
		{
			public string id;
		}

		public string id;
		public string data;
		public FromDataModel from;
	}
}
