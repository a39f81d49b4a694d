using System;
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.UI;
using CYNOVIA.UI.Dashboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Job 5: the daily bonus popup that the lobby opens when the server says a bonus is due, its claim and its collect.</summary>
	public class DailyBonusTests
	{
		private static double Now
		{
			get { return Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds); }
		}

		private static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		private static string DashboardCoins
		{
			get { return Text(Object.FindObjectOfType<LobbyDashboardView>(), "Currencies/Coins"); }
		}

		private static int Claims(GameServer.PlayerState player)
		{
			return Frames.Server.Requests.Count(r => r.Name == "claimDailyBonus" && r.Fields["playerId"] == player.Id.ToString());
		}

		/// <summary>Taps the popup's Collect button until the popup takes it (only once the button has shown) and has closed.</summary>
		private static void CollectUntilClosed(Component popup)
		{
			Button collect = popup.transform.Find("Panel/Collect").GetComponent<Button>();
			Assert.True(TheGame.Until(() =>
			{
				collect.onClick.Invoke();
				return popup == null;
			}));
		}

		[Fact]
		public void ADueBonusOpensInTheLobbyIsClaimedAndCollectCountsTheCoinsUp()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.BonusNextTime = 0;
			});

			DailyBonusPopup popup = null;
			Assert.True(TheGame.Until(() => (popup = Object.FindObjectOfType<DailyBonusPopup>()) != null));
			Assert.True(TheGame.Until(() => Text(popup, "Panel/RewardInfo/Coins/Amount") == "5,000"));
			Assert.Equal(1, Claims(player));
			Assert.Equal("1", Text(popup, "Panel/Day"));
			Assert.Equal(new[] { "1", "2", "3", "4", "5+" }, popup.GetComponentsInChildren<DailyBonusTile>().Select(t => Text(t, "Day")));
			Assert.Equal("20,000 ", Text(popup.transform.Find("Panel/Days/4").GetComponentInChildren<DailyBonusTile>(), "Coins"));
			Assert.Equal(105000, PlayerModel.Instance.credits);
			Assert.False(DailyBonusModel.Instance.bonusAvailable);
			Assert.Equal("100,000", DashboardCoins);

			CollectUntilClosed(popup);

			Assert.True(TheGame.Until(() => DashboardCoins == "105,000"));

			// the server keeps the claim: the same player back in the lobby has no bonus due, so no popup and no claim
			TheGame.Restart();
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
				p.BonusNextTime = Now - 60;
			});

			DailyBonusRewardCardPopup card = null;
			Assert.True(TheGame.Until(() => (card = Object.FindObjectOfType<DailyBonusRewardCardPopup>()) != null));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<DailyBonusPopup>() == null));
			Assert.Equal(5, DailyBonusModel.Instance.consecutiveDaysCount);
			Assert.Equal("Bank error in your favor. Collect 10,000 coins!", Text(card, "Panel/Card/Copy"));
			Assert.Equal("chance_bank_error", card.transform.Find("Panel/Card").GetComponent<Image>().sprite.name);
			Assert.Equal("35,000", Text(card, "Panel/Coins/Amount"));
			Assert.False(card.transform.Find("Panel/Bucks").gameObject.activeSelf);

			CollectUntilClosed(card);

			Assert.True(TheGame.Until(() => DashboardCoins == "135,000"));
		}
	}
}
