/*
 * Displays one leaderboard row for a top player and highlights the row that belongs to the local
 * player. If SetPlayer arrives before resources have loaded, it stores the data and
 * OnResourcesLoaded replays the call. This way, rows filled early still get their token icon from
 * the resource manager.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode
{
	public class LeaderboardItemView : ManagedMonoBehaviour
	{
		private const string AP_SELECTED = "bSelected";

		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private GameObject _contents;
		[SerializeField]
		private TMP_Text _rank;
		[SerializeField]
		private TMP_Text _name;
		[SerializeField]
		private TmpTextFormatter _trophyCount;
		[SerializeField]
		private Image _tokenIcon;

		private AnimatorManager _animatorManager;
		private bool _resourcesLoaded = false;
		/// <summary>
		/// Set when SetPlayer comes before resources load, so OnResourcesLoaded knows to replay it.
		/// </summary>
		private bool _pendingSetPlayer = false;
		private int _playerRank;
		private TycoonModeTopPlayerDataModel _player;

		public TycoonModeTopPlayerDataModel Player {
			get { return _player; }
		}

		protected override void ManagedAwake ()
		{
			_animatorManager = new AnimatorManager(_animator);
		}

		protected override void OnResourcesLoaded ()
		{
			_resourcesLoaded = true;
			if(_pendingSetPlayer)
			{
				_pendingSetPlayer = false;
				SetPlayer(_player, _playerRank);
			}
		}

		public void SetPlayer(TycoonModeTopPlayerDataModel player, int rank)
		{
			_player = player;
			_playerRank = rank;
			if(!_resourcesLoaded)
			{
				_pendingSetPlayer = true;
				return;
			}

			if(_player != null)
			{
				if (_player.playerId == PlayerModel.Instance.id)
				{
					_animatorManager.SetParameter (AP_SELECTED, true);
				}
				else
				{
					_animatorManager.SetParameter (AP_SELECTED, false);
				}

				// Any rank below 0, such as -1, shows "---"; a rank of 0 or above prints as the
				// number.
				string rankString = _playerRank > -1 ? _playerRank.ToString () : "---";
				_rank.SetText (rankString);				
				
				_name.SetText(_player.PlayerName);
				
				_trophyCount.SetText (_player.trophyCount);
				
				//Get token icon
				TokenListModel tokenList = TokenListModel.Instance;
				TokenDataModel tdm = tokenList.GetTokenById(_player.playerTokenId);
				// An unknown token id leaves the previous sprite in place.
				if(tdm != null) {
					_tokenIcon.sprite = _resourceManager.LoadSprite("tokens", tdm.asset);
				}

				SetItemVisible (true);
			}
			else
			{
				// A null player hides only the contents, so the row object itself stays active.
				SetItemVisible (false);
			}
		}

		public void SetItemVisible(bool isVisible)
		{
			_contents.SetActive (isVisible);
		}
	}
}
