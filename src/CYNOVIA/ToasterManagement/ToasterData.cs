/*
 * Asset holding one toaster's text, auto-close seconds, screen-blocking flag and queue priority;
 * ToasterManager loads it by asset name.
 */
using System;
using UnityEngine;

namespace CYNOVIA.ToasterManagement
{
	[Serializable]
	[CreateAssetMenu(menuName = "Toaster/Data", fileName = "ToasterData")]
	public class ToasterData : ScriptableObject
	{
		//--Public Members
		public string bodyText;
		
		public int displayTimeInSeconds;

		public bool blockScreen;

		public int priority;
	}
}
