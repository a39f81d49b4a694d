using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using UnityEngine;

namespace CYNOVIA.Models
{
	public class StoreListModel : BaseModel<StoreListModel>
	{
		public StoreDataModel[] stores;

		/// <summary>
		/// Checks if the model has store type
		/// </summary>
		/// <returns><c>true</c>, if store type exists, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		public bool HasStoreType( string type )
		{
			if( stores != null )
			{
				foreach( StoreDataModel store in stores )
				{
					if( store.type == type )
					{
						return true;
					}
				}
			}
			return false;
		}

		public StoreDataModel GetStoreByType( string type )
		{
			if( stores != null )
			{
				foreach( StoreDataModel store in stores )
				{
					if( store.type == type )
					{
						return store;
					}
				}
			}

			Debug.LogWarning( "Unable to find a Store for StoreType: " + type );

			return null;
		}
	}
}
