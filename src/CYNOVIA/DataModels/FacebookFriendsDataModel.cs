/*
 * Deserialized friend list that builds a lookup from friend id to friend entry once Unity
 * deserialization has filled the data array. getFriend reads that lookup and returns null for
 * unknown ids or before any deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class FacebookFriendDataModel
	{
		public string id;
		public string name;
		public FacebookPictureData picture;

		public string pictureURL
		{
			get { return picture.data.url; }
		}
	}

	[Serializable]
	public class FacebookFriendsDataModel : ISerializationCallbackReceiver
	{
		public FacebookFriendDataModel[] data;

		private Dictionary<string, FacebookFriendDataModel> _friends;

		public Dictionary<string, FacebookFriendDataModel> friends
		{
			get { return _friends; }
		}

		public FacebookFriendDataModel getFriend(string id)
		{
			FacebookFriendDataModel friend = null;
			if(_friends != null)
			{
				_friends.TryGetValue(id, out friend);
			}
			return friend;
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			// The lookup is rebuilt from scratch after each deserialization; Dictionary.Add throws
			// on a repeated or null friend id.
			_friends = new Dictionary<string, FacebookFriendDataModel>();
			if(data != null)
			{
				foreach(FacebookFriendDataModel friend in data)
				{
					_friends.Add(friend.id, friend);
				}
			}
		}
	}
}
