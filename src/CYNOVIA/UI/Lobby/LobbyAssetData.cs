/*
 * Builds the list of asset bundle names for the lobby's blocks from each block's current building
 * state in the quest model, giving at most one bundle per block.
 */
using UnityEngine;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;

namespace CYNOVIA.UI.Lobby
{
    [System.Serializable]
    [CreateAssetMenu (menuName = "Lobby/AssetData", fileName = "LobbyAssetData")]
    public class LobbyAssetData : ScriptableObject
    {
        public LobbyAssetBlock[] LobbyBlockData;


        public List<string> GetCurrentBundles()
        {
            List<string> lobbyBlocksToShow = new List<string>();

            for( int i = 0; i < LobbyBlockData.Length; i++ )
            {
                int buildingState = BaseModel<QuestModel>.Instance.GetBuildingState( LobbyBlockData[ i ].BlockId );

                int indexOfBuildingState = -1;

                // Scans every entry without stopping, so the last entry whose threshold the state
                // meets wins: thresholds 0, 2 and 5 with state 3 pick index 1. A state below all
                // thresholds leaves -1, and that block adds nothing.
                for( int j = 0; j < LobbyBlockData[i].BuildingAssets.Length; j++ )
                {
                    if( buildingState >= LobbyBlockData[ i ].BuildingAssets[ j ].BuildingState )
                    {
                        indexOfBuildingState = j;
                    }
                }

                if( indexOfBuildingState > -1 )
                {
                    lobbyBlocksToShow.Add( LobbyBlockData[ i ].BuildingAssets [ indexOfBuildingState ].bundleName );
                }
            }

            return lobbyBlocksToShow;
        }
    }
}
