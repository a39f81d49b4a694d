/*
 * Asset bank mapping FTUE stage numbers to FTUEAsset instances. BuildMap must run before
 * GetFTUEAssetByStage, because the lookup dictionary stays null until then. Calling BuildMap again
 * rebuilds the map from scratch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.FTUE {
    [CreateAssetMenu(fileName = "FTUEAssetBank", menuName = "FTUE/CreateAssetBank")]
    public class FTUEAssetBank : ScriptableObject
    {
        public FTUEAssetData[] assets;
        private Dictionary<int, FTUEAsset> _ftueAssetMap;

        public int NumAssets { 
            get { return assets.Length; } 
        }

        public void BuildMap() {
            _ftueAssetMap = new Dictionary<int, FTUEAsset>();
            int count = assets.Length;
            FTUEAssetData data;
            for (int i = 0; i < count; i++) {
                data = assets[i];
                // A stage listed twice makes Add throw ArgumentException and leaves the map partly
                // filled.
                _ftueAssetMap.Add(data.stage, data.ftueAsset);
            }
        }

        public FTUEAsset GetFTUEAssetByStage(int stage) {
            FTUEAsset ftueAsset;
            // An unknown stage returns null. Calling this before BuildMap throws
            // NullReferenceException.
            _ftueAssetMap.TryGetValue(stage, out ftueAsset);
            return ftueAsset;
        }

        [Serializable]
        public struct FTUEAssetData
        {
            public int stage;
            public FTUEAsset ftueAsset;
        }
    }
}
