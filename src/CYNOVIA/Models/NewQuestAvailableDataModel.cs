using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A new quest the player can start (QuestModel.newQuestsAvailable): the popup asset announcing it, its world and block.
	/// </summary>
	[Serializable]
	public class NewQuestAvailableDataModel
	{
		public int worldId;
		public string newQuestAsset;
		public string blockDisplayName;
	}
}
