/*
 * Carries a dialog event sequence, which is null until set.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class QuestCompleteModel : BaseModel<QuestCompleteModel>
	{
		public DialogEventDataModel[] dialogEventSequence = null;
	}
}
