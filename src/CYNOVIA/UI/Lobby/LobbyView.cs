using System;
using System.Collections.Generic;
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.UI.TycoonMode;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.UI;
using Convert = System.Convert;
using EventManager = SyneMex.Events.EventManager;
using Debug = UnityEngine.Debug;

namespace CYNOVIA.UI.Lobby
{
	/// <summary>
	/// Controls the mechanics of the Lobby, including the ability to scroll
	/// </summary>
	public class LobbyView : ManagedMonoBehaviour, ILoadingTrackable
	{
		#region Variables

		#region Const Variables

		public const string LAUNCH_SLOT_EVENT = "launchSlotEvent";
		public const string EVENT_UPDATE_UNLOCK_SLOTS = "updateSlotEvent";
		public const string SCROLL_RIGHT_EVENT = "scrollRight";
		public const string SCROLL_LEFT_EVENT = "scrollLeft";

		/// <summary>
		/// start of running calculations from 16/9 ratio
		/// </summary>
		private const float SCROLL_ERROR = 10f;
	    private const float REFERENCE_WIDTH = 16f;
	    private const float REFERENCE_HEIGHT = 9f;
		/// <summary>
		/// offset caused by resolution change 
		/// </summary>
		private const float ASPECT_OFFSET = 10f;
		/// <summary>
		/// allow buttons faster if clicking on button
		/// </summary>
		private const float FAST_SCROLL_TIME = 0.075f;
		/// <summary>
		/// building the camera focuses on at the start of the FTUE
		/// </summary>
		private const string FTUE_START_CAMERA_FOCUS = "World01_Block05";
		public const string LOBBY_AMBIENT_SOUND_ID = "lobbyAmbientSoundId";
		#endregion

		#region SerializedFields

		[SerializeField]
		private GameObject[] _mobileElements;

		[SerializeField]
		private GameObject[] _webElements;

        [SerializeField]
		private Button _rightButton;

        [SerializeField]
		private Button _leftButton;

        [SerializeField]
		private bool _draggingEnabled = true;

		[SerializeField]
		private SlotMachineView _slotMachinePrefab;

		[SerializeField]
		private Camera _lobbyCamera;

		[SerializeField]
		private Transform _cameraMover;

		[SerializeField]
		private float _dragSensitivity;

        [SerializeField]
		private float _dragThreshhold;

		[SerializeField]
		private Transform _scrollMinBoundary;

		[SerializeField]
		private Transform _scrollMaxBoundary;

		/// <summary>
		/// offset within tile location from center, used for slot-token spacing
		/// </summary>
		[SerializeField]
		private float _slotMachineOffset;

		/// <summary>
		/// higher value means larger resistance
		/// </summary>
		[SerializeField]
		private float _scrollDrag;

		[SerializeField]
		private int _smoothingFrames;

		/// <summary>
		/// how fast to scroll when pressing buttons
		/// </summary>
		[SerializeField]
		private float _buttonScrollSpeed;

		[SerializeField]
		private float _scrollStopThreshold;

		[SerializeField]
		private float _slotReCenterLimit;

		[SerializeField]
		private CameraFocusPosition[] _cameraFocusPositions;
		[SerializeField] private AudioClip _ambientSoundLoop;

		#endregion

		private SlotDataModel[] _slotData;
		private List<BoardTileView> _tileList = new List<BoardTileView>();
		private Dictionary<int, BoardTileView> _tileMap = new Dictionary<int,BoardTileView>();
		private List<float> _deltaXOverTime = new List<float>();
		private bool _tilesLoaded = false; //if all initial things from preload are loaded, needed because need check 1st thing seen, data falls back on default
		private bool _draggingBoard = false;
		private string _buildingName = "";
		private bool _buildingCameraScroll = false;
		private Vector3 _activeLerpStart;
		private Vector3 _activeLerpGoal;
		private float _buttonScrollTimer;
		private float _buttonScrollTime;
		private float _previousDragX;
		private float _scrollVelocity;
		private float _dragDelta;
		private float _scrollMinimum;
		private float _scrollMaximum;
		/// <summary>
		/// index of what slot the camera is centered over, specifically what is in list not what is displayed
		/// </summary>
		private int _currentSlotIndex;
		/// <summary>
		/// event to call on end of scroll
		/// </summary>
		private string _onScrollCompleteEvent = "";
		private List<SlotMachineView> _activeSlots = new List<SlotMachineView>();
		private int _slotReCenterStatus;
		private GameObject _tycoonModeIndicator;
		private List<FriendTokenView> _friendTokens = new List<FriendTokenView>();
		public const string DEFAULT_TOKEN  = "hat";
		public const string DELAYED_FRIEND_IMAGE_CALL = "delayedFriendTokenImageCall";
		private int _friendTokenCounter = 0;
		private static LobbyView _instance;
		public static LobbyView Instance
		{
			get { return _instance; }
		}

