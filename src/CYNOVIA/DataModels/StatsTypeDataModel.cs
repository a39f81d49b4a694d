using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The type field of an Upsight stat: a value, or a format whose arguments are the named stat fields.
	/// </summary>
	[Serializable]
	public class StatsTypeDataModel
	{
		public string value;
		public string[] formatFields;
	}
}
