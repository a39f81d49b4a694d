using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A quest set of the player (QuestModel.questSets): its current quest, the worlds it belongs to and the
	/// states of its buildings.
	/// </summary>
	[Serializable]
	public class QuestSetDataModel
	{
		public int id;
		public string type;
		public int worldId;
		public int[] worldIds;
		public bool noCurrentQuest;
		public QuestDataModel currentQuest;
		public BuildingDataModel[] buildingStates;
	}
}
