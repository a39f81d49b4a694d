/*
 * DoRatingsModel returns early during a dialog sequence or while rateUsPopupUp is set. Otherwise
 * it pauses auto spin and, if showFeedback is set, opens the ratings popup. Failing that, when
 * callOSRate is set and that popup isn't showing, it calls AskForRating, which sends apiOffered
 * with the player id and then requests a review.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.Utils;
using CYNOVIA.UI;
using SyneMex.Events;
using CYNOVIA.DataModels;
using System.Collections.Generic;

namespace CYNOVIA.Models
{
	public class RatingModel : BaseModel<RatingModel>
	{
		public bool rateUsPopupUp = false;
		public bool showFeedback = false;
		public bool callOSRate = false;
		public PossibleRewardDataModel[] possibleReward;

		public void DoRatingsModel()
		{
			if( DialogManager.DialogSequenceActive )
			{
				return;
			}
			if( !rateUsPopupUp )
			{
				if( showFeedback )
				{
					EventManager.TriggerEvent( "slotGamePauseAutoSpin" );
					RateUsPopup.LaunchRatingsPopup();
				}
				else if( callOSRate && !RateUsPopup.IsShowing )
				{	
					EventManager.TriggerEvent( "slotGamePauseAutoSpin" );
					AskForRating();
				}
			}
		}
		
		public void AskForRating()
		{
			Dictionary<string, string> parameters = new Dictionary<string,string>();
			parameters.Add( "playerId", BaseModel<PlayerModel>.Instance.id.ToString() );
			ServerRequestUtil.Send( "apiOffered", parameters );
			MC.IAP.Purchasing.AskForReview();
		}
	}
}
