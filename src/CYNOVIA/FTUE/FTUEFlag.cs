namespace CYNOVIA.FTUE
{
	/// <summary>
	/// The FTUE stages, in the order they run. FTUEManager takes the first flag not seen as the current stage, an
	/// FTUEAsset's stage listens for the event named after its flag, and setFlag sends the flag's name.
	/// The values are those of FTUEFlags.PreviousVersionFlags, so a flag seen under an older name still counts.
	/// </summary>
	public enum FTUEFlag
	{
		FTUE_Intro,

		/// <summary>
		/// The intro before its popup shows: the lobby's camera fly-in (LobbyView) that ends by raising the
		/// FTUE_Intro event. It is the same stage as FTUE_Intro, declared after it so the stage's name stays FTUE_Intro.
		/// </summary>
		FTUE_PreBonus = FTUE_Intro,

		FTUE_TokenSelect,
		FTUE_EnterSlot,
		FTUE_FirstSpin,
		FTUE_ReachLevelTwo,
		FTUE_SelectFirstTask,
		FTUE_CompleteFirstTask,
		FTUE_GoToQuest_One,
		FTUE_CompleteFirstQuest,
		FTUE_GoToIncome,
		FTUE_CollectIncome,
		FTUE_GoToTaskManager,
		FTUE_EndFTUE
	}
}
