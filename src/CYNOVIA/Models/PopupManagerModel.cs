/*
 * Holds popup definitions and per-event view limits, and indexes popups by trigger type so that a
 * popup with several triggers is listed under each one. OnAfterDeserialize rebuilds that index
 * from popups, skipping popups with no triggers and triggers with no type.
 */
using System;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
	public class PopupManagerModel : BaseModel<PopupManagerModel>
	{
		public PopupManagerPopupDataModel[] popups = new PopupManagerPopupDataModel[ 0 ];
		public PopupManagerEventLimitDataModel[] eventLimits = new PopupManagerEventLimitDataModel[ 0 ];

		// Custom models start here
		public Dictionary<string, List<PopupManagerPopupDataModel>> popupsByTrigger =
			new Dictionary<string, List<PopupManagerPopupDataModel>>();
		
		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
	
			// Clearing first keeps entries from an earlier load out of the index.
			// AddPopupByTrigger's Contains check lists a popup once per trigger even if two of its
			// triggers share a type.
			popupsByTrigger.Clear();
	
			for( int i = 0; i < popups.Length; ++i )
			{
				if( popups[i].triggers == null )
				{
					continue;
				}
				for( int j = 0; j < popups[i].triggers.Length; ++j )
				{
					if( popups[i].triggers[j].type == null )
					{
						continue;
					}
					AddPopupByTrigger( popups[i].triggers[j].type, popups[i] );
				}
			}
		}
		
		public void AddPopupByTrigger( string trigger, PopupManagerPopupDataModel popup )
		{
			if( !popupsByTrigger.ContainsKey( trigger ) )
			{
				popupsByTrigger.Add( trigger, new List<PopupManagerPopupDataModel>() );
			}
			if( !popupsByTrigger[ trigger ].Contains( popup ) )
			{
				popupsByTrigger[ trigger ].Add( popup );
			}
		}
		
		public int GetPopupLimit( string limitType )
		{
			for( int k = 0; k < eventLimits.Length; ++k )
			{
				if( eventLimits[k].type == limitType )
				{
					return eventLimits[k].viewLimit;
				}
			}
			// -1 means there is no limit entry for this type. If types repeat, the first matching
			// entry wins.
			return -1;
		}
	}
}
