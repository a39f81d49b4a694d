/*
 * Leaderboard entry whose PlayerName property appends " (me)" when playerId equals the id of the
 * BaseModel<PlayerModel>.Instance player.
 */
using System;
using System.Text;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class TycoonModeTopPlayerDataModel
    {
        public int playerId;
        public string playerName;
        public int playerTokenId;
        public int playerTierData;
        public int trophyCount;
        public long tycoonXP;

        public string PlayerName
        {
            get
            {
                // A null playerName starts the builder empty, so the result is "" or " (me)".
                var builder = new StringBuilder(playerName);
                if (playerId == BaseModel<PlayerModel>.Instance.id)
                {
                    builder.Append(" (me)");
                }
                return builder.ToString();
            }
        }
    }
}
