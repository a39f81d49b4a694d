/*
 * A flat set of player attribute values with no behaviour.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class StatsAttributesModel : BaseModel<StatsAttributesModel>
	{
		/// <summary>
		/// uuid, platformInstallDate and the two purchase times start as empty strings, whereas
		/// gender, createDate and the other string fields start null.
		/// </summary>
		public string uuid = string.Empty;
		public string platformInstallDate = string.Empty;
		public int consecutiveDaysPlayed;
		public string firstPurchaseTime = string.Empty;
		public string lastPurchaseTime = string.Empty;
		public int currentWeeklySpend;
		public int currentMonthlySpend;
		public string gender;
		public string createDate;
		public bool isTester;
		public bool isCheater;
		public int purchases = 0;
		public long revenue = 0;                // In pennies
		public int lifetimeMonopolyBucks = 0;
		public long lastPurchaseAmount = 0;     // In pennies
		public int level;                       // Players current level
		public int levelTrack;
		public int slotTrack;
		public int taskList;
		public int maxWeeklySpend;
		public int sessionSpins;
		public int playingFriends;
		public string tasksCompleted;
		public string standardQuestsCompleted;
		public string prestigeQuestsCompleted;
		public string eventQuestsCompleted;
		public string lastLogins;
		public string lastLoginDays;
	}
}
