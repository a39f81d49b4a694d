namespace CYNOVIA.StateMachine
{
	/// <summary>
	/// The scene states that <see cref="SceneStateMachine"/> registers. Each name is the state's STATE_NAME.
	/// </summary>
	public enum States
	{
		PreloaderState,
		LobbyLoadingState,
		LobbyState,
		SlotLoadingState,
		SlotGameState
	}
}