	    #endregion

	    #region ILoadingTrackable Implementation

	    public float progress
	    {
	        get { return 0f; }
	    }

	    public bool isDone
	    {
	        get { return _tilesLoaded; }
	    }

	    public uint weight { get; set; }

	    public void StartLoad()
		{
            
		}

	    #endregion
	    #region Update Functions

		public override void ManagedUpdate()
		{
			if(_tilesLoaded)
				UpdateScroll();
		}

		/// <summary>
		/// Used by other controllers to resolve asset handling
		/// </summary>
		/// <param name="value">If true, cannot drag. If false, can drag.</param>
		public void BlockInput(bool value)
		{
			_draggingEnabled = !value;
		}

		/// <summary>
		/// Takes min and max scroll values of the blocks and accounts for map padding
		/// </summary>
		public void SetScrollBounds(float scrollMin, float scrollMax)
		{
			//ratio calculation
			float sizeScale = (REFERENCE_WIDTH / REFERENCE_HEIGHT) - (Screen.width / (float)Screen.height);

			_scrollMinimum = scrollMin - (SCROLL_ERROR * sizeScale);
			_scrollMaximum = scrollMax + (SCROLL_ERROR * sizeScale);
		}

		/// <summary>
		/// returns 1st slot for FTUE user info window
		/// </summary>
		public BoardTileView GetFirstSlotTile()
		{
			BoardTileView firstSlot = null;
			foreach(BoardTileView tile in _tileList)
			{
				if(tile.slotParent != null)
				{
					firstSlot = tile;
					break;
				}
			}
			return firstSlot;
		}

		/// <summary>
		/// resets the min & max scroll values to those of the boundry cubes in the scene (account setup)
		/// </summary>
		public void ResetScrollBounds()
        {
            SetScrollBounds(_scrollMinBoundary.position.x, _scrollMaxBoundary.position.x);
        }

        #region Click Events

        /// <summary>
        /// Camera panning left by one game tile
        /// </summary>
        public void ScrollLeft()
		{
			if(!_draggingEnabled || _activeSlots == null || _activeSlots.Count == 0) return;
			if (_buttonScrollTimer > 0f)
			{
			  return;
			}
			// leftmost boundary
			if(_cameraMover.position.x <= _scrollMinimum)
			{
				return;
			}

			CalculateCurrentSlotIndex();
			float goalPos;
			if(_slotReCenterStatus != 1)
			{
				if(_currentSlotIndex > 0)
				{
					_currentSlotIndex--;
				    goalPos = _activeSlots[_currentSlotIndex].transform.position.x;
				}
				else
				{
					goalPos = _scrollMinimum;
				}
			}
			else
			{
				goalPos = _activeSlots[_currentSlotIndex].transform.position.x;
			}

			_activeLerpStart = _cameraMover.transform.position;
			if(goalPos > _scrollMaximum)
				goalPos = _scrollMaximum;
			else if(goalPos < _scrollMinimum)
				goalPos = _scrollMinimum;
			_activeLerpGoal = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);

			//if the user is clicking quicker than the lerp, speed it up
			_buttonScrollTime = Mathf.Abs(_activeLerpStart.x - _activeLerpGoal.x) / _buttonScrollSpeed;

			_buttonScrollTimer = _buttonScrollTime;
			if(_buttonScrollTimer <= 0f)
				OnScrollComplete();
		}

		/// <summary>
		/// Camera panning right by one game tile
		/// </summary>
		public void ScrollRight()
		{
			if(!_draggingEnabled || _activeSlots == null || _activeSlots.Count == 0) return;
			if (_buttonScrollTimer > 0f)
			{
			    return;
			}
			// rightmost boundary
			if(_cameraMover.position.x >= _scrollMaximum)
			{
				return;
			}

			CalculateCurrentSlotIndex();
			float goalPos;
			if(_slotReCenterStatus != 2)
			{
				if(_currentSlotIndex + 1 < _activeSlots.Count)
				{
					_currentSlotIndex++;
		            goalPos = _activeSlots[_currentSlotIndex].transform.position.x;
				}
				else
				{
					//moved to end
					goalPos = _scrollMaximum;
				}
			}
			else
			{
				goalPos =  _activeSlots[_currentSlotIndex].transform.position.x;
			}

			_activeLerpStart = _cameraMover.transform.position;
			if(goalPos > _scrollMaximum)
				goalPos = _scrollMaximum;
			else if(goalPos < _scrollMinimum)
				goalPos = _scrollMinimum;
			_activeLerpGoal = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);

