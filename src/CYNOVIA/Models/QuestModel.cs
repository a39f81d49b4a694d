using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.Events;
using CYNOVIA.Utils;

namespace CYNOVIA.Models
{
	public class QuestModel : BaseModel<QuestModel>
	{
		public QuestSetDataModel[] questSets;
		public NewQuestAvailableDataModel[] newQuestsAvailable;
		
		// Custom models start here
		protected Dictionary<string, int> buildingStates = new Dictionary<string, int>();
		
		/// <summary>
		/// Have we gotten a quest that someone has not viewed
		/// </summary>
		/// <returns><c>true</c>, if last quest was unviewed, <c>false</c> otherwise.</returns>
		public bool HasUnviewedQuest()
		{
			if( questSets != null )
			{
				for( int i = 0; i < questSets.Length; ++i )
				{
					if( questSets[ i ].noCurrentQuest )
					{
						continue;
					}
					if( questSets[ i ].currentQuest != null && !questSets[ i ].currentQuest.viewed )
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Do we have a quest that is able to be completed?
		/// </summary>
		/// <returns><c>true</c>, if last quest was completable, <c>false</c> otherwise.</returns>
		public bool HasCompletableQuest()
		{
			if( questSets != null )
			{
				for( int i = 0; i < questSets.Length; ++i )
				{
					if( questSets[ i ].noCurrentQuest )
					{
						continue;
					}
					if( questSets[ i ].currentQuest != null &&
					    questSets[ i ].currentQuest.cost <= BaseModel<PlayerModel>.Instance.MonopolyBucks )
					{
						return true;
					}
				}
			}
			return false;
		}
		
		public bool HasPrestigeQuests()
		{
			foreach( QuestSetDataModel set in questSets )
			{
				if( set.type == "prestige" )
				{
					return true;
				}
			}
			return false;
		}
		
		public string GetQuestSetType( int questSetId )
		{
			foreach( QuestSetDataModel set in questSets )
			{
				if( set.id == questSetId )
				{
					return set.type;
				}
			}
			return string.Empty;
		}
		
		public bool HasCompletableQuest( bool prestige )
		{
			if( questSets != null )
			{
				for( int i = 0; i < questSets.Length; ++i )
				{
					if( questSets[ i ].noCurrentQuest ||
					    (questSets[ i ].type == "prestige") != prestige )
					{
						continue;
					}
					if( questSets[ i ].currentQuest != null &&
					    questSets[ i ].currentQuest.cost <= BaseModel<PlayerModel>.Instance.MonopolyBucks )
					{
						return true;
					}
				}
			}
			return false;
		}
	
		/// <summary>
		/// We just want to set viewed locally instead of sending a stat
		/// </summary>
		public void MarkLocalQuestsViewed()
		{
			if( questSets != null )
			{
				for( int i = 0; i < questSets.Length; ++i )
				{
					if( questSets[ i ].currentQuest != null )
					{
						questSets[ i ].currentQuest.viewed = true;
					}
				}
			}
			
			EventManager.TriggerEvent( "dashboardTaskReferesh" );
		}
		
		public int GetBuildingState( string buildingId )
		{
			if( buildingStates.ContainsKey( buildingId ) )
			{
				return buildingStates[ buildingId ];
			}
			return 0;
		}
		
		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			
			buildingStates.Clear();
			for( int i = 0; i < questSets.Length; ++i )
			{
				for( int j = 0; j < questSets[ i ].buildingStates.Length; ++j )
				{
					buildingStates.Add( questSets[ i ].buildingStates[ j ].asset,
						questSets[ i ].buildingStates[ j ].buildingState );
				}
			}
		}
	}
	
	[System.Serializable]
	public class QuestDataModel
	{
		public string id = null;
		public string name = null;
		public string questName = null;
		public string questDescription = null;
		public int cost = 0;
		public string image = null;
		public bool sharePrompt = false;
		
		public bool viewed = false;    // Custom Member
	
		/// <summary>
		/// Makes a new object with all the member variables copied
		/// </summary>
		/// <returns>The copy.</returns>
		public QuestDataModel DeepCopy()
		{
			return new QuestDataModel {
				id = id,
				name = name,
				questName = questName,
				questDescription = questDescription,
				cost = cost,
				image = image,
				sharePrompt = sharePrompt,
				viewed = viewed
			};
		}
	}
}
