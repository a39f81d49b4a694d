namespace CYNOVIA.Models
{
	/// <summary>
	/// The slot states alias <c>Logger</c> to this class so that the name does not stand for UnityEngine.Logger;
	/// they log through Debug, so it has no members.
	/// </summary>
	public static class Logger
	{
	}
}
