/*
 * Holds quest sets, and in OnAfterDeserialize derives two lists: worldList, the distinct world ids
 * across all sets in first-seen order, and each set's blockList, the distinct stages of its
 * quests.
 */
using System;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class QuestListModel : BaseModel<QuestListModel>
	{
		public QuestListQuestSetDataModel[] questList;
		
		// Custom data models start here
		public List<int> worldList = new List<int>();

		public override void OnAfterDeserialize()
		{
			worldList.Clear();
			for( int i = 0; i < questList.Length; ++i )
			{
				for( int j = 0; j < questList[ i ].worldIds.Length; ++j )
				{
					if( !worldList.Contains( questList[ i ].worldIds[ j ] ) )
					{
						worldList.Add( questList[ i ].worldIds[ j ] );
					}
				}
				// Each blockList is cleared before refilling so that a repeated deserialization
				// does not append duplicates; stages a, a, b give [a, b].
				questList[ i ].blockList.Clear();
				for( int j = 0; j < questList[ i ].quests.Length; ++j )
				{
					if( !questList[ i ].blockList.Contains( questList[ i ].quests[ j ].stage ) )
					{
						questList[ i ].blockList.Add( questList[ i ].quests[ j ].stage );
					}
				}
			}
		}
	}
	
	[Serializable]
	public class QuestListQuestSetDataModel
	{
		public int id;
		public int[] worldIds;
		public string name;
		public string type;
		public QuestListQuestDataModel[] quests;
		
		// Custom data models below here
		public List<string> blockList = new List<string>();
	}
}
