/*
 * Friend record whose constructor builds the nested picture objects, so pictureUrl can read the
 * given URL straight away.
 */
using System;
using CYNOVIA.Utils;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class FriendDataModel
	{
		public string id;
		public string name;
		public PictureDataModel picture;
		public int activeTokenId;
		public long playerId;
		public int level;

		public FriendDataModel(string fid, string fname, string furl)
		{
			this.id = fid;
			this.name = fname;
			this.picture = new PictureDataModel();
			this.picture.data = new PictureDataDataModel();
			this.picture.data.url = furl;
		}

		public string pictureUrl
		{
			get { return picture.data.url; }
		}
	}
}
