/*
 * Carries a single server-sent flag saying whether the periodic coin bonus is active.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    public class PeriodicCoinBonusModel : BaseModel<PeriodicCoinBonusModel>
    {
        public bool active;
    }
}
