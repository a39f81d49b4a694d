using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The data of a Facebook picture: where the image is.
	/// </summary>
	[Serializable]
	public class PictureDataDataModel
	{
		public string url;
	}
}
