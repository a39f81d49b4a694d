/*
 * Maps bundle ids to bundle names. The array is copied into a dictionary after deserialization,
 * and GetBundleName returns the id itself when no mapping exists.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    using System.Collections.Generic;
    using DataModels;

    public class BundleMapperModel : BaseModel<BundleMapperModel>
    {
        public BundleDataModel[] bundleMap;

        static Dictionary<string, string> _bundleMap;

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // Rebuilt from scratch on each deserialization; a duplicate id in bundleMap makes Add
            // throw.
            _bundleMap = new Dictionary<string, string>();
            foreach( var bundleElement in bundleMap )
                _bundleMap.Add( bundleElement.id, bundleElement.bundle );
        }

        public string GetBundleName( string bundleId )
        {
            string bundleName;
            if( !_bundleMap.TryGetValue( bundleId, out bundleName ) )
                bundleName = bundleId;

            return bundleName;
        }
    }
}
