using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The paging part of a Facebook Graph list answer. The client reads one page only, so nothing reads its contents.
	/// </summary>
	[Serializable]
	public class FacebookPagingDataModel
	{
	}
}
