using SyneMex.Utils;
using SyneMex.ServerComs.Models;
using System;

namespace CYNOVIA.Models
{
    public class ConfigModel : BaseModel<ConfigModel>
    {
        public const string ENV_DEV = "DEV";
        public const string ENV_DEV_GREEN = "DEV-GREEN";
        public const string ENV_DEV_RED = "DEV-RED";
        public const string ENV_DEV_TEST = "TEST";
        public const string ENV_DEV_PRODUCTION = "PRODUCTION";

        private string _env;

        /// <summary>
        /// The minimum version of the app allowed to check into servers. This is a hard cut. Older apps users will be forced to update.
        /// </summary>
        public string minAppVersion;

        /// <summary>
        /// A soft recommendation of the latest version of the app. Users will be asked but can dismiss this prompt.
        /// </summary>
        public string recommendedAppVersion;

        /// <summary>
        /// The root web server for all other web-uris to work with
        /// </summary>
        public string baseUri;

        /// <summary>
        /// The root object store server for where the client-side assets are stored
        /// </summary>
        public string clientAssetsUri;

        /// <summary>
        /// The path to the client asset manifest
        /// </summary>
        public string clientManifest;

        /// <summary>
        /// The root object store server for where the slots-side assets are stored
        /// </summary>
        public string slotsAssetsUri;

        /// <summary>
        /// The path to the slots asset manifest
        /// </summary>
        public string slotsManifest;

        /// <summary>
        /// The root object store server for where the streamign slots-side assets are stored
        /// </summary>
        public string slotsStreamingAssetServer;

        /// <summary>
        /// The root object store for post icons
        /// </summary>
        public string feedPostIconsUri;

        public string adjustToken;
        public bool adjustSandbox;

        /// <summary>
        /// The amount of long static assets can be cached.
        /// </summary>
        public int clientCacheExpireTime = (60 * 60 * 24 * 7 * 2);

        /// <summary>
        /// The amount of time slot-assets can be cached.
        /// </summary>
        public int slotsCacheExpireTime = (60 * 60 * 24 * 7 * 2);

        /// <summary>
        /// The maximum number of seconds the client can be in the background. After this amount, the app will reload.
        /// </summary>
        public double clientBackgroundTimeout = (60 * 10);

        public string ipAddress = "0.0.0.0";

        public float xpPerCredit;

        public int winCheatThreshold;

        public bool forceToGuest;

        public override void PostConstruct()
        {
            baseUri = INIParser.ReadValueFromResources( Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "baseServerURL" );
        }

        public override void OnAfterDeserialize()
        {
            //This is a quick fix for ensuring that the clientAssetsUri always ends with a /
            if( !string.IsNullOrEmpty( clientAssetsUri )
                && clientAssetsUri[clientAssetsUri.Length - 1] != '/' )
                clientAssetsUri += '/';

            if( !string.IsNullOrEmpty( slotsAssetsUri )
                && slotsAssetsUri[slotsAssetsUri.Length - 1] != '/' )
                slotsAssetsUri += '/';

            base.OnAfterDeserialize();
        }

        public string GetEnvironment()
        {
            if( string.IsNullOrEmpty( _env ) )
            {
                if( baseUri.IndexOf( "mc.seldatra.", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
                    _env = ENV_DEV;
                else if( baseUri.IndexOf( "mc2.seldatra.", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
                    _env = ENV_DEV_GREEN;
                else if( baseUri.IndexOf( "mc2.quameza.", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
                    _env = ENV_DEV_RED;
                else if( baseUri.IndexOf( "mc.quameza.", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
                    _env = ENV_DEV_TEST;
                else
                    _env = ENV_DEV_PRODUCTION;
            }

            return _env;
        }
    }
}
