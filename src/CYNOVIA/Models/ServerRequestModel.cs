/*
 * Reads request definitions as JSON from the Startup/configRequest entry of the runtime config
 * resource and indexes them by requestName. PostConstruct overwrites this object's fields from
 * that JSON. OnAfterDeserialize builds the map and sets Initialized, and GetRequest depends on
 * that map, which stays null until then.
 */
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.Utils;
using CYNOVIA.DataModels;
using UnityEngine;

namespace CYNOVIA.Models
{
	public class ServerRequestModel : BaseModel<ServerRequestModel>
	{
		private Dictionary<string, RequestDataModel> _requestMap = null;
		private bool _initialized = false;

		public RequestDataModel[] requestList;

		public bool Initialized
		{
			get{ return _initialized; }
		}

		/// <summary>
		/// Initialize the model after it is created
		/// </summary>
		public override void PostConstruct() 
		{
			string request = INIParser.ReadValueFromResources( Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "configRequest" );
			JsonUtility.FromJsonOverwrite( request, this );
		}

		/// <summary>
		/// Override and deserialize member models
		/// </summary>
		public override void OnAfterDeserialize()
		{
			_requestMap = new Dictionary<string, RequestDataModel>();
			foreach( RequestDataModel model in requestList )
			{
				// Dictionary.Add throws on a repeated requestName, so names in requestList must be
				// unique.
				_requestMap.Add( model.requestName, model );
			}
			_initialized = true;
			base.OnAfterDeserialize();
		}

		/// <summary>
		/// Get the request info
		/// </summary>
		/// <param name="requestName">Request name.</param>
		public RequestDataModel GetRequest( string requestName )
		{
			RequestDataModel model = null;
			// An unknown name leaves model null, so callers get null rather than an exception.
			_requestMap.TryGetValue( requestName, out model);

			return model;
		}
	}
}
