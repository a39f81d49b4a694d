using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A lobby world (GameListModel.worlds): its scene bundle and scene, its lobby data bundle, and how many slots it holds.
	/// </summary>
	[Serializable]
	public class WorldDataModel
	{
		public int id;
		public int slotCount;
		public string lobbyData;
		public string sceneBundle;
		public string sceneName;
	}
}
