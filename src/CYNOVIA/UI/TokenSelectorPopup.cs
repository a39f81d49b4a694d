/*
 * Popup that lets the player pick their active token from a grid of the tokens they own. On start
 * it reads the active token id from the player model. It then fills the grid with one button per
 * owned token, plus empty padding buttons to complete the last row of four. A click either
 * confirms at once (first selection or the tutorial step) or opens a confirmation popup, whose
 * confirmed or cancelled events come back here. Confirming stores the id on the player model,
 * sends a "tokenSet" request, records stats and closes, through the tutorial seen-flag path or the
 * hide animation.
 */
using UnityEngine;
using System.Collections.Generic;
using CYNOVIA.PopupManagement;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using System;
using UnityEngine.UI;
using CYNOVIA.Utils;
using SyneMex.ServerComs;
using SyneMex.Events;
using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;
using CYNOVIA.FTUE;

namespace CYNOVIA.UI
{
	public class TokenSelectorPopup : BaseStorePopup
	{
		public Transform tokenGrid;
		public GameObject closeButton;
		public UnityEngine.Object tokenSelectorPrefab;
		public AnimatedItemRandomizer _randomizer;

		const int NUM_COLUMNS = 4;

        const string SELECT = "select";

		//Models
		private PlayerModel _player;
		
		
		/// <summary>
		/// Stays -1 until OnPlayerModelUpdated copies the active id in PopupStart; AddToken
		/// compares each token id against it to mark the selected button.
		/// </summary>
		private int _currentlySelectedTokenId = -1;
		/// <summary>
		/// Restored by SelectPreviousToken when the confirmation popup is cancelled.
		/// </summary>
		private int _previouslySelectedTokenId;
		private List<TokenButton> _activeTokenButtons = new List<TokenButton>();
		
		
		/// <summary>
		/// Set in PopupAwake when the player has no active token (id below 1). Selection then
		/// confirms without the confirmation popup, and the close button is hidden.
		/// </summary>
		private bool _isFirstTime;
		private bool _isNewTokenConfirmed;
		/// <summary>
		/// Once set, OnTokenSelected ignores clicks, so a click during closing cannot start another
		/// confirmation.
		/// </summary>
		private bool _windowClosing;		

		/// <summary>
		/// True only while the tutorial runs and its token select step has not been marked seen.
		/// </summary>
		private bool FTUEFirstTimeTokenSelect
		{
			get
			{
				return FTUEManager.IsActive && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_TokenSelect);
			}
		}
		
		#region Popup Methods
		
		protected override void PopupAwake()
		{
			base.PopupAwake ();

			_player = PlayerModel.Instance;
			
			// Removes any children already in the grid before PopulateTokens adds new buttons.
			ClearGrid();
			
			if(PlayerModel.Instance.activeTokenId < 1)
			{
				closeButton.SetActive (false);
				
				_isFirstTime = true;
			}
			else
			{
				closeButton.SetActive (true);
			}
		}
		
		protected override void OnPopupEnable ()
		{
			EventManager.StartListening ("tokenConfirmed", OnConfirmSelection);
			EventManager.StartListening ("tokenConfirmCancelled", OnCancelConfirm);
			EventManager.StartListening ("ftueFlagSetSeen", OnSetSeenFlagComplete);
		}
		protected override void OnPopupDisable()
		{
			EventManager.StopListening ("tokenConfirmed", OnConfirmSelection);
			EventManager.StopListening ("tokenConfirmCancelled", OnCancelConfirm);	
			EventManager.StopListening ("ftueFlagSetSeen", OnSetSeenFlagComplete);
		}
		
		protected override void PopupStart()
		{
			// Reads the active id before PopulateTokens, so the matching button starts selected.
			OnPlayerModelUpdated();
			PopulateTokens();

			StartListeners();

            // During the tutorial step, plays the current stage's first voice line, stopping any
            // voice-over already playing on that channel first.
            if (FTUEFirstTimeTokenSelect)
            {
                FTUEAsset ftueAsset = FTUEManager.CurrentStage;

                if (ftueAsset != null)
                {
                    if (ftueAsset.voiceLines != null && ftueAsset.voiceLines.Length > 0)
                    {
                        AudioClip selectedClip = ftueAsset.voiceLines[0];

                        if (selectedClip != null)
                        {
                            SoundManager.StopSound("FTUEDialogVoiceOver");

                            SoundManager.PlaySound("FTUEDialogVoiceOver", selectedClip);
                        }

                    }
                }
            }

            CYNOVIA.Stats.Stat.TokenSelectPopup();
		}
		#endregion
		
