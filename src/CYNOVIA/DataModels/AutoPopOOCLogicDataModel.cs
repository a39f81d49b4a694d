using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A/B test settings of the automatic out-of-coins popup, as the game server sends them in ABTestModel.autoPopOOCLogic.
	/// Nothing in the client reads its contents yet.
	/// </summary>
	[Serializable]
	public class AutoPopOOCLogicDataModel
	{
	}
}
