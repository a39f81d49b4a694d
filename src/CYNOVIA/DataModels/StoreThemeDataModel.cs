using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The look of a store (StoreDataModel.shopTheme): its title, its popup asset, and whether its timer shows.
	/// </summary>
	[Serializable]
	public class StoreThemeDataModel
	{
		public string title;
		public string asset;
		public bool showTimer;
	}
}
