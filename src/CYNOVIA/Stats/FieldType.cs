namespace CYNOVIA.Stats
{
	/// <summary>
	/// The type of a stat field's value (StatsField.type); the value itself is kept as a string.
	/// </summary>
	public enum FieldType
	{
		Int,
		Long,
		Float,
		Double,
		Bool,
		String
	}
}