		void StartListeners()
		{
			_player.AddListener(OnPlayerModelUpdated);
		}
		
		void StopListeners()
		{
			_player.RemoveListener(OnPlayerModelUpdated);
		}
		
		void ClearGrid()
		{
			foreach(Transform child in tokenGrid)
			{
				GameObject.Destroy (child.gameObject);
			}
		}
		
		private void PopulateTokens()
		{
			_randomizer.AnimatedItems.Clear ();
			_activeTokenButtons.Clear ();

			TokenDataModel tdm = null;
			
			TokenListModel tokenDataList = TokenListModel.Instance;
			
			int[] tokenIds = _player.tokens;
			for(int i=0; i<tokenIds.Length; i++)
			{
				tdm = tokenDataList.GetTokenById(tokenIds[i]);
				
				if(tdm != null)
				{
					AddToken (tdm);
				}
			}
			
			//Fill extra space at the end
			int diff = 0;
			// Pads the last row. For example, 6 ids give rem 2, so 2 empty buttons are added for 8
			// cells. The count uses all ids, including any that GetTokenById did not find.
			int rem = tokenIds.Length % NUM_COLUMNS;
			if(rem > 0)
			{
				diff = NUM_COLUMNS - rem;
				
				while(diff > 0)
				{
					--diff;
					AddToken (null);
				}
			}
		}

		/// <summary>
		/// A null model gives an empty placeholder: it gets no click callback, stays unselected and
		/// is not added to the randomizer, but it is still kept in _activeTokenButtons.
		/// </summary>
		private void AddToken(TokenDataModel tdm)
		{
			TokenButton cs;
			
			GameObject go = GameObject.Instantiate(tokenSelectorPrefab) as GameObject;
			cs = go.GetComponent<TokenButton>();
			
			cs.SetTokenData(tdm, true);
			go.transform.SetParent(tokenGrid, false);
			
			_activeTokenButtons.Add (cs);
			
			if(tdm != null)
			{
				cs.RegisterForOnClickCallback(OnTokenSelected);
				go.name = tdm.name;
				if(tdm.id == _currentlySelectedTokenId)
				{
					cs.SetIsSelected(true);
				}
				else
				{
					cs.SetIsSelected(false);
				}

				_randomizer.AnimatedItems.Add (cs.randomParameter);
			}
			else
			{
				cs.SetIsSelected(false);
			}
		}
		
		/// <summary>
		/// Re-registers OnTokenSelected on every button in the list, placeholders included.
		/// </summary>
		private void EnableTokenButtons()
		{
			for(int i=0; i<_activeTokenButtons.Count; ++i)
			{
				_activeTokenButtons[i].RegisterForOnClickCallback(OnTokenSelected);
			}			
		}
		
		private void DisableTokenButtons()
		{
			for(int i=0; i<_activeTokenButtons.Count; ++i)
			{
				_activeTokenButtons[i].ClearOnClickCallback();
			}	
		}
		
		#region Event Handlers
		
		void OnPlayerModelUpdated()
		{
			_currentlySelectedTokenId = PlayerModel.Instance.activeTokenId;
		}
		
		/// <summary>
		/// Saves the old id so a cancelled confirmation can restore it. Clears all highlights and
		/// disables the buttons until the choice is confirmed or cancelled.
		/// </summary>
		void OnTokenSelected(int tokenId)
		{	
			if(_windowClosing)
			{
				return;
			}

			_previouslySelectedTokenId = _currentlySelectedTokenId;
			_currentlySelectedTokenId = tokenId;
			
			UnSelectAllTokens();
			
			DisableTokenButtons();
			
			if(_isFirstTime || FTUEFirstTimeTokenSelect)
			{
				OnConfirmSelection();
			}
			else
			{
				ShowTokenConfirmUI ();
			}
		}
		
		void SelectPreviousToken()
		{
			UnSelectAllTokens();
			
			_currentlySelectedTokenId = _previouslySelectedTokenId;
			SelectSpecifiedToken(_currentlySelectedTokenId);
		}
		
		/// <summary>
		/// Highlights the first grid child whose id matches, calling GetTokenId on each child's
		/// TokenButton without a null check.
		/// </summary>
		void SelectSpecifiedToken(int tokenId)
		{
			TokenButton tokenButton;
			
			foreach(Transform child in tokenGrid)
			{
				tokenButton =  child.GetComponent<TokenButton>();
				
				if(tokenButton.GetTokenId() == tokenId)
				{
					tokenButton.SetIsSelected(true);
					break;
				}
			}
		}
		
