using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A Facebook profile picture as the game server passes it on ({"data":{"url":…}}).
	/// </summary>
	[Serializable]
	public class PictureDataModel
	{
		public PictureDataDataModel data;
	}
}
