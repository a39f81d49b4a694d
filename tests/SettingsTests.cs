/*
 * Drives the settings popup and the popups it opens, through the running game. The audio toggles
 * are checked against the game's own music and sound pools, and the Facebook button's login and
 * logout each go through a reset. The support form's checks and the requests it sends are covered,
 * as are the hidden tap counts on the legal text and the header. Shown and Closed wrap each popup,
 * so no tap lands on a popup that is still animating and each test ends with no popup or modal
 * open. The mute flags are reset in finally blocks so a failed assertion cannot leave later tests
 * silent.
 */
using System;
using System.IO;
using System.Linq;
using CYNOVIA.Audio;
using CYNOVIA.Controllers;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using CYNOVIA.Utils;
using Facebook.Unity;
using SyneMex.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The settings popup (music and sound, the Facebook button), the sound bank, customer support and the log console.</summary>
	public class SettingsTests
	{
		/// <summary>Waits until a popup of the type is open, has started its show animation and has drawn a frame (when a player can tap it).</summary>
		private static T Shown<T>() where T : Component
		{
			// The extra frame lets the popup draw once after its animation starts, so taps land on
			// it the way a player's would.
			T popup = TheGame.ShownWithItsAnimation<T>();
			EngineLoop.RunFrame();
			return popup;
		}

		private static void Closed(Component popup)
		{
			TheGame.Closed(popup);
			// Waits up to 2 seconds for both the popup count to reach zero and any modal to go.
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown(), 2));
		}

		/// <summary>Taps the dashboard's settings button.</summary>
		private static SettingsPopup OpenSettings()
		{
			Assert.True(Host.GameHost.Click("SettingsButton"));
			return Shown<SettingsPopup>();
		}

		/// <summary>Whether a source of the game's music (or sound) pool plays the clip (any clip when null) now.</summary>
		private static bool Plays(string pool, string clip = null)
		{
			// Only pool objects whose parent is named "Game" count, so other audio sources are
			// ignored, and a source counts only while it plays a non-null clip.
			return EngineLoop.AllObjects.Where(go => go.name == pool && go.transform.parent != null && go.transform.parent.name == "Game")
				.Select(go => go.GetComponent<AudioSource>()).Any(s => s.isPlaying && s.clip != null && (clip == null || s.clip.name == clip));
		}

		/// <summary>Opens the support form from the settings' support button.</summary>
		private static CustomerSupportHelpRequest OpenSupportForm()
		{
			TheGame.PointerClick(OpenSettings(), "Panel/Support");
			return Shown<CustomerSupportHelpRequest>();
		}

		/// <summary>A player's typing into a field of the form.</summary>
		private static void Type(Component form, string field, string text)
		{
			// The text is set straight on the TextMeshPro field, which is what the form reads to
			// enable Send.
			form.transform.Find("Panel/" + field).GetComponent<TMP_InputField>().text = text;
		}

		[Fact]
		public void TurningMusicOffPersistsAcrossARestartAndPlayMusicPlaysNothingUntilItIsOnAgain()
		{
			TheGame.RestartAsPlainPlayer();
			SoundManager.PlayMusic();
			// Music is started first, so there is something the toggle must stop.
			Assert.True(TheGame.Until(() => Plays("Music"), 1));
			SettingsPopup settings = OpenSettings();
			try
			{
				TheGame.PointerClick(settings, "Panel/Music");

				Assert.True(SoundManager.MusicMuted);
				Assert.Equal(0, settings.transform.Find("Panel/Music").GetComponent<Slider>().value);
				Assert.False(Plays("Music"));
				TheGame.PointerClick(settings, "Panel/Close");
				Closed(settings);

				TheGame.Restart();

				// After the restart the saved prefs file holds musicSetting 1, and the mute is
				// read back from it.
				Assert.Equal(1, (int)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(TheGame.DataPath, "PlayerPrefs.json")))["musicSetting"]);
				Assert.True(SoundManager.MusicMuted);
				SoundManager.PlayMusic();
				// PlayMusic while muted leaves the pool silent for the whole half second.
				Assert.False(TheGame.Until(() => Plays("Music"), 0.5));

				settings = OpenSettings();
				Assert.Equal(0, settings.transform.Find("Panel/Music").GetComponent<Slider>().value);
				TheGame.PointerClick(settings, "Panel/Music");

				Assert.False(SoundManager.MusicMuted);
				Assert.True(TheGame.Until(() => Plays("Music"), 1));
			}
			finally
			{
				SoundManager.MusicMuted = false;
				// This uses Unity's null check, so a popup that has already closed and been
				// destroyed is skipped.
				if (settings != null)
				{
					TheGame.PointerClick(settings, "Panel/Close");
					Closed(settings);
				}
			}
		}

		[Fact]
		public void ABankSoundPlaysByNameAndTheSoundToggleSilencesSoundsUntilItIsOnAgain()
		{
			TheGame.RestartAsPlainPlayer();
			int soundOff = 0;
			Action counted = () => soundOff++;
			EventManager.StartListening(SoundManager.EVENT_SOUND_OFF, counted);
			SettingsPopup settings = OpenSettings();
			try
			{
				SoundManager.PlayFromSoundBank("buttonclick");
				Assert.True(Plays("Sound", "buttonclick"));
				EngineLoop.RunFrame();

				TheGame.PointerClick(settings, "Panel/Sound");

				Assert.True(SoundManager.SoundMuted);
				// One tap on the toggle raises exactly one sound-off event.
				Assert.Equal(1, soundOff);
				SoundManager.PlayFromSoundBank("buttonclick");
				Assert.False(Plays("Sound", "buttonclick"));

				TheGame.PointerClick(settings, "Panel/Sound");

				Assert.False(SoundManager.SoundMuted);
				// With sound on again a buttonclick plays, although the test makes no new
				// PlayFromSoundBank call here.
				Assert.True(Plays("Sound", "buttonclick"));
			}
			finally
			{
				EventManager.StopListening(SoundManager.EVENT_SOUND_OFF, counted);
				SoundManager.SoundMuted = false;
				TheGame.PointerClick(settings, "Panel/Close");
				Closed(settings);
			}
		}

		[Fact]
		public void TheFacebookButtonConnectsAndLogsOutThroughAResetAndTheLogoutKeepsTheDeviceId()
		{
			GameServer.PlayerState guest = TheGame.RestartAsPlainPlayer();
			// The test user is unlinked first, so the first tap logs in to Facebook.
			TheGame.UnlinkTheFacebookTestUser();
			try
			{
				SettingsPopup settings = OpenSettings();
				Assert.Equal("Login", TheGame.Text(settings, "Panel/Facebook/Label"));
				TheGame.PointerClick(settings, "Panel/Facebook");

				// The login method switches to Facebook at once, and the game then resets through
				// the preloader.
				Assert.Equal((int)LoginMethodUtil.LoginMethod.Facebook, TheGame.LoginMethod);
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<PreloaderController>() != null));
				TheGame.StartedInLobby();
				Assert.True(FB.IsLoggedIn);

				settings = OpenSettings();
				Assert.Equal("Logout", TheGame.Text(settings, "Panel/Facebook/Label"));
				int before = Frames.Server.Requests.Length;
				TheGame.PointerClick(settings, "Panel/Facebook");

				Assert.False(FB.IsLoggedIn);
				Assert.Equal((int)LoginMethodUtil.LoginMethod.Guest, TheGame.LoginMethod);
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<PreloaderController>() != null));
				TheGame.StartedInLobby();
				// Exactly one login request follows the logout, and it is the guest login, not
				// facebookLogin.
				GameServer.ReceivedRequest login = Frames.Server.Requests.Skip(before).Single(r => r.Name == "login" || r.Name == "facebookLogin");
				// The guest login carries the uuid the guest had before Facebook, so the device id
				// survives.
				Assert.Equal(new[] { "login", guest.Uuid }, new[] { login.Name, login.Fields["uuid"] });
			}
			finally
			{
				TheGame.LogOutOfFacebook();
				TheGame.RestartAsPlainPlayer();
			}
		}

		[Fact]
		public void AFilledSupportFormCreatesATicketWhoseIdTheResponseShowsAndSendsTheNameAndEMailToTheServer()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.FirstName = "Rich");
			CustomerSupportHelpRequest form = OpenSupportForm();
			Button send = form.transform.Find("Panel/Send").GetComponent<Button>();
			// The name field is filled in advance from the player's first name on the server.
			Assert.Equal("Rich", form.transform.Find("Panel/Name").GetComponent<TMP_InputField>().text);
			Assert.False(send.interactable);

			Type(form, "Email", "rich@example.com");
			Type(form, "Comment", "My \"coins\" vanished!");
			Assert.True(send.interactable);
			TheGame.PointerClick(form, "Panel/Send");

			CustomerSupportResponse response = Shown<CustomerSupportResponse>();
			GameServer.ZendeskTicket ticket = Frames.Server.Tickets.Last();
			// The ticket body has its double quotes turned into single quotes and its exclamation
			// mark into a space.
			Assert.Equal(new[] { "Rich", "rich@example.com", "My 'coins' vanished " }, new[] { ticket.Name, ticket.Email, ticket.Body });
			Assert.Equal("Your support ticket has been submitted!\nTicket # " + ticket.Id, TheGame.Text(response, "Panel/Body"));
			// The form closes once the response shows.
			Assert.True(TheGame.Until(() => form == null));
			Assert.True(TheGame.Until(() => player.Email == "rich@example.com"));
			GameServer.ReceivedRequest userSetData = Frames.Server.Requests.Last(r => r.Name == "userSetData");
			// userSetData carries the player id, the name and the email, which the server also
			// stores on the player.
			Assert.Equal(new[] { player.Id.ToString(), "Rich", "rich@example.com" }, new[] { userSetData.Fields["playerId"], userSetData.Fields["fullName"], userSetData.Fields["email"] });

			TheGame.PointerClick(response, "Panel/Ok");
			Closed(response);
		}

		[Fact]
		public void ABadEMailOrAnEmptyFieldSendsNothing()
		{
			TheGame.RestartAsPlainPlayer();
			CustomerSupportHelpRequest form = OpenSupportForm();
			Button send = form.transform.Find("Panel/Send").GetComponent<Button>();
			int tickets = Frames.Server.Tickets.Length;
			int requests = TheGame.Count("userSetData");

			// An email with no dot after the @ fails the form's check.
			Type(form, "Email", "guest@example");
			Type(form, "Comment", "Help");
			TheGame.PointerClick(form, "Panel/Send");

			// The rejected send only plays the negativedonk sound.
			Assert.True(Plays("Sound", "negativedonk"));
			Type(form, "Email", "guest@example.com");
			Type(form, "Comment", string.Empty);
			// An empty comment turns Send off, so the tap below does nothing.
			Assert.False(send.interactable);
			TheGame.PointerClick(form, "Panel/Send");
			TheGame.Until(() => false, 0.5);

			// The form stays open, and no response, ticket or userSetData follows either attempt.
			Assert.NotNull(form);
			Assert.Null(Object.FindObjectOfType<CustomerSupportResponse>());
			Assert.Equal(tickets, Frames.Server.Tickets.Length);
			Assert.Equal(requests, TheGame.Count("userSetData"));
			TheGame.PointerClick(form, "Panel/Close");
			Closed(form);
		}

		[Fact]
		public void AHelpDeskForSpendersSendsANonSpenderToTheSupportPage()
		{
			TheGame.RestartAsPlainPlayer(p => p.HelpDesk = "spenders");
			SettingsPopup settings = OpenSettings();

			TheGame.PointerClick(settings, "Panel/Support");

			// The support tap opens the support page URL instead of the form.
			Assert.Equal("https://support.example.com/", Application.OpenedUrls.Last());
			Closed(settings);
			Assert.Null(Object.FindObjectOfType<CustomerSupportHelpRequest>());
		}

		[Fact]
		public void FiveTapsOnTheLegalTextShowAndCopyTheBuildInfo()
		{
			TheGame.RestartAsPlainPlayer();
			SettingsPopup settings = OpenSettings();

			// The build info appears only on the fifth tap.
			for (int i = 0; i < 5; i++)
			{
				TheGame.PointerClick(settings, "Panel/Legal");
			}

			string info = "Branch: main\nCommit: local\nUser: developer\nBuilt:  (0)\nEnv: PRODUCTION";
			Assert.Equal(info, TheGame.Text(settings, "Panel/Legal"));
			// The same text is also placed on the system clipboard.
			Assert.Equal(info, GUIUtility.systemCopyBuffer);
			TheGame.PointerClick(settings, "Panel/Close");
			Closed(settings);
		}

		[Fact]
		public void TenTapsOnTheHeaderOpenTheConsoleWithTheRunsLog()
		{
			TheGame.RestartAsPlainPlayer();
			string marker = "Settings test marker " + Guid.NewGuid().ToString("N");
			Debug.Log(marker);
			SettingsPopup settings = OpenSettings();

			// Nine taps on the header are one short, and after a fixed 0.3-second wait no console
			// exists.
			for (int i = 0; i < 9; i++)
			{
				TheGame.PointerClick(settings, "Panel/Header");
			}
			TheGame.Until(() => false, 0.3);
			Assert.Null(Object.FindObjectOfType<DevConsolePopup>());
			TheGame.PointerClick(settings, "Panel/Header");

			DevConsolePopup console = Shown<DevConsolePopup>();
			// The console takes the place of the settings popup.
			Assert.True(TheGame.Until(() => settings == null));
			string text = TheGame.Text(console, "Panel/Console");
			// Each log line is a white colour tag, a time with an optional AM or PM, a colon, and
			// the message. The marker logged before the popup opened must appear as such a line.
			Assert.Matches("<color=\"white\">[0-9:]+( [AP]M)? : " + marker + "\n", text);
			// The console's whole text is also copied to the system clipboard.
			Assert.Equal(text, GUIUtility.systemCopyBuffer);
			TheGame.PointerClick(console, "Panel/Close");
			Closed(console);
		}
	}
}
