using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A friend's picture in a Facebook Graph friends answer ({"data":{"url":…}}).
	/// </summary>
	[Serializable]
	public class FacebookPictureData
	{
		public PictureDataDataModel data;
	}
}
