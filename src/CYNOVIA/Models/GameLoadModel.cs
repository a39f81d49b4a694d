/*
 * Holds game load data from the server: bets per line, default bet, scripted spins and slot
 * history. ResetToDefaults clears only scriptedSpins.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
    public class GameLoadModel : BaseModel< GameLoadModel >
    {
        public int referenceId;
        public long[] betsPerLine;
        public long defaultBet;
        public SingleSpin[] scriptedSpins;
        public SlotHistoryDataModel slotHistory;

        public override void ResetToDefaults()
        {
            scriptedSpins = null;
        }
    }
}
