/*
 * Tracks which flags the player has seen. The server's flags array fills a dictionary after
 * deserialization. SetSeenFlag adds a new flag locally and then sends a "setFlag" request with the
 * player id.
 */
using System;
using SyneMex.ServerComs.Models;
using System.Collections.Generic;
using CYNOVIA.Utils;

namespace CYNOVIA.Models
{
    public class HasSeenFlagsModel : BaseModel<HasSeenFlagsModel>
    {
        public string[] flags;

        /// <summary>
        /// The value is always true; only the presence of a key matters.
        /// </summary>
        readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();

        public override void OnAfterDeserialize()
        {
            _flags.Clear();

            // A flag listed twice in the array makes Add throw; flags must be non-null.
            foreach( string flag in flags )
                _flags.Add( flag, true );

            base.OnAfterDeserialize();
        }

        public bool HasSeenFlag( string flag )
        {
            return _flags.ContainsKey( flag );
        }

        public void SetSeenFlag( string flag, Action callback )
        {
            // An already-seen flag sends no request, and its callback is never invoked.
            if( !_flags.ContainsKey( flag ) )
            {
                _flags.Add( flag, true );

                var data = new Dictionary<string, string>
                {
                    {"flag", flag},
                    {"playerId", PlayerModel.Instance.id.ToString()},
                };

                ServerRequestUtil.Send( "setFlag", data, callback );
            }
        }

        public void SetSeenFlag( string flag )
        {
            SetSeenFlag( flag, null );
        }
    }
}
