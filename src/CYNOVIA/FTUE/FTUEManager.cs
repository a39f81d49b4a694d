using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SyneMex.Events;
using SyneMex.Utils;
using SyneMex.AssetLoading;
using SyneMex.Audio;
using SyneMex.ServerComs.Models;
using CYNOVIA.AssetBundles;
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.Facebook;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using CYNOVIA.StateMachine;
using CYNOVIA.UI;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.FTUE
{
	/// <summary>
	/// Static coordinator of FTUE stages. Its state lives in static fields and is driven through
	/// EventManager events named by the constants below.
	/// </summary>
	public static class FTUEManager
	{
		public const string FTUE_KILL							= "FTUEKill";

		public const string FTUE_STAGE_DONE						= "ftueStageDone";
		public const string FTUE_FLAG_SET_SEEN					= "ftueFlagSetSeen";
		public const string FTUE_ON_LOBBY_LOADED				= "ftueLobbyLoaded";
		public const string FTUE_ON_LOBBY_SHOWN				= "ftueOnLobbyShown";
		public const string FTUE_SHOW_CURRENT_STAGE			= "ftueShowCurrentStage";
		public const string FTUE_LETTERBOX_EVENT				= "ftueLetterBoxEvent";
		public const string FTUE_LOAD_SLOT						= "ftueLoadSlot";

		private static List<FTUEAsset> _ftueAssets;
		private static Dictionary<FTUEFlag, bool> _hasSeenFlags;
		private static FTUEAsset _currentStage;
		private static bool _stageFinished = true;
		private static bool _isActive;
		private static bool _resourcesLoaded;
		private static bool _bundleUnloaded;

		public static bool IsActive { get { return _isActive; } }
		/// <summary>
		/// Returns null whenever FTUE is inactive, even though _currentStage itself keeps its
		/// value.
		/// </summary>
		public static FTUEAsset CurrentStage { get { return _isActive ? _currentStage : null; } }
		public static bool IsCurrentStageFinished { get { return _isActive && _stageFinished; } }
		/// <summary>
		/// The challenge manager stays locked until FTUE_ReachLevelTwo is seen. This still answers
		/// after KillFtue, because HasSeenFlag falls back to FTUEFlags.
		/// </summary>
		public static bool ChallengeManagerLocked { get { return !HasSeenFlag( FTUEFlag.FTUE_ReachLevelTwo ); } }

		/// <summary>
		/// Music always plays in the first three stages. Later it plays only once the current stage
		/// has finished, the stage allows it, and its event's requirements currently fail.
		/// </summary>
		public static bool CanPlayIntroMusic {
			get {
				// are we in the middle of an FTUE event?
				if ( _isActive ) {
					// is this the beginning of the FTUE?
					if ( IsCurrentStage
					     (
						     FTUEFlag.FTUE_Intro,
						     FTUEFlag.FTUE_TokenSelect,
						     FTUEFlag.FTUE_FirstSpin
					     )
					   )
						return true;
					// is the previous event finished and is this new event allowed to play music?
					if ( _stageFinished && _currentStage != null )
						return _currentStage.canPlayIntroMusic && !_currentStage.ftueEvent
							               .TestRequirements();
					// the current FTUE event is not allowed to play music (but there's nothing to start playing)
					return false;
				}
				// intro music can play whenever FTUE is not running
				return true;
			}
		}

		public static void Initialize ()
		{
			// add event handlers
			EventManager.StartListening( FTUE_SHOW_CURRENT_STAGE, OnShowCurrentStage );
			EventManager.StartListening( FTUE_ON_LOBBY_LOADED, OnLobbyLoaded );
			EventManager.StartListening( FTUE_ON_LOBBY_SHOWN, OnLobbyShown );
			EventManager.StartListening( FTUE_STAGE_DONE, OnFtueStageDone );
			EventManager.StartListening( FTUE_KILL, KillFtue );
		}

		public static void LoadFtueAssets ( string bundleName )
		{
			// initialize handlers
			Initialize();
			// prepare FTUE for action!
			_isActive = true;
			// Both collections start empty. Until the bank arrives, HasSeenFlag answers every flag
			// from FTUEFlags.
			_ftueAssets = new List<FTUEAsset>();
			_hasSeenFlags = new Dictionary<FTUEFlag, bool>();
			AssetBundleManager.LoadClientAssetAsync<FTUEAssetBank>
			(
				bundleName,
				"FTUEAssetBank",
				OnFtueAssetBankLoaded
			);
		}

		/// <summary>
		/// Returns false when no stage is set, when FTUE is inactive, or when no flags are passed.
		/// </summary>
		public static bool IsCurrentStage ( params FTUEFlag[] flags )
		{
			if ( _currentStage != null && IsActive )
				for ( int i = 0, ii = flags.Length; i < ii; i++ )
					if ( _currentStage.ftueFlag == flags[ i ] )
						return true;
			return false;
		}

		public static bool DisableSpin ()
		{
			return FTUEDialoguePopup.IsActive && IsActive;
		}

		public static void LoadFirstSlot ()
		{
			// get worldId
			int worldIndex = BaseModel<PlayerModel>.Instance.CurrentWorld;
			// get the suggested first slot index in this world
			int gameIndex = BaseModel<GameListModel>.Instance.GetStartingSlotIndex( worldIndex );
			// get the slot instance
			SlotDataModel slot = BaseModel<GameListModel>.Instance.slots[ gameIndex ];
			// Load the slot via state machine
			SceneStateMachine.ChangeState
			(
				States.SlotLoadingState,
				slot.id,
				StateMachine.State.SlotGameState.SLOT_TRACK
			);
		}

		public static bool HasSeenFlag ( FTUEFlag flag )
		{
			// While active, local values win. A flag marked in SetSeenFlag reads as seen before
			// the server callback fires.
			bool hasSeenFlag;
			// check if FTUE Flow is active, if it is, return those values
			if ( _isActive && _hasSeenFlags.TryGetValue( flag, out hasSeenFlag ) )
				return hasSeenFlag;
			// otherwise, return from FTUEFlags static class
			return FTUEFlags.HasSeenFlag( flag );
		}

		public static void SetSeenFlag ( FTUEFlag flag, Action callback = null )
		{
			BaseModel<HasSeenFlagsModel>.Instance.SetSeenFlag( flag.ToString(), callback );
		}

		public static void SetSeenFlag ()
		{
			if ( _isActive )
			{
				// Only send if this flag hasn't been seen for this account yet
				if ( !HasSeenFlag( _currentStage.ftueFlag ) )
				{
					// The flag is marked locally before the server request, so a second call
					// before the reply skips this branch and sends nothing twice.
					_hasSeenFlags[_currentStage.ftueFlag] = true;

					SetSeenFlag( _currentStage.ftueFlag, SetFlagCallback );

					SendStats();
				}
				// Changes in FTUE flow could have re-set the flag
				else
				{
					// Still fire the event so listeners waiting on it carry on.
					EventManager.TriggerEvent( FTUE_FLAG_SET_SEEN );
				}
			}
		}

		public static void ActivateQuestManager ( object[] paramList )
		{
			if ( IsCurrentStageFinished ) SoundManager.PlayFromSoundBank( "buttonclick" );
			// paramList[0] must be a boxed int, or the cast throws. The popup receives -1 followed
			// by the challenge.
			int challenge = ( int )paramList[0];
			object[] questParams = { -1, challenge };
			// Open community goals popup
			PopupManager.AddPopup( "QuestLogData", questParams );
		}

		public static void StartStage ( FTUEAsset asset )
		{
			// Make sure the FTUE event should be active.
			if ( asset.ftueEvent.TestRequirements() )
			{
				// The request is dropped, not queued, while the previous stage is unfinished.
				if ( _stageFinished )  OnFtueStageStart( asset );
			}
		}

		public static FTUEAsset GetFtueAsset ( FTUEFlag flag )
		{
			// Returns null when no loaded asset carries the flag.
			return _ftueAssets.Find
			(
				delegate ( FTUEAsset asset )
				{
					return asset.ftueFlag == flag;
				}
			);
		}

		public static void Reset ()
		{
			// The list is cleared but kept, and _hasSeenFlags is left as is. With _isActive false,
			// HasSeenFlag reads FTUEFlags instead.
			_stageFinished = true;
			_isActive = false;
			if ( _ftueAssets != null )
				_ftueAssets.Clear();
			FTUEFlags.Reset();
		}

		private static void OnFtueAssetBankLoaded ( object asset, AssetRequest request )
		{
			// setup FTUE stage assets
			FTUEAssetBank ftueAssetBank = ( FTUEAssetBank ) asset;
			// The map must be built before GetFTUEAssetByStage is called.
			ftueAssetBank.BuildMap();
			// each element in the asset bank represents an FTUE event
			for ( int i = 0; i < ftueAssetBank.NumAssets; i++ )
			{
				FTUEAsset ftueAsset = ftueAssetBank.GetFTUEAssetByStage( i );

				// initialize the event
				ftueAsset.ftueEvent.InitializeEvent( ftueAsset );

				// add FTUE event to list of game events to handle
				_ftueAssets.Add( ftueAsset );
				// Dictionary.Add throws if the bank holds two assets with the same ftueFlag.
				_hasSeenFlags.Add( ftueAsset.ftueFlag, FTUEFlags.HasSeenFlag( ftueAsset.ftueFlag ) );

				// start listening for this event
				EventManager.StartListening
				(
					FTUEAsset.FtueFlagToString( ftueAsset.ftueFlag ),
					ftueAsset.ftueEvent.FTUEEventHandler
				);
			}
			// all ftue assets are loaded and ready to go
			_resourcesLoaded = true;
			// find the current ftue stage based on what the player has seen
			_currentStage = GetFtueAsset( GetCurrentFtueStage() );
		}

		/// <summary>
		/// Stage order follows FTUEFlag values, because Enum.GetNames returns names sorted by
		/// value. The first unseen flag wins, and if every flag is seen this falls back to
		/// FTUE_Intro.
		/// </summary>
		private static FTUEFlag GetCurrentFtueStage ()
		{
			// get all flags
			foreach ( string flagName in Enum.GetNames( typeof( FTUEFlag ) ) )
			{
				// convert to FTUEFlag
				var flag = (FTUEFlag) Enum.Parse( typeof( FTUEFlag ), flagName, true );
				// if it exists, see if the player has seen this flag yet
				if ( !HasSeenFlag( flag ) ) return flag;
			}
			// return initial flag
			return FTUEFlag.FTUE_Intro;
		}

		private static void OnShowCurrentStage ()
		{
			// is this an FTUEDialoguePopupData? we can tell it things
			if ( _currentStage.popupId == "FTUEDialoguePopupData" )
				PopupManager.AddPopup
				(
					_currentStage.popupId,
					_currentStage.isModal,
					_currentStage.isQueuable,
					false,
					true,
					0
				);
			else
				PopupManager.AddPopup( _currentStage.popupId );
		}

		private static void OnFtueStageStart ( FTUEAsset ftueAsset )
		{
			// start the new stage
			_stageFinished = false;
			_currentStage = ftueAsset;
			_currentStage.ftueEvent.OnEventStarted();
			// does this stage want to show a popup?
			if ( !string.IsNullOrEmpty( _currentStage.popupId ) )
				OnShowCurrentStage();
		}

		private static void OnFtueStageDone ()
		{
			// The stage is marked finished before notifying the event, so a StartStage reached
			// from inside OnEventFinished is not ignored.
			_stageFinished = true;
			// Notify the current FTUE event
			_currentStage.ftueEvent.OnEventFinished();
			// should we think about unloading the FTUE bundle?
			if ( !_bundleUnloaded )
			{
				// The "ftue" bundle is unloaded once, after the first finished stage. The assets
				// already loaded stay referenced in _ftueAssets.
				_bundleUnloaded = true;
				AssetBundleManager.UnloadClientAssetBundle( "ftue" );
			}
		}

		private static void KillFtue ()
		{
			Debug.Log
			(
				"FTUE is over."
			);

			// Clean up any loaded resources.
			_isActive = false;
			// _isActive is cleared first, so HasSeenFlag never touches the null dictionary
			// afterwards.
			_ftueAssets.Clear();
			_ftueAssets = null;
			_hasSeenFlags.Clear();
			_hasSeenFlags = null;

			// Send FTUE stats
			Stat.FTUEComplete();

			// remove all FTUE bobbing arrows - FTUE is over
			foreach ( string flagName in Enum.GetNames( typeof( FTUEFlag ) ) )
			{
				// Arrow data is keyed by the FTUEFlag names.
				UIBobbingArrowData.RemoveArrowData( flagName );
			}
		}

		private static void OnLobbyLoaded ()
		{
			// Call discovered LoadLobby handler
			if ( _resourcesLoaded && _isActive )
				_currentStage.ftueEvent.OnLobbyLoaded();
		}

		private static void OnLobbyShown ()
		{
			// Call discovered LoadLobby handler
			if ( _resourcesLoaded && _isActive )
				_currentStage.ftueEvent.OnLobbyShown();
		}

		private static void SendStats ()
		{
			FTUEStat ftueStat = _currentStage.ftueStat;
			// Stages whose ftueStat is None report nothing.
			if ( ftueStat != FTUEStat.None )
				CYNOVIA.Stats.Stat.FTUEStage( ftueStat );
		}

		private static void SetFlagCallback ()
		{
			// fire this event when the flag has been set on the server
			EventManager.TriggerEvent( FTUE_FLAG_SET_SEEN );
		}
	}
}
