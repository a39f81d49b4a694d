/*
 * Keeps a placeholder background up until a DEACTIVATE_TEMP_BACKGROUND event destroys it; the
 * static instance lets other code check through IsActive whether it is still showing.
 */
using CYNOVIA.PopupManagement;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.UI
{
	public class FTUETempBackgroundPopup : Popup
	{
		#region events
		public const string DEACTIVATE_TEMP_BACKGROUND = "deactivateTempBackground";
		#endregion

		private static FTUETempBackgroundPopup _instance;

		/// <summary>
		/// Gets a value indicating whether this <see cref="MC.UI.FTUETempBackgroundPopup" /> is active.
		/// </summary>
		public static bool IsActive
		{
			get { return _instance != null; }
		}


		#region start/stop
		protected override void PopupAwake()
		{
			_instance = this;
		}


		protected override void OnPopupEnable()
		{
			EventManager.StartListening(DEACTIVATE_TEMP_BACKGROUND, CleanupAndDestroy);
		}


		protected override void OnPopupDisable()
		{
			EventManager.StopListening(DEACTIVATE_TEMP_BACKGROUND, CleanupAndDestroy);
		}
		#endregion


		#region event callbacks
		private void CleanupAndDestroy()
		{
			// Clearing the instance before Destroy makes IsActive false at once, since Unity's
			// Destroy takes effect only later in the frame.
			_instance = null;
			Destroy(gameObject);
		}
		#endregion
	}
}
