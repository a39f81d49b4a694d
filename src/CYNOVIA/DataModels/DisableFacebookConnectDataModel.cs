/*
 * Serializable holder for one boolean enabled flag read from data.
 */
using System;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class DisableFacebookConnectDataModel
	{
		public bool enabled;
	}
}
