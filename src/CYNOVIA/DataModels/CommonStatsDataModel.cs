/*
 * Unity ScriptableObject asset, created from the Stats/CommonStatDataFile menu with default name
 * common_stat, storing four public string arrays edited in the Inspector.
 */
using System;
using UnityEngine;

namespace CYNOVIA.DataModels
{
	[Serializable]
	[CreateAssetMenu(menuName ="Stats/CommonStatDataFile", fileName = "common_stat")]
	public class CommonStatsDataModel : ScriptableObject
	{
		public string[] fields;
		public string[] directFields;
		public string[] eventFields;
		public string[] featureFields;
	}
}
