using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class UserFacebookModel : BaseModel<UserFacebookModel>
	{
		// Tells the name of the face book user
		public string name;
		public PictureDataModel picture;

		/// <summary>
		/// Gets the picture URL.
		/// </summary>
		/// <value>The picture URL.</value>
		public string pictureUrl
		{
			get
			{
				return picture.data.url;
			}
		}
	}
}