			//if the user is clicking quicker than the lerp, speed it up
			_buttonScrollTime = Mathf.Abs(_activeLerpStart.x - _activeLerpGoal.x) / _buttonScrollSpeed;

			_buttonScrollTimer = _buttonScrollTime;
			if(_buttonScrollTimer <= 0f)
				OnScrollComplete();
		}

	    #endregion

	    #endregion

	    #region Set Up

	    /// <summary>
	    /// Registers with the loading tracker
	    /// </summary>
	    protected override void ManagedAwake()
	    {
			_instance = this;
	        LoadingTracker tracker = LoadingManager.GetTracker("LobbyState_loader");
	        if (tracker == null)
	        {
	            tracker = LoadingManager.GetTracker("preloader");
	        }

	        if (tracker == null)
	        {
	            Debug.LogWarning("Unable to obtain LOADER or PRELOADER tracker!");
	            return;
	        }


	        // If we were able to obtain a valid resource manager we add ourselves so that
	        // Loading manager can track us.
	        tracker.SetDeferredTrackable("lobbyViewLoad", this);
	    }

	    protected override void ManagedStart()
		{
			_tileMap.Clear();
			SetScrollBounds(_scrollMinBoundary.position.x, _scrollMaxBoundary.position.x);

			var list = EventManager.TriggerEventWithResult("getTileEvent");
			foreach (var unpacked in list)
			{
				var tile = unpacked[0] as BoardTileView;
				_tileList.Add(tile);
				if (_tileMap.ContainsKey(tile.level))
				{
					Debug.LogWarningFormat("Duplicate Key {0} From object {1}", tile.level, tile.name);
				}
				else
				{
					_tileMap.Add(tile.level, tile);
				}
			}
			//clear array prior to count check, some tiles will create null portions if not slot tier
			_tileList.Sort();

			//Hide / Show elements depending on the platform
			bool IsPlatformWeb = false;
			for (int i=0; i< _webElements.Length; i++){
				_webElements[i].SetActive(IsPlatformWeb);
			}
			for (int i=0; i< _mobileElements.Length; i++){
				_mobileElements[i].SetActive(!IsPlatformWeb);
			}

			UpdateScrollButtons();

			if (_ambientSoundLoop != null)
			{
				SoundManager.PlayLoopSound(LOBBY_AMBIENT_SOUND_ID, _ambientSoundLoop, 0.5f);
			}
		}

		/// <summary>
		/// Adds listeners and focuses the camera for the FTUE
		/// </summary>
		protected override void OnManagedEnable()
		{
			SetScrollBounds(_scrollMinBoundary.position.x, _scrollMaxBoundary.position.x);

			if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_PreBonus))
			{
				//cut to 1st tile at end of run because off screen, allows outro tush push
				CutToBuilding(FTUE_START_CAMERA_FOCUS);
				Vector3 scrollTarget = new Vector3(_scrollMinimum, _cameraMover.transform.position.y, _cameraMover.transform.position.z);
				EventManager.TriggerEvent("ftueLetterBoxEvent", true);
				EventManager.TriggerEvent("prepareForFlyIn", scrollTarget, true);
			}

			_draggingEnabled = !(PopupManager.IsModalShown() || DialogManager.DialogSequenceActive);

            EventManager.StartListening(SCROLL_LEFT_EVENT, ScrollLeft);
            EventManager.StartListening(SCROLL_RIGHT_EVENT, ScrollRight);
            EventManager.StartListening("modalDisplayed", OnModalDisplayed);
            EventManager.StartListening("modalRemoved", OnModalRemoved);
            EventManager.StartListening("dialogActiveEvent", OnDialogEvent);
            EventManager.StartListening("buildingUpgradeCamera", OnBuildngUpgradeCameraEvent);
            EventManager.StartListening("buildingGotoCamera", OnBuildngGotoCameraEvent);
			EventManager.StartListening("eventSoundOn", OnSoundToggledOn);
			EventManager.StartListening("dashboardRefreshAll", UpdateUnlockedSlots);
			EventManager.StartListening(EVENT_UPDATE_UNLOCK_SLOTS, UpdateUnlockedSlots);
            EventManager.StartListening("cameraFlyInCompleteEvent", OnCameraFlyInComplete);
            EventManager.StartListening("dialogBuildingCutToEvent", OnDialogBuildingCuttoEvent);
            EventManager.StartListening(LAUNCH_SLOT_EVENT, OnLaunchSlotEvent);
            BaseModel<TycoonModeSeasonRewardModel>.Instance.AddListener(UpdateTycoonModeIndicator);
        }

		protected override void OnManagedDisable()
		{
            //save scroll position
			BaseModel<PlayerModel>.Instance.LobbyScroll = _cameraMover.localPosition.x;

			EventManager.StopListening(SCROLL_LEFT_EVENT, ScrollLeft);
			EventManager.StopListening(SCROLL_RIGHT_EVENT, ScrollRight);
			EventManager.StopListening("modalDisplayed", OnModalDisplayed);
			EventManager.StopListening("modalRemoved", OnModalRemoved);
			EventManager.StopListening("dialogActiveEvent", OnDialogEvent);
			EventManager.StopListening("buildingUpgradeCamera", OnBuildngUpgradeCameraEvent);
			EventManager.StopListening("buildingGotoCamera", OnBuildngGotoCameraEvent);
			EventManager.StopListening("eventSoundOn", OnSoundToggledOn);
			EventManager.StopListening("eventSoundOff", OnSoundToggledOff);
			EventManager.StopListening("dashboardRefreshAll", UpdateUnlockedSlots);
			EventManager.StopListening(EVENT_UPDATE_UNLOCK_SLOTS, UpdateUnlockedSlots);
			EventManager.StopListening("cameraFlyInCompleteEvent", OnCameraFlyInComplete);
			EventManager.StopListening("dialogBuildingCutToEvent", OnDialogBuildingCuttoEvent);
            EventManager.StopListening(LAUNCH_SLOT_EVENT, OnLaunchSlotEvent);
			BaseModel<TycoonModeSeasonRewardModel>.Instance.RemoveListener(UpdateTycoonModeIndicator);
			if (_ambientSoundLoop != null)
			{
				SoundManager.StopLoopSound(LOBBY_AMBIENT_SOUND_ID);
			}
		}

		/// <summary>
		/// When done loading from WWW - mostly Asset Bundles
		/// </summary>
		protected override void OnResourcesLoaded()
		{
			CreateTiles();
			EventManager.TriggerEvent("slotTileCreated");
			CutToSlot(BaseModel<PlayerModel>.Instance.lastOwnedPlayedSlotId);
		}

		/// <summary>
		/// very important now that singleton of LobbyView
		/// </summary>
		protected override void OnManagedDestroy()
		{
			_instance = null;
			_tilesLoaded = false;
		}

		private void OnSoundToggledOn()
		{
			if (_ambientSoundLoop != null)
			{
				SoundManager.PlayLoopSound(LOBBY_AMBIENT_SOUND_ID, _ambientSoundLoop);
			}
		}

		private void OnSoundToggledOff()
		{
			if (_ambientSoundLoop != null)
			{
				SoundManager.StopSound(LOBBY_AMBIENT_SOUND_ID);
			}
		}

		/// <summary>
		/// places things at the appropriate place outlined by the tiles
		/// </summary>
		private void CreateTiles()
		{
			//will always be in order of JSON so just take list
			_slotData = BaseModel<GameListModel>.Instance.slots;
			PlayerModel player = BaseModel<PlayerModel>.Instance;
			TycoonModeModel tycoonModeModel = BaseModel<TycoonModeModel>.Instance;
            bool tycoonModeLevelOccupied = (player.level == tycoonModeModel.unlockLevel + 1);

			//public setting of levels

			if(_tileMap.ContainsKey(player.level))
			{
				var token = _resourceManager.GetAsset("playerToken");
				var go = (GameObject)Instantiate(token);
				PlayerTokenView playerToken = go.GetComponent<PlayerTokenView>();
				playerToken.Initialize(_tileMap[player.level].friendLocation);
			}
			CreateSlots();

			FriendDataModel[] friends = BaseModel<FriendsModel>.Instance.friendList;
			if(friends != null)
			{
				var friendTokenViewAsset = _resourceManager.GetAsset("FriendToken");
				List<int> occupiedLevels = new List<int>();
				//always assume player 1st
				occupiedLevels.Add(player.level);

                FriendTokenView tokenView;
				foreach(FriendDataModel friend in friends)
				{
					if(_tileMap.ContainsKey(friend.level) && !occupiedLevels.Contains(friend.level))
					{
                        var tokenData = BaseModel<TokenListModel>.Instance.GetTokenById(friend.activeTokenId);

						if(tokenData != null)
						{
							var friendToken = (GameObject)Instantiate(friendTokenViewAsset);

							// Fix to crash due to the books now being in one file.
							var tokenSprite = _resourceManager.GetSprite("TokensSpriteBook", tokenData.asset);
							if(tokenSprite == null)
							{
							    tokenSprite = _resourceManager.GetSprite("TokensSpriteBook", DEFAULT_TOKEN);
							}

							tokenView = friendToken.GetComponent<FriendTokenView>();
							tokenView.Initialize( friend, _tileMap[friend.level].friendLocation, tokenSprite );
							_friendTokens.Add( tokenView );

							if (friend.level == tycoonModeModel.unlockLevel + 1)
							{
								tycoonModeLevelOccupied = true;
							}
							occupiedLevels.Add(friend.level);
						}
					}
				}

				FriendImageLoaderDataModel loaderDataModel = BaseModel<ABTestModel>.Instance.friendImageLoader;

				_friendTokenCounter = 0;
				AddTimedCall(DELAYED_FRIEND_IMAGE_CALL, loaderDataModel.GetDelay(), LoadNextFriendImage);
			}
			SetScrollBounds(_scrollMinBoundary.position.x, _scrollMaxBoundary.position.x);
			
			CreateTycoonModeIndicator( tycoonModeLevelOccupied );

			_tilesLoaded = true;
			EnableUpdate();
		}

		#endregion

		#region Moving / Centering

		/// <summary>
		/// Updates camera location
		/// </summary>
		private void UpdateScroll()
		{

			//there can be a case with input happening at end of a scroll, when it can desync issues
			if(_buttonScrollTimer > 0f)
			{
				_buttonScrollTimer -= Time.deltaTime;
				if(_buttonScrollTimer <= 0f)
					OnScrollComplete();
				float lerpPercent = 1f - _buttonScrollTimer / _buttonScrollTime;
				_cameraMover.transform.position = Vector3.Lerp(_activeLerpStart, _activeLerpGoal, lerpPercent);

				//reset momentum & flags
				_deltaXOverTime.Clear();
				_scrollVelocity = 0f;
				_draggingBoard = false;
			}
			else
			{
	            if (Input.GetMouseButton(0) && _draggingEnabled)
				{
					//Find screenspace point touching in world space
					Ray touchRay = _lobbyCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit = new RaycastHit();

					if(Physics.Raycast(touchRay, out hit))
					{
						//Mine the x axis
						float currentDragX = hit.point.x;
						if(_draggingBoard)
						{
							//Calculate
							float deltaX = _previousDragX - currentDragX;

							_dragDelta += Mathf.Abs(deltaX);
							_deltaXOverTime.Add(deltaX);

							if (_deltaXOverTime.Count >= _smoothingFrames)
				                _deltaXOverTime.RemoveAt(0);

							//Smooth the array
							float deltaSmoothed = 0f;
				            for(int i = 0; i < _deltaXOverTime.Count; ++i)
				                deltaSmoothed += _deltaXOverTime[i];
				            deltaSmoothed /= _deltaXOverTime.Count;

				            _scrollVelocity = _dragSensitivity * (deltaSmoothed/Time.deltaTime);

				            //prevent mouse up from triggering the result
				            if(_dragDelta > _dragThreshhold)
							{
				               SetSlotButtonsInteractiable(false);
							}
						}
						else
						{
				            _dragDelta = 0;
						}
						_draggingBoard = true;
						_previousDragX = currentDragX;
					}
					UpdateScrollButtons();
				}
				else
				{
					if(Input.GetMouseButtonUp(0))
					{
						//prevent mouse up from triggering the result
						SetSlotButtonsInteractiable(true);
					}
					_deltaXOverTime.Clear();
					_draggingBoard = false;
				}
			}

			if(Mathf.Abs(_scrollVelocity) < _scrollStopThreshold)
			{
				_scrollVelocity = 0;
				UpdateScrollButtons();
			}
			else
			{
				float deltaScroll = Time.deltaTime * _scrollVelocity;
				float newPosition = _cameraMover.localPosition.x + deltaScroll;

				if(newPosition < _scrollMinimum)
				{
		            newPosition = _scrollMinimum;
		            _scrollVelocity = 0;
				}
				if(newPosition > _scrollMaximum)
				{
		            newPosition = _scrollMaximum;
		            _scrollVelocity = 0;
				}

				//Calculate how far we actually scrolled (take out Math.abs and you can get unclamping scrolling!)
				float oldPosition = _cameraMover.localPosition.x;
				_cameraMover.localPosition = new Vector3(newPosition, _cameraMover.localPosition.y, _cameraMover.localPosition.z);
				deltaScroll = _cameraMover.localPosition.x - oldPosition;

				//Damper for dragging
	            if(Math.Abs(_scrollVelocity) > float.Epsilon)
	            {
	                _scrollVelocity -= (Time.deltaTime * _scrollVelocity ) * _scrollDrag;
	            }
	            UpdateScrollButtons();
	        }
		}

		private void OnScrollComplete()
		{
			_buttonScrollTimer = 0f;
			if(_buildingCameraScroll)
			{
				EventManager.TriggerEvent(_onScrollCompleteEvent, _buildingName);
			}
			_buildingCameraScroll = false;
			UpdateScrollButtons();
		}
		private void UpdateScrollButtons()
		{
			//can always scroll left & right, but may be blocked
		}

		/// <summary>
		/// Special case for UI animations
		/// </summary>
		private void ScrollToBuilding(string assetName)
		{
			if (assetName == null)
			{
				Debug.LogWarning("ScrollToBuilding called with null assetName");
				//don't error out, still have chance of functioning
			}
		    //quirks here: "Panel06d_Corral_UI" gets handled by lobby, triggers it incorrectly. "Panel06e_Corral_UI" & "Panel06f_Corral_UI" works
			Transform building = null;
			_buildingName = assetName;
			foreach(CameraFocusPosition position in _cameraFocusPositions)
			{
				if(position.assetName == assetName)
					building = position.positionMarker;
			}
			if(building == null)
			{
				EventManager.TriggerEvent(_onScrollCompleteEvent, _buildingName);
				return;
			}
			_activeLerpStart = _cameraMover.transform.position;
			float goalPos = building.position.x;
			if(goalPos > _scrollMaximum)
				goalPos = _scrollMaximum;
			else if(goalPos < _scrollMinimum)
				goalPos = _scrollMinimum;

			_activeLerpGoal = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);
			_buttonScrollTime = Mathf.Abs(_activeLerpStart.x - _activeLerpGoal.x) / _buttonScrollSpeed;
			_buildingCameraScroll = true;
			_buttonScrollTimer = _buttonScrollTime;
			if(_buttonScrollTimer <= 0f)
				OnScrollComplete();
		}

		/// <summary>
		/// has camera moved to near building location
		/// </summary>
		public bool IsFocusedOnBuilding(string assetName)
		{
			//find location of building, worldcenter pretty most the time
			Transform building = null;
			foreach(CameraFocusPosition position in _cameraFocusPositions)
			{
				if(position.assetName == assetName)
					building = position.positionMarker;
			}
			if(building == null)
			{
				return false;
			}
			Vector3 currentPos = _cameraMover.transform.position;
			float goalPos = building.position.x;
			Vector3 goalPosition = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);
			float timeToCenter = Mathf.Abs(currentPos.x - goalPosition.x)/_buttonScrollSpeed;
			return timeToCenter <= 0f;
		}

		private void CutToBuilding(string assetName, bool advanceDialog = false)
		{
			Transform building = null;
			_buildingName = assetName;
			foreach(CameraFocusPosition position in _cameraFocusPositions)
			{
				if(position.assetName == assetName)
					building = position.positionMarker;
			}
			if(building == null)
				return;
			float goalPos = building.position.x;
			if(goalPos > _scrollMaximum)
				goalPos = _scrollMaximum;
			else if(goalPos < _scrollMinimum)
				goalPos = _scrollMinimum;
			//cut to new position
			Vector3 targetPosition = _cameraMover.transform.position;
			Vector3 goalPosition = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);
			_cameraMover.transform.position = goalPosition;
			UpdateScrollButtons();
			//reset momentum & flags
			_scrollVelocity = 0f;
			_draggingBoard = false;
			if(advanceDialog && DialogManager.DialogSequenceActive)
			{
				DialogManager.ActivateNextDialogEvent();
			}
		}

		/// <summary>
		/// jump to slot without plading
		/// </summary>
		private void CutToSlot(int slotId)
		{
			Transform building = null;
			for(int s = 0; s < _activeSlots.Count; s++)
			{
				if(_activeSlots[s].SlotId == slotId )
					building = _activeSlots[s].transform;
			}

			if(building == null)
				return;
			float goalPos = building.position.x;
			if(goalPos > _scrollMaximum)
				goalPos = _scrollMaximum;
			else if(goalPos < _scrollMinimum)
				goalPos = _scrollMinimum;
			//cut to new position
			Vector3 targetPosition = _cameraMover.transform.position;
			Vector3 goalPosition = new Vector3(goalPos, _cameraMover.transform.position.y, _cameraMover.transform.position.z);
			_cameraMover.transform.position = goalPosition;
			UpdateScrollButtons();
			//reset momentum & flags
			_scrollVelocity = 0f;
			_draggingBoard = false;
		}

		//find slot closest to middle, set that as index, shift button status
		/// <summary>
		/// updates the _currentSlotIndex, which is a list index, close enough
		/// </summary>
		private void CalculateCurrentSlotIndex()
		{
			float closestToMiddleDist = 9001f;
			for(int s = 0; s < _activeSlots.Count; s++)
			{
				float angryZero = _cameraMover.transform.position.x - _activeSlots[s].transform.position.x;
				float dist = Mathf.Abs(angryZero);
				if(dist < closestToMiddleDist)
				{
					closestToMiddleDist = dist;
					_currentSlotIndex = s;
					if(dist < _slotReCenterLimit)
					{
						_slotReCenterStatus = 0;
					}
					else if(angryZero > 0f)
					{
						_slotReCenterStatus = 1;
					}
					else if(angryZero < 0f)
					{
						_slotReCenterStatus = 2;
					}

				}
			}
		}

		#endregion

		/// <summary>
		/// Creates the slots based on the list. Can be limited.
		/// </summary>
		private void CreateSlots()
		{
			int currentWorld = BaseModel<PlayerModel>.Instance.CurrentWorld;
			int worldSlotCount = BaseModel<GameListModel>.Instance.GetWorldById(currentWorld).slotCount;
			
            int slotCount = 0;

			int startingIndex = BaseModel<GameListModel>.Instance.GetStartingSlotIndex(currentWorld);

			foreach(BoardTileView tile in _tileList)
			{
				
				if(tile.slotParent != null)
				{
					CreateSlot(startingIndex, tile.slotParent);
					startingIndex++;
					slotCount++;

					// once the slot limit has been reached we exit our current
					// iteration
					if(slotCount >= worldSlotCount)
					{
					    break;
					}
				}
			}
		}

		/// <summary>
		/// Updates unlocked slots
		/// </summary>
		private void UpdateUnlockedSlots()
		{
			foreach(var slot in _activeSlots)
			{
				slot.UpdateDisplay();
			}
		}

		/// <summary>
		/// Creates a single slot based on the index from JSON
		/// </summary>
		/// <param name="slotIndex"></param>
		/// <param name="root"></param>
		private void CreateSlot(int slotIndex, Transform root)
		{
			if (slotIndex < _slotData.Length)
			{
				var currentSlot = _slotData[slotIndex];

				var slot = Instantiate(_slotMachinePrefab);
				slot.transform.parent = root;
				slot.transform.localPosition = new Vector3(0f, 0f, _slotMachineOffset);
				slot.transform.rotation = Quaternion.identity;
				slot.transform.localScale = _slotMachinePrefab.transform.localScale;
				slot.WorldCamera = _lobbyCamera;

				slot.Initialize(currentSlot,
								_resourceManager.GetSprite("SlotIconsSpriteBook",
								currentSlot.IconName),
								_resourceManager.GetAsset<GameObject>(currentSlot.FlairAsset));

				_activeSlots.Add(slot);
			}
		}
		#region Blocking Functions

		private void OnModalDisplayed(params object[] paramList)
		{
			if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_TokenSelect))
				return;
			_draggingEnabled = false;
		}

		private void OnModalRemoved(params object[] paramList)
		{
			if(!DialogManager.DialogSequenceActive)
			{
				_draggingEnabled = true;
			}
			//never move during FTUE
			if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_TokenSelect))
				_draggingEnabled = false;
		}

		private void OnDialogEvent(params object[] paramList)
		{
			bool dialogStarted = (bool)paramList[0];
			_draggingEnabled = !dialogStarted;
		}

		private void OnBuildngUpgradeCameraEvent(params object[] paramList)
		{
			string assetName = (string)paramList[0];
			_onScrollCompleteEvent = "buildingUpgrade";
			ScrollToBuilding(assetName);
		}

		private void OnBuildngGotoCameraEvent(params object[] paramList)
		{
			string assetName = (string)paramList[0];
			_onScrollCompleteEvent = "buildingGoto";
			ScrollToBuilding(assetName);
		}

		private void OnDialogBuildingCuttoEvent(params object[] paramList)
		{
			//cut to building and maybe advance dialog
			string assetName = (string)paramList[0];
			bool advance = (bool)paramList[1];
			CutToBuilding(assetName, advance);
		}

		/// <summary>
		/// don't allow mouse up to hit button while scrolling
		/// </summary>
		private void SetSlotButtonsInteractiable(bool interactable)
		{
			SlotMachineView slot;
			for(int s = 0; s < _activeSlots.Count; s++)
			{
				slot = _activeSlots[s];
				if(slot != null)
					slot.ButtonInteractable = interactable;
			}
		}

		private void CreateMaxLevelIndicator( bool maxLevelOccupied )
		{
		    PlayerModel player = BaseModel<PlayerModel>.Instance;

		    if( !player.allowMaxLevel )
		    {
		        return;
		    }

			int maxLevel = player.MaximumLevel;
		    if( _tileMap.ContainsKey( maxLevel ) )
		    {
		        var maxLevelObject = _resourceManager.GetAsset("MaxLevelMode_Indicator");
		        var maxLevelClone = (GameObject)Instantiate(maxLevelObject);

		        if(maxLevelOccupied)
		            maxLevelClone.GetComponent<MaxLevelIndicatorView>().AppearOccupied();

		        Transform tileTransform = maxLevelClone.transform;
		        tileTransform.SetParent(_tileMap[maxLevel].friendLocation, false);
		        SetScrollBounds(_scrollMinBoundary.position.x, _scrollMaxBoundary.position.x);
		    }
		}

		private void UpdateTycoonModeIndicator()
		{
            if (!BaseModel<TycoonModeModel>.Instance.SeasonActive && _tycoonModeIndicator != null)
		    {
		        Destroy( _tycoonModeIndicator );
		    }
		}

		private void CreateTycoonModeIndicator( bool tycoonModeLevelOccupied )
		{
		    var tycoonModeModel = BaseModel<TycoonModeModel>.Instance;

		    if( !tycoonModeModel.SeasonActive )
		    {
		        return;
            }

		    int tycoonModeUnlockLevel = tycoonModeModel.unlockLevel + 1;
		    if( _tileMap.ContainsKey( tycoonModeUnlockLevel ) )
			{
		        var tycoonModeIndicatorObject = _resourceManager.GetAsset("TycoonMode_Indicator");
		        _tycoonModeIndicator = (GameObject)Instantiate(tycoonModeIndicatorObject);

		        if( tycoonModeLevelOccupied )
		            _tycoonModeIndicator.GetComponent<TycoonModeIndicatorView>().AppearOccupied();

		        Transform tileTransform = _tycoonModeIndicator.transform;
		        tileTransform.SetParent( _tileMap[tycoonModeUnlockLevel].friendLocation, false );
			}
		}

		#endregion

		/// <summary>
		/// points data cannot be read during tile creation, triggered after creation is done (listen for slotTileCreated)
		/// </summary>
		private void OnCameraFlyInComplete()
		{
			if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_PreBonus))
			{
				EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_Intro));
			}
		}

		private void OnLaunchSlotEvent()
        {
            SetSlotButtonsInteractiable(false);
            DisableUpdate();
        }

		private void LoadNextFriendImage()
		{
			FriendImageLoaderDataModel loaderDataModel = BaseModel<ABTestModel>.Instance.friendImageLoader;
			int maxRequest = loaderDataModel.GetMaxRequests();

			if( _friendTokenCounter < _friendTokens.Count && _friendTokenCounter <= maxRequest)
			{
			    FriendTokenView friend = _friendTokens[_friendTokenCounter];
			    if (friend != null)
			    {
			        friend.LoadFriendPortrait();
			    }

				_friendTokenCounter++;
			}
			else
			{
				RemoveProcess(DELAYED_FRIEND_IMAGE_CALL);
			}
		}
	}
}
