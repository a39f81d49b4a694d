/*
 * Holds task definitions, each with a goal, id, type and slot numbers.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class TaskListModel : BaseModel<TaskListModel>
	{
		public TaskListDataModel[] taskList;
	}
	
	[System.Serializable]
	public class TaskListDataModel
	{
		public int goal;
		public string id;
		public string type;
		public int[] slots;
	}
}
