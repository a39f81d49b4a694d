/*
 * Two serializable records of recent Facebook activity, each with a check that looks a given id up
 * in its stored list; RecentlyTracked returns false when its list is null.
 */
using System;
using SyneMex.ServerComs.Models;
using Facebook.Unity;
using UnityEngine.Analytics;
using SyneMex.Tools.SystemInfoPlus;

[Serializable]
public struct InvitedFriendsDataModel
{
	public string date;
	public PlayerIdFacebookIdDataModel[] facebookIds;

	public bool RecentlyInvited(string facebookName)
	{
		foreach(PlayerIdFacebookIdDataModel invitedFriend in facebookIds)
		{
			if(facebookName == invitedFriend.facebookId)
			{
				return true;
			}
		}
		return false;
	}
}

[Serializable]
public struct RecentFacebookFriendDataModel
{
	public string date;
	public string[] facebookIds;

	public bool RecentlyTracked(string facebookId)
	{
		return facebookIds != null && Array.Exists(facebookIds, x => x == facebookId);
	}
}
