/*
 * Backs a developer popup that edits the current player's state. It fills its inputs from the
 * player, daily-bonus and slot models, and fills the quest dropdowns once the quest list model
 * calls its listener. As dropdowns and toggles change, their handlers write choices into the
 * shared _requestData dictionary. OnApplyButtonClicked adds the edited fields and the player id,
 * then passes the set to SendDevToolRequest. The completion callback, OnRequestComplete, fires
 * either "reset" or "dashboardRefreshAll" depending on _reset, then destroys the popup. The quest
 * dropdowns cascade world to block to quest, and each is rebuilt when the one above it changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using MC.IAP;
using CYNOVIA.UI.Lobby;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using SyneMex.Events;
using SyneMex.AnimationManagement;
using SyneMex.Utils;

namespace CYNOVIA.UI
{
    public class DevToolPopup : PopupManagement.Popup
    {
		/// <summary>
		/// Written to the "maxLevelOverride" setting when the unlock-slots toggle is on at apply
		/// time.
		/// </summary>
		private const int MAX_LEVEL = 999;

		[SerializeField] private GameObject _console;
		[SerializeField] private TextMeshProUGUI _consoleText;
		[SerializeField] private Animator _animator;
		/// <summary>
		/// Sliders are used as on/off toggles: any value above 0 counts as on.
		/// </summary>
		[SerializeField] private Slider _resetPlayer;
		[SerializeField] private Slider _resetScrollBounds;
		[SerializeField] private Slider _skipFTUE;
		[SerializeField] private Slider _unlockSlots;
		[SerializeField] private Slider _resetPurchases;
		[SerializeField] private TMP_InputField _level;
		[SerializeField] private TMP_InputField _coins;
		[SerializeField] private TMP_InputField _bucks;
		[SerializeField] private Dropdown _dailyBonus;
		[SerializeField] private Dropdown _questSlotMachine;
		[SerializeField] private Dropdown _questTaskType;
		[SerializeField] private Dropdown _questWorld;
		[SerializeField] private Dropdown _questBlock;
		[SerializeField] private Dropdown _questQuest;

		/// <summary>
		/// Parallel to the _questQuest options: index 0 holds -1 for the "---" entry, and each
		/// quest id is appended with its option, so the dropdown value indexes straight into this
		/// list.
		/// </summary>
		private List<int> _selectedQuestIds = new List<int>();
		/// <summary>
		/// Index 0 holds -1, meaning no slot, so a slot dropdown value of 0 sends nothing; slot ids
		/// follow in the same order their options were appended.
		/// </summary>
		private List<int> _selectedSlotIds = new List<int>();
		/// <summary>
		/// Parallel to the task dropdown: index 0 is an empty string, which OnTaskTypeChanged
		/// treats as no task chosen.
		/// </summary>
		private List<string> _selectedTaskCompositions = new List<string>();
		/// <summary>
		/// Id of the first quest list in the chosen world that has a quest in the chosen block, or
		/// -1 if none matched.
		/// </summary>
		private int _selectedQuestSet;
		private string _selectedBlock;
		/// <summary>
		/// Chooses the event fired after a request: true gives the heavier "reset", false gives
		/// "dashboardRefreshAll".
		/// </summary>
		private bool _reset;

		private PlayerModel _player;
		private AnimatorManager _animatorManager;
		private StringBuilder _logBuilder = new StringBuilder();
		/// <summary>
		/// Shared across handlers until apply. Dictionary.Add throws on an existing key, so each
		/// handler removes its keys before adding them again.
		/// </summary>
		private Dictionary<string, string> _requestData = new Dictionary<string, string>();

		protected override void OnResourcesLoaded()
		{
			_animatorManager = new AnimatorManager( _animator );
			_animatorManager.SetParameter( "bShow", true );

			// The listeners are registered before LoadQuests runs. OnQuestListUpdated is what
			// fills the world dropdown.
			BaseModel<QuestListModel>.Instance.AddListener( OnQuestListUpdated );
			BaseModel<TaskListModel>.Instance.AddListener( OnTaskListUpdated );

			_player = BaseModel<PlayerModel>.Instance;
			_level.text = _player.level.ToString();
			_coins.text = _player.credits.ToString();
			_bucks.text = _player.MonopolyBucks.ToString();
			// The dropdown index stands for the day count, so for example a count of 3 selects
			// option 3.
			_dailyBonus.value = BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount;

			LoadSlots();
			LoadQuests();
			LoadTasks();
		}

		protected override void OnPopupDisable()
		{
			BaseModel<QuestListModel>.Instance.RemoveListener( OnQuestListUpdated );
			BaseModel<TaskListModel>.Instance.RemoveListener( OnTaskListUpdated );
		}

		public void OnResetToggleChanged()
		{
			// A full reset excludes the individual toggles, so turning it on switches them all
			// off.
			if ( _resetPlayer.value > 0 )
			{
				_skipFTUE.value = 0;
				_unlockSlots.value = 0;
				_resetPurchases.value = 0;
				_dailyBonus.value = 0;
				_reset = true;
			}
		}

		public void OnResetScrollBounds()
		{
			ResetScrollBounds();
		}

		private void ResetScrollBounds () {
			if ( _resetScrollBounds.value > 0 )
			{
				LobbyView.Instance.ResetScrollBounds();
			}
		}

		public void OnTogglesChanged()
		{
			// The reverse of OnResetToggleChanged: turning on any individual change cancels the
			// full reset.
			if ( _skipFTUE.value > 0 ||
				 _unlockSlots.value > 0 ||
				 _resetPurchases.value > 0 ||
				 _dailyBonus.value > 0 )
			{
				_resetPlayer.value = 0;
				_reset = false;
			}
		}
		public void OnSlotMachineChanged()
		{
			_questTaskType.ClearOptions();
			_questTaskType.options.Add( new Dropdown.OptionData( "---" ) );
			_questTaskType.value = 0;
			_questTaskType.RefreshShownValue();

			_requestData.Remove( "slotId" );
			_requestData.Remove( "taskCompositionId" );

			// This returns before the composition list is cleared, so without task data the old
			// entries stay in place.
			if ( BaseModel<TaskListModel>.Instance == null ||
				 BaseModel<TaskListModel>.Instance.taskList == null ) return;

			int slotDropDownIndex = _questSlotMachine.value;
			int slotId = _selectedSlotIds[slotDropDownIndex];
			_selectedTaskCompositions.Clear();
			_selectedTaskCompositions.Add( string.Empty );

			// A slot id of -1, the "---" entry, leaves only the empty composition, so the task
			// dropdown offers nothing to pick.
			if ( slotId < 0 ) return;

			for ( int i = 0; i < BaseModel<TaskListModel>.Instance.taskList.Length; i++ )
			{
				for ( int j = 0; j < BaseModel<TaskListModel>.Instance.taskList[i].slots.Length; j++ )
				{
					if ( BaseModel<TaskListModel>.Instance.taskList[i].slots[j] == slotId )
					{
						_questTaskType.options.Add( new Dropdown.OptionData( BaseModel<TaskListModel>.Instance.taskList[i].type + " " +
																			 BaseModel<TaskListModel>.Instance.taskList[i].goal ) );
						_selectedTaskCompositions.Add( BaseModel<TaskListModel>.Instance.taskList[i].id );
					}
				}
			}
		}

		public void OnTaskTypeChanged()
		{
			_requestData.Remove( "slotId" );
			_requestData.Remove( "taskCompositionId" );

			int slotDropDownIndex = _questSlotMachine.value;
			int slotId = _selectedSlotIds[slotDropDownIndex];

			if ( slotId < 0 ) return;

			int typeDropDownIndex = _questTaskType.value;
			string taskCompositionId = _selectedTaskCompositions[typeDropDownIndex];

			// An empty id, dropdown index 0, removes the task request entirely rather than sending
			// a blank one.
			if ( taskCompositionId.Length > 0 )
			{
				_requestData.Add( "slotId", slotId.ToString() );
				_requestData.Add( "taskCompositionId", taskCompositionId );
			}
		}

		public void OnObjectiveChanged()
		{
			Debug.Log( "OnObjectiveChanged" );
		}

		public void OnQuestWorldChanged()
		{
			_questBlock.ClearOptions();
			_questBlock.options.Add( new Dropdown.OptionData( "---" ) );

			int worldId = _questWorld.value;
			// Index 0 is the "---" placeholder. Every other option text is a world number that is
			// parsed back to an int.
			if ( _questWorld.options[worldId].text != "---" )
			{
				worldId = Int32.Parse( _questWorld.options[worldId].text );

				for ( int i = 0; i < BaseModel<QuestListModel>.Instance.questList.Length; i++ )
				{
					bool isInWorld = false;

					for ( int j = 0; j < BaseModel<QuestListModel>.Instance.questList[i].worldIds.Length; j++ )
					{
						if ( BaseModel<QuestListModel>.Instance.questList[i].worldIds[j] == worldId )
						{
							isInWorld = true;
							// Setting j to the length ends the inner loop at the first matching
							// world id.
							j = BaseModel<QuestListModel>.Instance.questList[i].worldIds.Length;
						}
					}

					if ( isInWorld )
					{
						// Blocks from every quest list in the world are appended in list order.
						// Duplicates across lists are not merged.
						for ( int j = 0; j < BaseModel<QuestListModel>.Instance.questList[i].blockList.Count; j++ )
						{
							_questBlock.options.Add( new Dropdown.OptionData( BaseModel<QuestListModel>.Instance.questList[i].blockList[j] ) );
						}
					}
				}
			}

			_selectedBlock = string.Empty;
			_questBlock.RefreshShownValue();

			OnQuestBlockChanged( true ); //Fire block changed event to account for dropdown value remaining constant
		}

		public void OnQuestBlockChanged( bool initialSetup = false )
		{
			_questQuest.ClearOptions();
			_selectedQuestIds.Clear();
			_questQuest.options.Add( new Dropdown.OptionData( "---" ) );
			_selectedQuestIds.Add( -1 );

			int worldId = _questWorld.value;
			// With no world chosen, only the placeholder entry and its -1 id remain.
			if ( _questWorld.options[worldId].text == "---" ) return;

			worldId = Int32.Parse( _questWorld.options[worldId].text );

			int blockIndex = _questBlock.value;
			string block = _questBlock.options[ blockIndex ].text;
			_selectedBlock = block;
			_selectedQuestSet = -1;
			// The quest dropdown is reset to the placeholder, so each OnQuestQuestChanged call
			// below reads id -1 and requests the whole block by its text.
			_questQuest.value = 0;

			for ( int i = 0; i < BaseModel<QuestListModel>.Instance.questList.Length; i++ )
			{
				bool isInWorld = false;

				for ( int j = 0; j < BaseModel<QuestListModel>.Instance.questList[i].worldIds.Length; j++ )
				{
					if ( BaseModel<QuestListModel>.Instance.questList[i].worldIds[j] == worldId )
					{
						isInWorld = true;
						j = BaseModel<QuestListModel>.Instance.questList[i].worldIds.Length;
					}
				}

				if ( isInWorld )
				{
					for ( int j = 0; j < BaseModel<QuestListModel>.Instance.questList[i].quests.Length; j++ )
					{
						if ( BaseModel<QuestListModel>.Instance.questList[i].quests[j].stage == block )
						{
							if ( _selectedQuestSet < 0 ) 
							{
								_selectedQuestSet = BaseModel<QuestListModel>.Instance.questList[i].id;
							}

							// During the initial rebuild from OnQuestWorldChanged no request keys
							// are written. Otherwise each matching quest rewrites the same keys,
							// which the remove-then-add in OnQuestQuestChanged allows.
							if ( !initialSetup )
							{
								OnQuestQuestChanged();
							}
							
							_questQuest.options.Add( new Dropdown.OptionData( BaseModel<QuestListModel>.Instance.questList[i].quests[j].displayName ) );
							_selectedQuestIds.Add( BaseModel<QuestListModel>.Instance.questList[i].quests[j].id );
						}
					}
				}
			}

			_questQuest.RefreshShownValue();
		}

		public void OnQuestQuestChanged()
		{
			int questIndex = _questQuest.value;
			int questId = _selectedQuestIds[ questIndex ];

			_requestData.Remove( "questSet" );
			_requestData.Remove( "questId" );
			_requestData.Remove( "questBlockText" );
			_requestData.Add( "questSet", _selectedQuestSet.ToString() );

			// Ids above 0 target a single quest. The -1 placeholder falls back to the block name,
			// so picking "---" under block "B" sends questBlockText = "B".
			if ( questId > 0 )
			{
				_requestData.Add( "questId", questId.ToString() );
			}
			else
			{
				_requestData.Add( "questBlockText", _selectedBlock );
			}
		}

		public void OnClearDevicePurchases()
		{
			Purchasing.ConsumeAllPurchases();
		}

		public void OnApplyButtonClicked()
		{
			PlayerModel originalPlayer = BaseModel<PlayerModel>.Instance;

			// OnResetScrollBounds already acts on the toggle, so this repeats the same check at
			// apply time.
			if ( _resetScrollBounds.value > 0 )
			{
				ResetScrollBounds();
			}

			if ( _resetPlayer.value > 0 )
			{
				_requestData.Add( "resetPlayer", "true" );
				// Local settings are deleted immediately here, not in the completion callback.
				Settings.DeleteAll();
				_reset = true;
			}
			else
			{
				// Values are compared as strings, so with level 12 the text "12" adds nothing,
				// "15" sends level=15, and "012" also counts as a change.
				ApplyIfChanged( originalPlayer.level.ToString(), _level.text, "level" );
				ApplyIfChanged( originalPlayer.credits.ToString(), _coins.text, "credits" );
				ApplyIfChanged( originalPlayer.MonopolyBucks.ToString(), _bucks.text, "bucks" );
				ApplyIfChanged( BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount.ToString(), _dailyBonus.value.ToString(), "dailyBonus" );
				ApplyIfSet( _skipFTUE.value, "skipFTUE" );
				ApplyIfSet( _resetPurchases.value, "resetPurchases" );

				if ( _unlockSlots.value > 0 )
				{
					Settings.SetInt( "maxLevelOverride", MAX_LEVEL );
					_requestData.Add( "unlockSlots", "true" );
				}
			}

			// Quest and task selections made earlier can make this count non-zero even when no
			// field was edited.
			if ( _requestData.Count > 0 )
			{
				// Skipping the FTUE, changing the daily bonus or picking a quest block forces the
				// full "reset" event instead of a dashboard refresh.
				if ( _skipFTUE.value > 0 ||
					 _requestData.ContainsKey( "dailyBonus" ) ||
					 _questBlock.value != 0 ) _reset = true;

				_requestData.Add( "playerId", BaseModel<PlayerModel>.Instance.id.ToString() );
				SendDevToolRequest( "cheatTool", _requestData, OnRequestComplete );
			}
		}

		public void OnViewConsoleClick()
		{
			_console.SetActive( true );
			// Log lines are joined with no separator added. The builder is cleared afterwards so
			// the next view does not repeat earlier text.
			foreach ( string line in CYNOVIA.Utils.LogUtil.Log ) _logBuilder.Append( line );

			_consoleText.text = _logBuilder.ToString();
			GUIUtility.systemCopyBuffer = _consoleText.text;
			_logBuilder.Length = 0;
		}

		public void OnCloseConsoleClick()
		{
			_console.SetActive( false );
		}

		public void OnCloseClick()
		{
			Destroy( gameObject );
		}

		public void OnQuestListUpdated()
		{
			_questWorld.ClearOptions();
			_questWorld.options.Add( new Dropdown.OptionData( "---" ) );

			for ( int i = 0; i < BaseModel<QuestListModel>.Instance.worldList.Count; i++ )
			{
				_questWorld.options.Add( new Dropdown.OptionData( BaseModel<QuestListModel>.Instance.worldList[i].ToString() ) );
			}

			_questBlock.ClearOptions();
			_questQuest.ClearOptions();

			_questWorld.RefreshShownValue();

			// The world dropdown value is unchanged by the rebuild, so this call refills the block
			// and quest dropdowns for the world that stays selected.
			OnQuestWorldChanged(); //make sure quests are updated to whatever was written from previous request
		}

		public void OnTaskListUpdated()
		{
		}

		private void LoadSlots()
		{
			_selectedSlotIds.Clear();
			_selectedSlotIds.Add( -1 );

			// Only slots of the player's current world are offered. If the model returns null, the
			// list keeps just the -1 placeholder.
			List<CYNOVIA.DataModels.SlotDataModel> slots = BaseModel<GameListModel>.Instance.GetSlotsByWorldId( _player.CurrentWorld );
			if ( slots == null )
				return;

			foreach ( CYNOVIA.DataModels.SlotDataModel slot in slots )
			{
				_selectedSlotIds.Add( slot.id );
				_questSlotMachine.options.Add( new Dropdown.OptionData( slot.Name ) );
			}
		}

		private void LoadQuests()
		{
			Dictionary<string, string> requestData = new Dictionary<string, string>();
			requestData.Add( "playerId", BaseModel<PlayerModel>.Instance.id.ToString() );
			// No callback is passed. The quest dropdowns depend on the quest list listener
			// instead.
			SendDevToolRequest( "cheatToolListQuests", requestData );
		}

		private void LoadTasks()
		{
			Dictionary<string, string> requestData = new Dictionary<string, string>();
			requestData.Add( "playerId", BaseModel<PlayerModel>.Instance.id.ToString() );
			SendDevToolRequest( "cheatToolListTasks", requestData );
		}

		private void OnRequestComplete()
		{
			// After a full player reset, the Facebook session is also ended when one is active.
			if ( _resetPlayer.value > 0 && FB.IsLoggedIn )
			{
				FB.LogOut();
			}

			EventManager.TriggerEvent( _reset ? "reset" : "dashboardRefreshAll" );
			OnCloseClick();
		}

		public void OnSimpleReset()
		{
			// Unlike apply, this sends no request. It only points the saved world back to 1,
			// saves, and fires "reset".
			Settings.SetInt( "CURRENT_WORLD", 1);
			Settings.Save();

			EventManager.TriggerEvent( "reset" );
			OnCloseClick();
		}

		/// <summary>
		/// Adds the field only when its text differs from the model's value, so untouched inputs
		/// send nothing.
		/// </summary>
		private void ApplyIfChanged( string origValue, string newValue, string field )
		{
			if ( origValue != newValue )
			{
				_requestData.Add( field, newValue );
			}
		}

		private void ApplyIfSet( float toggleValue, string field )
		{
			if ( toggleValue > 0 )
			{
				_requestData.Add( field, "true" );
			}
		}

		private static void SendDevToolRequest( string uriKey, Dictionary<string, string> requestFields, Action onCompleteCallback = null, Action<string> onErrorCallback = null )
		{
			if ( onCompleteCallback != null ) onCompleteCallback();
		}
	}
}
