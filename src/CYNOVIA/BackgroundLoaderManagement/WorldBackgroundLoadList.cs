/*
 * Supplies background-load names one at a time from the list of the first block whose QuestModel
 * building state is still below its target. HasNext picks that block and reports whether entries
 * remain; GetNext then returns the next entry.
 */
using UnityEngine;
using SyneMex.BackgroundLoaderManagement;
using CYNOVIA.Models;
using System;

namespace CYNOVIA.BackgroundLoaderManagement
{
	[Serializable]
	[CreateAssetMenu(menuName = "BackgroundLoad/WorldList", fileName = "WorldBackgroundLoadList")]
	public class WorldBackgroundLoadList : ScriptableObject, IBackgroundLoadList
	{
		[NonSerialized]
		private uint _index = 0;
		[NonSerialized]
		private string[] _list = null;
		[NonSerialized]
		private string _currentBlockId = null;
		
		public Block[] blocks;

		public bool HasNext()
		{
			foreach (Block block in blocks)
			{
				int blockState = QuestModel.Instance.GetBuildingState(block.BlockId);
				if (blockState < block.BuildingState)
				{
					// Moving to a new block restarts at its first entry, while the same block
					// keeps its position across calls.
					if (_currentBlockId != block.BlockId)
					{
						_currentBlockId = block.BlockId;
						_list = block.list;
						_index = 0;
					}
					break;
				}
			}
			// If every block has reached its target state, the last chosen list keeps being used
			// until exhausted.
			if (_list != null)
				return (_index < _list.Length);
			return false;
		}

		public string GetNext()
		{
			string value = _list[_index++];
			return value;
		}
	}
}
