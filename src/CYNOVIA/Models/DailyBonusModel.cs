/*
 * Holds daily bonus state from the server: per-day loot cards, consecutive-day count,
 * availability, next time and message fields.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
    public class DailyBonusModel : BaseModel<DailyBonusModel>
    {
        public DailyBonusCardDataModel[] lootPerDay;
        public int consecutiveDaysCount;
        public bool bonusAvailable;
        public int nextTime;
        public string creativeId;
        public string defaultMessage;

        public bool LocalNotificationsEnabled
        {
            // Local notifications count as enabled only when a non-empty creativeId arrived.
            get { return !string.IsNullOrEmpty( creativeId ); }
        }
    }
}
