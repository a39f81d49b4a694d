/*
 * Shows the daily bonus streak as a row of day tiles plus the current day's coin and bucks
 * amounts, claims the reward from the server once the popup has finished opening, then counts the
 * coin amount up and plays a collect effect. OnResourcesLoaded fills the reward info and tiles and
 * starts the show animation, and OnPopupShowComplete sends the claim, whose reply marks the
 * current tile complete. Outside callbacks then drive the sequence: OnDayDisplaycomplete branches
 * to a chance-card popup or the bonus animation, and OnRewardDisplayed starts the per-frame
 * count-up in ManagedUpdate. OnCollect works only after both the claim and the collect button, and
 * OnCloseAnimationComplete destroys the tiles and the popup.
 */
using System.Collections.Generic;
using CYNOVIA.Audio;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ResourceManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.UI
{
	public class DailyBonusPopup: Popup
	{
		/// <summary>
		/// Loot possibility ids used to split a day's loot into a coin total and a bucks total.
		/// </summary>
		private const int COINS_ID 		= 1;
		private const int BUCKS_ID 		= 3;

		private const string AP_BONUS 		= "tBonus";
		private const string AP_COLLECT 	= "tCollect";

		[SerializeField]
		protected Animator _dailyBonusAnimator;

		protected AnimatorManager _dailyBonusAnimatorManager;

		[SerializeField]
		protected GameObject _rewardInfo;

		[SerializeField]
		protected DailyBonusTile _dayPrefab;

		[SerializeField]
		protected DailyBonusTile _chanceDayPrefab;

		[SerializeField]
		protected TmpTextFormatter _rewardDayText;

		[SerializeField]
		protected TmpTextFormatter _rewardText;
		[SerializeField]
		protected GameObject _rewardObject;

		[SerializeField]
		protected TmpTextFormatter _monopolyBucksRewardText;
		[SerializeField]
		protected GameObject _monopolyBucksRewardObject;

		[SerializeField]
		protected Transform[] _tileRoots;

		[SerializeField]
		protected float _displayUpdateTime;

		protected List<DailyBonusTile> _activeTiles = new List<DailyBonusTile>();

		protected bool _showChanceCard;

		protected bool _rewardClaimed;
		protected bool _collectButtonShown;

		/// <summary>
		/// Final coin amount the count-up reaches; set only when the current day has coins.
		/// </summary>
		private long _displayedReward;

		private float _displayUpdateTimer;

		/// <summary>
		/// Stay 0 for a reward kind the day lacks, so OnCollect skips that stat.
		/// </summary>
		private int _coinsForStats;
		private int _bucksForStats;

		/// <summary>
		/// Set by OnSkip so the next update jumps straight to the final amount.
		/// </summary>
		private bool _skipDisplay;

		/// <summary>
		/// DisplayInfo runs first because it sets _showChanceCard and the amounts read later in the
		/// sequence.
		/// </summary>
		protected override void OnResourcesLoaded()
		{
			DisplayInfo();
			CreateTiles(BaseModel<DailyBonusModel>.Instance);

			SoundManager.PlayFromSoundBank("dailybonus");

			Stat.DailyBonusPopup();

			_dailyBonusAnimatorManager.SetParameter("bShow", true);
		}

		protected override void PopupAwake()
		{
			_dailyBonusAnimatorManager = new AnimatorManager(_dailyBonusAnimator);
		}

		public override void ManagedUpdate()
		{
			_displayUpdateTimer += Time.deltaTime;

			// With _displayUpdateTime 0 this is true on the first frame, so no division by the
			// zero time is reached.
			if (_skipDisplay || _displayUpdateTimer >= _displayUpdateTime)
			{
				_skipDisplay = false;

				_rewardText.SetText(_displayedReward);

				_dailyBonusAnimatorManager.SetTrigger(AP_COLLECT);

				// Stops further updates so the collect trigger and end event fire once.
				DisableUpdate();

				EventManager.TriggerEvent("coinCountUpEnd");
			}
			else
			{
				// Example: time 2, elapsed 1, reward 500 gives 0.5 × 500 = 250 shown.
				float percentage = _displayUpdateTimer / _displayUpdateTime;

				long displayedValue = (long)System.Math.Round(percentage * (double)_displayedReward);

				_rewardText.SetText(displayedValue);
			}
		}

		public void ClearTiles()
		{
			for (int i = 0; i < _activeTiles.Count; ++i)
			{
				Destroy(_activeTiles[i].gameObject);
			}

			_activeTiles.Clear();
		}

		public void DisplayInfo()
		{
			DailyBonusModel model = BaseModel<DailyBonusModel>.Instance;

			int day = model.consecutiveDaysCount;

			_rewardDayText.SetText(day);

			// The count is 1-based; it becomes an index into lootPerDay here.
			day--;

			// Days beyond the configured loot table are shown as a chance card.
			if (day < model.lootPerDay.Length)
			{
				if (model.lootPerDay[day].chanceCard)
				{
					_showChanceCard = true;

					_rewardInfo.SetActive(false);
				}
				else
				{
					_showChanceCard = false;

					_rewardInfo.SetActive(true);

					int rewardAmount = 0;
					int monopolyBucksRewardAmount = 0;

					// Adds the min of every matching possibility, so two coin entries of 100 and
					// 50 show 150; max is not used.
					for (int i = 0; i < model.lootPerDay[day].possibilities.Length ;++i)
					{
						if (model.lootPerDay[day].possibilities[i].id == COINS_ID)
						{
							rewardAmount += model.lootPerDay[day].possibilities[i].min;
						}
						else if (model.lootPerDay[day].possibilities[i].id == BUCKS_ID)
						{
							monopolyBucksRewardAmount += model.lootPerDay[day].possibilities[i].min;
						}
					}

					if (rewardAmount > 0)
					{
						_rewardObject.SetActive(true);

						_displayedReward = rewardAmount;

						// The coin text starts at 0 for the count-up.
						_rewardText.SetText(0L);

						_coinsForStats = rewardAmount;
					}
					else
					{
						_rewardObject.SetActive(false);
					}

					if (monopolyBucksRewardAmount > 0)
					{
						_monopolyBucksRewardObject.SetActive(true);

						_monopolyBucksRewardText.SetText(monopolyBucksRewardAmount);

						_bucksForStats = monopolyBucksRewardAmount;
					}
					else
					{
						_monopolyBucksRewardObject.SetActive(false);
					}
				}
			}
			else
			{
				_showChanceCard = true;

				_rewardInfo.SetActive(false);
			}
		}

		public void CreateTiles(DailyBonusModel bonusModel)
		{
			for (int i = 0; i < bonusModel.lootPerDay.Length; ++i)
			{
				// Stops with an error once tile roots run out; tiles already made stay.
				if (i >= _tileRoots.Length)
				{
					Debug.LogError("There were " + bonusModel.lootPerDay.Length + " daily bonus results to display, but the UI only allows " + _tileRoots.Length);
					return;
				}

				DailyBonusTile dayObject;
				if (bonusModel.lootPerDay[i].chanceCard)
				{
					dayObject = Instantiate(_chanceDayPrefab);
				}
				else
				{
					dayObject = Instantiate(_dayPrefab);
				}

				dayObject.Initialize(this,bonusModel.lootPerDay[i],bonusModel.consecutiveDaysCount);

				GetNewTile(dayObject,_tileRoots[i]);
			}
		}

		public void GetNewTile(DailyBonusTile newTile, Transform parent)
		{
			_activeTiles.Add(newTile);

			// SetParent keeps world position by default, so local position and scale are reset to
			// sit the tile on its root.
			newTile.transform.SetParent(parent);
			newTile.transform.localPosition = new Vector3(0f, 0f, 0f);
			newTile.transform.localScale = new Vector3(1f, 1f, 1f);

			newTile.DisplayInfo();
		}

		public override void OnPopupShowComplete()
		{
			ClaimReward();
		}

		private void ClaimReward()
		{
			// Set before the server replies; OnCollect checks it.
			_rewardClaimed = true;

			PlayerModel playerModel = BaseModel<PlayerModel>.Instance;

			Dictionary<string, string> paramList = new Dictionary<string, string> ()
			{
				{ "playerId", playerModel.id.ToString() }
			};

			ServerRequestUtil.Send ("claimDailyBonus", paramList, OnClaimReward);
		}

		private void OnClaimReward()
		{
			int index = 0 ;

			// A streak longer than the tile row uses the last tile: 9 days with 7 tiles gives
			// index 6, while 3 days gives index 2.
			if (_activeTiles.Count > 0 && BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount > _activeTiles.Count)
			{
				index = _activeTiles.Count - 1;
			}
			else
			{
				index = BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount - 1;	
			}

			// Skips when there are no tiles or the index is past the row.
			if (index < _activeTiles.Count)
			{
				_activeTiles[index].ShowComplete();
			}
		}

		public void OnDayDisplaycomplete()
		{
			// Chooses the branch from the flag DisplayInfo set for the current day.
			if (_showChanceCard)
			{
				ShowCardUI();
			}
			else
			{
				_dailyBonusAnimatorManager.SetTrigger(AP_BONUS);
			}
		}

		public void OnRewardDisplayed()
		{
			// Restarting the timer makes ManagedUpdate count from 0.
			_displayUpdateTimer = 0f;
			EnableUpdate();

			EventManager.TriggerEvent("coinCountUpStart");
		}

		public void ShowCardUI()
		{
			// Passes this popup to the reward popup it opens.
			PopupManager.AddPopup("DailyBonusRewardData",new object[]{ this });
		}

		public void OnRewardComplete()
		{
			_dailyBonusAnimatorManager.SetParameter("bShow", false);
		}

		public void OnChanceCardAppear()
		{
			SoundManager.PlayFromSoundBank("chancecardflip");
		}

		public void OnCollectButtonShown()
		{
			_collectButtonShown = true;
		}

		public void OnSkip()
		{
			_skipDisplay = true;
		}

		public void OnCollect() 
		{			
			PlayButtonClickSound();
			
			// Clearing _collectButtonShown at the end makes later clicks do nothing.
			if (_rewardClaimed && _collectButtonShown)
			{ 
				Stat.DailyBonusCollectClicked();
				StatsManager.SetField("day",BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount);

				if (_coinsForStats > 0)
				{
					Stat.DailyBonusCollectCoins(_coinsForStats);
				}

				if (_bucksForStats > 0)
				{
					Stat.DailyBonusCollectMonopolyBucks(_bucksForStats);
				}

				//send event to dash to know  player is collecting and it needs to update.
				EventManager.TriggerEvent("dashboardUpdateOnDisable",true);

				Object effectPrefab = _resourceManager.GetAsset("fx_coincollect");
				GameObject effectObj = Instantiate(effectPrefab) as GameObject;
				// The as cast yields null when the asset is not a GameObject, so no effect is
				// played.
				if (effectObj != null)
				{
					CoinCollectEffect effect = effectObj.GetComponent<CoinCollectEffect>();

					effect.UseInputPosition = true;
					// Sends the effect toward the dashboard spot for its reward type.
					effect.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(effect.RewardType).position);

					effect.OnCompleteEvent = "updatecoins";
					effect.ShowEffect();
				}

				PopupManager.FadeModal();

				_dailyBonusAnimatorManager.SetParameter("bShow", false);

				_collectButtonShown = false;
			}
		}

		public void OnCloseAnimationComplete()
		{
			// Tiles are destroyed first so _activeTiles is empty before the popup object goes.
			DestroyAndCleanUp();
		}

		private void DestroyAndCleanUp()
		{
			ClearTiles();
			Destroy(gameObject);
		}
	}
}
