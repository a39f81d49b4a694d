/*
 * Friend image loading settings whose getters clamp the delay to at least 0.1, so 0.02 becomes
 * 0.1, and replace a request cap of zero or less with 200.
 */
using System;
using UnityEngine;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public struct FriendImageLoaderDataModel
	{
		public bool enabled;
		public float delay;
		public int maxRequests;

		public float GetDelay()
		{
			return Mathf.Max(0.1f, delay);
		}

		public int GetMaxRequests()
		{
			return (maxRequests > 0) ? maxRequests : 200;
		}
	}
}
