/*
 * Animation event handlers that broadcast when the player token appears and when its change
 * finishes, also completing the token-select tutorial stage when it is current.
 */
using UnityEngine;
using CYNOVIA.ProcessManagement;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using CYNOVIA.FTUE;
namespace CYNOVIA.UI
{
	public class TokenChangeView : ManagedMonoBehaviour
	{
		public void OnTokenAppear()
		{
			EventManager.TriggerEvent("playerTokenAppeared");
		}
		
		public void OnChangeAnimationComplete()
		{
			EventManager.TriggerEvent("playerTokenAppearComplete");

		    if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_TokenSelect))
			{
				EventManager.TriggerEvent("ftueStageDone");
			}
		}
	}
}