		void UnSelectAllTokens()
		{
			TokenButton tokenButton;
			foreach(Transform child in tokenGrid)
			{
				tokenButton = child.GetComponent<TokenButton>();
				
				if(tokenButton != null)
				{
					tokenButton.SetIsSelected(false);
				}
			}
		}
		
		void ShowTokenConfirmUI()
		{
			TokenDataModel tdm = TokenListModel.Instance.GetTokenById (_currentlySelectedTokenId);

			// While the popup is enabled, the "tokenConfirmed" and "tokenConfirmCancelled" events
			// reach OnConfirmSelection and OnCancelConfirm.
			PopupManager.AddPopup("TokenConfirmPopupData", tdm, _isFirstTime);
		}			
		
		public void OnConfirmSelection()
		{
			// Keeps CloseWindow from firing "hideToken".
			_isNewTokenConfirmed = true;

			_player.activeTokenId = _currentlySelectedTokenId;
			Dictionary<string, string> values = new Dictionary<string, string>();
			
			values.Add ("playerId", _player.id.ToString());
			values.Add ("tokenId", _currentlySelectedTokenId.ToString());

			ServerRequestUtil.Send("tokenSet", values, null, null);

			TokenDataModel tdm = TokenListModel.Instance.GetTokenById (_currentlySelectedTokenId);

			// The stat value is the lowercase name with spaces turned into underscores, so "Gold
			// Star" becomes "gold_star".
			CYNOVIA.Stats.StatsManager.SetField("token_name", tdm.name.ToLower ().Replace (' ', '_'));

            CYNOVIA.Stats.Stat.TokenSelected(SELECT);

			CYNOVIA.Stats.Stat.TokenSelectCelebrationPopup();

            SoundManager.PlayFromSoundBank("dailybonus");

			CloseWindow();
		}
		#endregion

		protected override void OnPopupCloseButtonClicked ()
		{
			_windowClosing = true;

			DisableTokenButtons();
			
			CloseWindow();
		}
		
		public void OnCancelConfirm()
		{
			EnableTokenButtons();
			
			SelectPreviousToken();
		}
		
		public void OnCloseWindow()
		{
			_windowClosing = true;

			DisableTokenButtons();

			CloseWindow ();
		}
		
		/// <summary>
		/// In first-time or tutorial mode, the tutorial flag is marked seen, and its
		/// "ftueFlagSetSeen" event reaches OnSetSeenFlagComplete; without an active tutorial that
		/// method is called directly. Otherwise, an active popup starts its hide animation through
		/// the bShow parameter, and an inactive one is destroyed at once.
		/// </summary>
		protected override void CloseWindow()
		{
			if(_isFirstTime || FTUEFirstTimeTokenSelect)
			{
				if(FTUEManager.IsActive)
				{
					FTUEManager.SetSeenFlag();
				}
				else
				{
					OnSetSeenFlagComplete();
				}
			}
			else if(gameObject.activeSelf)
			{
				_storeAnimatorManager.SetParameter ("bShow", false);
			}
			else
			{
				DestroyAndCleanUp();
			}
	
            if (!_isNewTokenConfirmed)
            {
                EventManager.TriggerEvent("hideToken", false);
            }

			// Unpauses the popup queue on every close path.
			PopupManager.PausePopupQueue = false;
		}
		
		/// <summary>
		/// Hides the tutorial's temporary background if it is shown, queues the token tutorial
		/// popup for the chosen token, and starts the hide animation.
		/// </summary>
		void OnSetSeenFlagComplete()
		{
			if(FTUETempBackgroundPopup.IsActive)
			{
				EventManager.TriggerEvent("deactivateTempBackground");
			}
			
			TokenDataModel tdm = TokenListModel.Instance.GetTokenById (_currentlySelectedTokenId);

			PopupManager.AddPopup("TokenFTUEPopupData", tdm);

            _storeAnimatorManager.SetParameter("bShow", false);
		}

		public override void OnCloseAnimationComplete()
		{
			DestroyAndCleanUp();
		}
		
		void DestroyAndCleanUp()
		{
			// Removes the player model listener added in StartListeners before the object is
			// destroyed.
			StopListeners();
			ClearStoreData();

			GameObject.Destroy(gameObject);
		}
		
	}
}
