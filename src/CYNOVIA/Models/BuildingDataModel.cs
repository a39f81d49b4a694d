using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// The state of one building of a quest set (QuestSetDataModel.buildingStates): the building asset and its upgrade state.
	/// </summary>
	[Serializable]
	public class BuildingDataModel
	{
		public string asset;
		public int buildingState;
	}
}
