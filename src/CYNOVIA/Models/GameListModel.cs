/*
 * Holds the server-sent world and slot lists and indexes them once deserialized. Slots arrive as
 * one flat array ordered world by world, so OnAfterDeserialize cuts it into per-world lists using
 * each world's slotCount, and GetStartingSlotIndex works out the same offsets. The dictionary
 * lookups depend on that step having run.
 */
using System.Collections.Generic;
using UnityEngine;
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using RENNOTIA.Foundation.Slot;

namespace CYNOVIA.Models
{
    public class GameListModel : BaseModel<GameListModel>
    {
        public int maximumWorld;
        public WorldDataModel[] worlds;
        public SlotDataModel[] slots;
        public int minPreviewLevel;

		/// <summary>
		/// The following are here after serialization in a fashion that helps rid us of a ton of searching for slots.
		/// </summary>
		Dictionary<int, SlotDataModel> _slotData;
		Dictionary<int, List<SlotDataModel>> _worldSlotData;

		/// <summary>
		/// Keys slots by id; a duplicate slot id makes Dictionary.Add throw.
		/// </summary>
		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();

			//Init the slot data dictionary
			_slotData = new Dictionary<int, SlotDataModel>();
			foreach( var slotModel in slots )
				_slotData.Add( slotModel.id, slotModel );

			if( worlds == null )
				return;

			//Init the world-slot data dictionary
			_worldSlotData = new Dictionary<int, List<SlotDataModel>>();
			// Each world takes the next run of the slots array. For example, with slotCounts 3
			// then 2, the first world gets slots 0–2 and the second gets 3–4. If the array runs
			// short, later worlds get shorter or empty lists.
			var startingSlotIndex = 0;
			foreach( var world in worlds )
			{
				//Protect against malformed server responses.
				if(startingSlotIndex > slots.Length)
					break;

				var slotList = new List<SlotDataModel>();
				for( var slotIdx = 0; slotIdx < world.slotCount && startingSlotIndex < slots.Length; startingSlotIndex++, slotIdx++ )
					slotList.Add( slots[startingSlotIndex] );

				_worldSlotData.Add( world.id, slotList );
			}
		}

		public List<SlotDataModel> GetSlotsByWorldId( int worldId )
		{
			// Stays null when worlds was absent at deserialization or the id is unknown.
			List<SlotDataModel> slotsForWorld = null;
			if( _worldSlotData != null )
				_worldSlotData.TryGetValue( worldId, out slotsForWorld );
			return slotsForWorld;
		}

        public SlotDataModel GetSlotById( int slotId )
        {
			SlotDataModel slotModel = null;
			_slotData.TryGetValue( slotId, out slotModel );
			return slotModel;
        }

        /// <summary>
        /// Loads the Resources asset at the slot's SlotGameInfo path, and expects a known slot id
        /// because GetSlotById's result is used directly.
        /// </summary>
        public SGSlotGameInfo GetSlotInfoById( int slotId )
        {
            return Resources.Load( GetSlotById( slotId ).SlotGameInfo, typeof( SGSlotGameInfo ) ) as SGSlotGameInfo;
        }

        public WorldDataModel GetWorldById( int id )
        {
            if (worlds != null)
            {
                foreach (WorldDataModel worldData in worlds)
                {
                    if (worldData.id == id)
                        return worldData;
                }
                // An unknown id falls back to the first world instead of failing.
                Debug.LogWarningFormat( "Can't find a world matching ID: {0}", id );
                return worlds[0];
            }
            return new WorldDataModel();
        }

        public WorldDataModel GetWorldByBundle( string bundle )
        {
            string selectedBundle = bundle;
            if (worlds != null)
            {
                foreach (WorldDataModel worldData in worlds)
                {
                    if (worldData.sceneBundle == selectedBundle)
                        return worldData;
                }
                Debug.LogWarningFormat( "Can't find a world matching Bundle: {0}", selectedBundle );
                return worlds[0];
            }
            Debug.LogError( "Worlds is null in GetWorldByBundle()" );
            return new WorldDataModel();
        }

        /// <summary>
        /// Sums slotCount over the worlds before the match, the same offset OnAfterDeserialize
        /// uses. For example, counts 3, 2, 4 give 5 for the third world, and an unknown id returns
        /// the total.
        /// </summary>
        public int GetStartingSlotIndex( int id )
        {
            //Indexes are 0 based
            int index = 0;
            if( worlds != null )
            {
                foreach( WorldDataModel worldData in worlds )
                {
                    if( worldData.id == id )
                        return index;
                    else
                        index += worldData.slotCount;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the first slot in array order whose preview state is anything but NOT_PREVIEW,
        /// or null.
        /// </summary>
        public SlotDataModel GetPreviewSlot()
        {
            if( slots != null )
            {
                foreach( SlotDataModel slot in slots )
                {
                    var state = slot.GetPreviewState();
                    if( state != SlotDataModel.PreviewStates.NOT_PREVIEW )
                        return slot;
                }
            }
            return null;
        }
    }
}
