/*
 * Drives the lobby's daily bonus through the server's player state. Each test sets when the bonus
 * is next due and which day the player is on, then restarts into the lobby. It then checks the
 * popup's texts, the claimDailyBonus requests, the models, and the dashboard's coins before and
 * after Collect. A bonus due on the fifth consecutive day opens a reward card popup in place of
 * the day popup.
 */
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.UI;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The daily bonus popup that the lobby opens when the server says a bonus is due, its claim and its collect.</summary>
	public class DailyBonusTests
	{
		/// <summary>
		/// Counts this player's claimDailyBonus requests as TheGame.Sent reports them, so a second
		/// claim for the same bonus would show up as 2.
		/// </summary>
		private static int Claims(GameServer.PlayerState player)
		{
			return TheGame.Sent(player, "claimDailyBonus");
		}

		[Fact]
		public void ADueBonusOpensInTheLobbyIsClaimedAndCollectCountsTheCoinsUp()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.BonusNextTime = 0;
			});

			DailyBonusPopup popup = TheGame.Shown<DailyBonusPopup>();
			Assert.True(TheGame.Until(() => TheGame.Text(popup, "Panel/RewardInfo/Coins/Amount") == "5,000"));
			Assert.Equal(1, Claims(player));
			Assert.Equal("1", TheGame.Text(popup, "Panel/Day"));
			Assert.Equal(new[] { "1", "2", "3", "4", "5+" }, popup.GetComponentsInChildren<DailyBonusTile>().Select(t => TheGame.Text(t, "Day")));
			Assert.Equal("20,000 ", TheGame.Text(popup.transform.Find("Panel/Days/4").GetComponentInChildren<DailyBonusTile>(), "Coins"));
			// The claim has already raised the model's credits to 105,000, while the dashboard
			// still reads 100,000 until Collect counts it up.
			Assert.Equal(105000, PlayerModel.Instance.credits);
			Assert.False(DailyBonusModel.Instance.bonusAvailable);
			Assert.Equal("100,000", TheGame.DashboardCoins);

			TheGame.TapUntilClosed(popup, "Panel/Collect");

			Assert.True(TheGame.Until(() => TheGame.DashboardCoins == "105,000"));

			// the server keeps the claim: the same player back in the lobby has no bonus due, so no popup and no claim
			TheGame.Restart();
			// The condition never holds, so this only runs frames for 1.5 seconds, giving a popup
			// or claim time to appear if one were coming.
			TheGame.Until(() => false, 1.5);
			Assert.False(DailyBonusModel.Instance.bonusAvailable);
			Assert.Null(Object.FindObjectOfType<DailyBonusPopup>());
			Assert.Equal(1, Claims(player));
		}

		[Fact]
		public void AChanceCardDayShowsTheCardsCopyAndTheServersRewards()
		{
			TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.BonusDay = 4;
				// Day 4 with the bonus due a minute ago: the claim moves the run to 5 consecutive
				// days, as the model check below shows.
				p.BonusNextTime = Frames.Now - 60;
			});

			DailyBonusRewardCardPopup card = TheGame.Shown<DailyBonusRewardCardPopup>();
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<DailyBonusPopup>() == null));
			Assert.Equal(5, DailyBonusModel.Instance.consecutiveDaysCount);
			Assert.Equal("Bank error in your favor. Collect 10,000 coins!", TheGame.Text(card, "Panel/Card/Copy"));
			Assert.Equal("chance_bank_error", card.transform.Find("Panel/Card").GetComponent<Image>().sprite.name);
			Assert.Equal("35,000", TheGame.Text(card, "Panel/Coins/Amount"));
			Assert.False(card.transform.Find("Panel/Bucks").gameObject.activeSelf);

			TheGame.TapUntilClosed(card, "Panel/Collect");

			// 135,000 is the card's 35,000 added to the 100,000 the dashboard starts from.
			Assert.True(TheGame.Until(() => TheGame.DashboardCoins == "135,000"));
		}
	}
}
