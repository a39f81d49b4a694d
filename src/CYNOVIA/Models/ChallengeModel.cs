/*
 * Holds the player's challenge statuses from the server. Every method treats a null array as
 * empty, scans in array order and stops at the first match.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using UnityEngine;

namespace CYNOVIA.Models
{
    public class ChallengeModel : BaseModel<ChallengeModel>
    {
        public ChallengeStatusDataModel[] challengeStatuses;

        public ChallengeStatusDataModel GetStatus( string challengeId )
        {
	        if( challengeStatuses!=null )
	        {
		        foreach( ChallengeStatusDataModel challenge in challengeStatuses )
		        {
			        if( challenge.id == challengeId )
				        return challenge;
		        }
	        }
	        return null;
        }

        /// <summary>
        /// True as soon as any status is active; false for a null or empty array.
        /// </summary>
        public bool HasActiveChallenge()
        {
            if( challengeStatuses != null )
            {
                foreach( ChallengeStatusDataModel challenge in challengeStatuses )
                {
                    if( challenge.active )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When several statuses are active, only the earliest in the array is returned; null if
        /// none is active.
        /// </summary>
        public ChallengeStatusDataModel GetActiveChallenge()
        {
	        if( challengeStatuses!=null )
	        {
	            foreach( ChallengeStatusDataModel challenge in challengeStatuses )
		        {
			        if( challenge.active )
				        return challenge;
		        }
	        }
	        return null;
        }

        /// <summary>
        /// Same id match as GetStatus, but answers with a bool instead of the status.
        /// </summary>
        public bool HasChallenge( string challengeId )
        {
            if (challengeStatuses != null)
            {
                foreach (ChallengeStatusDataModel challenge in challengeStatuses)
                {
                    if (challenge.id == challengeId)
                        return true;
                }
            }
            return false;
        }
    }
}
