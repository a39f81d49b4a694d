namespace CYNOVIA.Utils
{
	/// <summary>
	/// Reusable id generator.
	/// </summary>
	public static class UniqueIdUtil
	{
		/// Return next uinque id as long value
		public static long GetUniqueId()
		{
			var id = _nextId;
			_nextId++;
			return id;
		}

		/// Return next uinque id as string which is converted from long value
		public static string GetUniqueIdStr()
		{
			return System.Convert.ToString(GetUniqueId());
		}

		// The next id for the unique id
		private static long _nextId = 0;
	}
}
