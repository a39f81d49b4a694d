using System;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	/// <summary>
	/// One event of the dialog sequence that follows a completed quest (QuestCompleteModel.dialogEventSequence):
	/// a dialog line, a camera move or building upgrade on an asset, a world change, or rewards.
	/// </summary>
	[Serializable]
	public class DialogEventDataModel
	{
		public string type;
		public string asset;
		public int worldId;
		public bool skipPan;
		public string image;
		public string imagePosition;
		public string messageText;
		public RewardDataModel[] eRewards;
	}
}
