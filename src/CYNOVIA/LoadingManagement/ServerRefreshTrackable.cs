using CYNOVIA.Utils;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Sends a game server <c>refresh</c> of the listed parts (game_list, shop…) and is done when the answer has filled the models.
	/// </summary>
	public class ServerRefreshTrackable : ILoadingTrackable
	{
		private readonly string[] _refreshList;

		private AsyncOperation _operation;
		private bool _isDone;

		public ServerRefreshTrackable(string[] refreshList)
		{
			_refreshList = refreshList;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _isDone ? 1f : _operation != null ? _operation.progress : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			_operation = ServerRefreshUtil.SendRefreshRequest(OnComplete, _refreshList);
		}

		private void OnComplete()
		{
			_isDone = true;
		}
	}
}
