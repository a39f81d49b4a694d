/*
 * Holds server challenge definitions and the ids flagged as new, with linear lookups by id and a
 * sorted view for featured display.
 */
using System.Collections.Generic;
using System.Linq;
using CYNOVIA.DataModels;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    public class ChallengeInfoModel : BaseModel<ChallengeInfoModel>
    {
        public ChallengeDataModel[] challenges;
        public int rerollCost;
        public string[] newChallengeIds;

        /// <summary>
        /// Linear scan that returns the first challenge with a matching id, or null if none
        /// matches; challenges must be non-null.
        /// </summary>
        public ChallengeDataModel GetChallengeData( string challengeId )
        {
            for( int i = 0; i < challenges.Length; i++ )
            {
                if( challenges[i].id == challengeId )
                    return challenges[i];
            }

            return null;
        }

        public bool IsNew( string challengeId )
        {
            for( int i = 0; i < newChallengeIds.Length; i++ )
            {
                if( newChallengeIds[i] == challengeId )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a new sorted array on each read, ascending by FeaturedLevel and then by id.
        /// Example: (b,2), (c,1), (a,1) gives a, c, b.
        /// </summary>
        public ChallengeDataModel[] featureSortedChallenges
        {
            get
            {
                var challengeList = new List<ChallengeDataModel>( challenges );

                List<ChallengeDataModel> result = new List<ChallengeDataModel>( challengeList.OrderBy( x => x.FeaturedLevel ).ThenBy( x => x.id ) );
                return result.ToArray();
            }
        }

        /// <summary>
        /// Debug text that lists both arrays; each id, including the last, is followed by ", ".
        /// </summary>
        public override string ToString()
        {
            string result = "Challenges: ";

            foreach( ChallengeDataModel challenge in challenges )
                result += challenge.id + ", ";

            result += " NEW: ";
            foreach( var newChallengeId in newChallengeIds )
                result += newChallengeId + ", ";

            return result;
        }
    }
}
