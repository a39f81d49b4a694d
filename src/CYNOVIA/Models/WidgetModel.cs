using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.Models
{
	public class WidgetModel : BaseModel<WidgetModel>
	{
		public WidgetDataModel[] widgets;
		
		// Custom data below here
		private Dictionary<string, WidgetDataModel> _widgetMap =
			new Dictionary<string, WidgetDataModel>();
		private Dictionary<string, Object> _widgetPrefabMap =
			new Dictionary<string, Object>();
		
		public override void OnAfterDeserialize()
		{
			_widgetMap = new Dictionary<string, WidgetDataModel>();
			
			if( widgets != null )
			{
				WidgetDataModel widgetData;
				for( int i = 0; i < widgets.Length; ++i )
				{
					widgetData = widgets[ i ];
					widgetData.priority = i;
					if( _widgetMap.ContainsKey( widgetData.id ) )
					{
						continue;
					}
					_widgetMap.Add( widgetData.id, widgetData );
				}
			}
		}
		
		/// <summary>
		/// Updates the widget prefab map.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="prefab">Prefab.</param>
		public void UpdateWidgetPrefabMap( string id, Object prefab )
		{
			if( string.IsNullOrEmpty( id ) ||
			    _widgetPrefabMap == null )
			{
				return;
			}
			if( _widgetPrefabMap.ContainsKey( id ) )
			{
				return;
			}
			_widgetPrefabMap.Add( id, prefab );
		}
		
		/// <summary>
		/// Gets the widget prefab.
		/// </summary>
		/// <returns>The widget prefab.</returns>
		/// <param name="id">Identifier.</param>
		public Object GetWidgetPrefab( string id )
		{
			if( string.IsNullOrEmpty( id ) ||
			    _widgetPrefabMap == null )
			{
				return null;
			}
			string key = id + "Widget";
			return _widgetPrefabMap.ContainsKey( key ) ? _widgetPrefabMap[ key ] : null;
		}
		
		/// <summary>
		/// Gets the widget data by id
		/// </summary>
		/// <returns><c>true</c>, if widget data was gotten, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="widget">Widget.</param>
		public bool GetWidgetData( string id, out WidgetDataModel widget )
		{
			if( _widgetMap == null )
			{
				widget = new WidgetDataModel();
				return false;
			}
			return _widgetMap.TryGetValue( id, out widget );
		}
	}
}
