using System;

namespace CYNOVIA.BackgroundLoaderManagement
{
	/// <summary>
	/// One block of a WorldBackgroundLoadList: the assets to load in the background while the block's building
	/// is below the given state.
	/// </summary>
	[Serializable]
	public class Block
	{
		public string BlockId;
		public int BuildingState;
		public string[] list;
	}
}
