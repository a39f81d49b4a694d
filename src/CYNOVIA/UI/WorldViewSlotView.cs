using System;
using CYNOVIA.DataModels;
using CYNOVIA.ProcessManagement;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI
{
	/// <summary>
	/// One slot of the <see cref="WorldViewPopup"/>: shows the slot's name and tells the popup when its toggle is turned on.
	/// </summary>
	public class WorldViewSlotView : ManagedMonoBehaviour
	{
		[SerializeField]
		private TMP_Text _slotName;

		private SlotDataModel _slot;

		/// <summary>
		/// Raised with the slot when this view's toggle is turned on.
		/// </summary>
		public Action<SlotDataModel> OnWorldViewSlotSelected;

		/// <summary>
		/// Sets the slot this view shows.
		/// </summary>
		public void SetSlotGame(SlotDataModel slot)
		{
			_slot = slot;
			_slotName.SetText(slot.Name);
		}

		/// <summary>
		/// Wired to the toggle's value change in the prefab.
		/// </summary>
		public void OnToggleValueChanged(bool isOn)
		{
			if(isOn && OnWorldViewSlotSelected != null)
			{
				OnWorldViewSlotSelected(_slot);
			}
		}
	}
}
