/*
 * Shows a birth-year dropdown and lets the player through only if the current server year minus
 * the chosen year reaches the model's minimum age. PopupAwake builds the year list from server
 * time, and SetPopupParams resets the buttons, checks the lock deadline kept in Settings, and
 * stores an optional close callback. OnClickPlay either starts the hide animation or counts a
 * failure, writing a lock deadline on the second failure. OnCloseAnimationComplete runs the
 * callback and then destroys the popup.
 */
using System;
using System.Collections.Generic;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Models;
using SyneMex.Utils;
using SyneMex.ServerComs.Models;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
	public class AgeGatePopup : Popup
	{
		/// <summary>
		/// Animator bool for the error text: set on a failure or lock, and cleared when the
		/// selection changes.
		/// </summary>
		private const string SHOW_TEXT = "bShowText";
		/// <summary>
		/// Settings key holding the server time until which the gate stays locked.
		/// </summary>
		private const string AGE_GATE_LOCKED = "ageGateLocked";
		/// <summary>
		/// With 1, the first failure only moves _retry from 0 to 1; the second failure sees 1 &gt;=
		/// 1 and locks.
		/// </summary>
		private const uint  MAX_RETRIES = 1;
		private const float LOCKED_OUT_TIME = 4 * 60 * 60.0f; // 4 hours

		/// <summary>
		/// Used both to build the list and to compute the age, so the two always agree.
		/// </summary>
		private int _currentYear = 0;

		private const string ERROR_MSG = "You are not old enough to play MONOPOLY Slots.";
		private const string LOCKED_OUT_MSG = "You have been locked out of the app, please try again later.";

		[Header("Other")]
		[SerializeField] private TextMeshProUGUI _errorMsg;
		/// <summary>
		/// Option 0 is blank, and option k (k &gt;= 1) holds the year _currentYear - k + 1.
		/// </summary>
		[SerializeField] private TMP_Dropdown _downdown;
		[SerializeField] private Button _sendButton;
		[SerializeField] private Animator _animator;

		private Action _onCloseCallback;
		/// <summary>
		/// Counts failures for this instance only; only the lock deadline outlives the popup.
		/// </summary>
		private uint _retry = 0;
		private AnimatorManager _animatorManager;

		protected override void PopupAwake()
		{
			_animatorManager = new AnimatorManager(_animator);
			_animatorManager.SetParameter("bShow", true);

			_currentYear = ServerTimeUtil.GetServerDateTime().Year;

			// fill the drop down with years
			List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
			// The blank first entry makes index 0 mean "no choice", which OnMakeSelection and
			// GetAge rely on.
			options.Add(new TMP_Dropdown.OptionData(string.Empty));
			for (int year = _currentYear; year >= 1930; year--)
			{
				options.Add(new TMP_Dropdown.OptionData(year.ToString()));
			}
			_downdown.options = options;
		}

		protected override void SetPopupParams(object[] paramList)
		{
			Stat.AgeGateImpression();
			_sendButton.interactable = false;
			_downdown.interactable = true;

			// check to see if we are in timeout period
			if (Settings.GetFloat(AGE_GATE_LOCKED, 0) > ServerTimeUtil.serverTimeNow())
			{
				_animatorManager.SetParameter(SHOW_TEXT, true);
				_errorMsg.text = LOCKED_OUT_MSG;
				// Send is already disabled above, so nothing can be submitted while locked.
				_downdown.interactable = false;

				Stat.AgeGateLocked();
			}
			else
			{
				_errorMsg.text = ERROR_MSG;
			}

			// paramList[0] must be an Action, or the cast throws.
			if (paramList != null && paramList.Length > 0)
			{
				_onCloseCallback = (Action)paramList[0];
			}
		}

		public void OnMakeSelection()
		{
			int index = _downdown.value;
			if (index == 0)
			{
				_sendButton.interactable = false;
			}
			else
			{
				_sendButton.interactable = true;
			}
			_animatorManager.SetParameter(SHOW_TEXT, false);
		}

		public void OnClickPlay()
		{
			Stat.AgeGateClickedPlay();
			PlayButtonClickSound();

			int age = GetAge();
			StatsManager.SetField("age_gate", age);

			// The age counts years only; with minAge 18, picking _currentYear - 18 gives 18 and
			// passes.
			if (age >= BaseModel<AgeGateModel>.Instance.minAge)
			{
				Stat.AgeGateSuccess();
				CloseWindow();
			}
			else
			{
				Stat.AgeGateFailed();
				_animatorManager.SetParameter(SHOW_TEXT, true);

				if (_retry >= MAX_RETRIES)
				{
					double time = ServerTimeUtil.serverTimeNow();
					Settings.SetFloat(AGE_GATE_LOCKED, (float)time + LOCKED_OUT_TIME);
					
					_errorMsg.text = LOCKED_OUT_MSG;
					_sendButton.interactable = false;
					_downdown.interactable = false;

					Stat.AgeGateLocked();
				}

				// This is still incremented after locking.
				_retry++;
			}
		}

		private int GetAge()
		{
			int age = 0;
			int index = _downdown.value;
			TMP_Dropdown.OptionData o = _downdown.options[index];
			int year;
			// The blank option fails to parse, so the age stays 0 and fails any positive minAge.
			if (Int32.TryParse(o.text, out year))
			{
				age = _currentYear - year;
			}
			return age;
		}

		public void OnCloseAnimationComplete()
		{
			if (_onCloseCallback != null)
			{
				_onCloseCallback();
			}
		
			if (gameObject != null)
			{
				Destroy(gameObject);
			}
		}

		private void CloseWindow()
		{
			// This only starts the hide animation; the callback and destruction happen in
			// OnCloseAnimationComplete.
			_animatorManager.SetParameter("bShow", false);
		}
	}
}
