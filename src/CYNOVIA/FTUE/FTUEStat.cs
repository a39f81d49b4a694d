namespace CYNOVIA.FTUE
{
	/// <summary>
	/// The FTUE steps sent as the ftue_step stat; the value is the step number sent.
	/// Steps 0-2 are the start-up before the intro, the intro popup sends 3 + the index of each dialog line the
	/// player moves on from (FTUEIntroPopup), and the later steps follow from 20 in the order they happen.
	/// </summary>
	public enum FTUEStat
	{
		/// <summary>
		/// An FTUE stage that sends no step.
		/// </summary>
		None = -1,

		FTUE_Stat_LoadScreen = 0,
		FTUE_Stat_LobbyLoad = 1,
		FTUE_Stat_PanToHotel = 2,

		FTUE_Stat_LevelUpImpression = 20,
		FTUE_Stat_LevelUpCollect,
		FTUE_Stat_CompleteFirstTask,
		FTUE_Stat_TaskCollectComplete,
		FTUE_Stat_QuestCompleteImpression,
		FTUE_Stat_QuestCompleteCollectReward
	}
}
