/*
 * Serializable record of one challenge's state, held in public fields with no behaviour.
 */
using System;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class ChallengeStatusDataModel 
	{
		public string id;
		public int progress;
		public bool active;
		public int bet;
		public int spins;
	}
}
