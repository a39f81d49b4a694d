using System;

/// <summary>
/// A friend the player invited (InvitedFriendsDataModel.facebookIds).
/// </summary>
[Serializable]
public class PlayerIdFacebookIdDataModel
{
	public string facebookId;
}
