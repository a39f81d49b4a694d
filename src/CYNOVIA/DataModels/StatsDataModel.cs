/*
 * Asset made from the Stats/StatDataFile menu that pairs a stat id string with its Upsight and
 * Redshift field definitions.
 */
using System;
using UnityEngine;
using CYNOVIA.Stats;

namespace CYNOVIA.DataModels
{
    [Serializable]
    [CreateAssetMenu(menuName = "Stats/StatDataFile", fileName = "stat_")]
    public class StatsDataModel : ScriptableObject
    {
        public string statsId;
        public UpsightApiDataModel upsight;
        public RedshiftApiDataModel redshift;
    } 
}
