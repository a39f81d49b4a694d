using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// Renames a stat field for Upsight: key is the client's field name, value the name sent.
	/// </summary>
	[Serializable]
	public class StatsFieldMapDataModel
	{
		public string key;
		public string value;
	}
}
