using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The slot's history that the server sends with gameLoad (GameLoadModel.slotHistory).
	/// Nothing in the client reads its contents yet.
	/// </summary>
	[Serializable]
	public class SlotHistoryDataModel
	{
	}
}
