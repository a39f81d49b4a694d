using CYNOVIA.Utils;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Sends a game server <c>refresh</c> of the listed parts (game_list, shop…) and is done when the answer has filled the models.
	/// </summary>
	public class ServerRefreshTrackable : ServerTrackable
	{
		private readonly string[] _refreshList;

		public ServerRefreshTrackable(string[] refreshList)
		{
			_refreshList = refreshList;
		}

		public override void StartLoad()
		{
			_operation = ServerRefreshUtil.SendRefreshRequest(Done, _refreshList);
		}
	}
}
