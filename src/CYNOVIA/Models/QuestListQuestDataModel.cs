using System;

namespace CYNOVIA.Models
{
	/// <summary>
	/// A quest of a quest set in the full quest list (QuestListQuestSetDataModel.quests).
	/// </summary>
	[Serializable]
	public class QuestListQuestDataModel
	{
		public int id;
		public string stage;
		public string displayName;
	}
}
