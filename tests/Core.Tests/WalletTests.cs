/*
 * Tests TicketWalletActivity against vouchers written straight into the device's nodestore.json
 * before start, and against the server's vouchers after a reset or refresh. StartSignedIn sets an
 * auth header preference so the wallet opens signed in. Checks cover the tab counts and which tab
 * is selected, theme and screen capture flags, the signed-out path, paging of expired vouchers,
 * menu actions, the auto-delete prompt and setting, reporting of device activations to the server,
 * the timer refresh and resume, restore, pause and destroy behaviour. Reflection reaches the
 * private voucher timer so a test can shorten it or check whether it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Android.App;
using Android.Graphics;
using Xunit;

namespace Core.Tests
{
	public class WalletTests : DeviceTest
	{
		/// <summary>
		/// Voucher fields whose activation is past and whose expiry is far ahead, which the wallet
		/// counts as active.
		/// </summary>
		const string Active = ",\"Activated\":\"2026-01-01T00:00:00Z\",\"Expiry\":\"2099-01-01T00:00:00Z\"";

		/// <summary>
		/// The Name equals the ID, so each tile prints its ID.
		/// </summary>
		static string Voucher(string id, string fields = "") => "{\"ID\":\"" + id + "\",\"Type\":\"Voucher\",\"Name\":\"" + id + "\"" + fields + "}";
		/// <summary>
		/// An expiry the given number of days before now, in round-trip format.
		/// </summary>
		static string ExpiredDaysAgo(int days) => ",\"Expiry\":\"" + DateTime.UtcNow.AddDays(-days).ToString("o") + "\"";

		void StoreVouchers(params string[] vouchers)
		{
			Directory.CreateDirectory(Path.Combine(DeviceData, "files"));
			// Written before the activity starts, so the app loads these vouchers as its stored
			// ones.
			File.WriteAllText(Path.Combine(DeviceData, "files", "nodestore.json"), "[" + string.Join(",", vouchers) + "]");
		}

		static void StartSignedIn(params string[] extras)
		{
			Device.SetPref("AuthHeader", "x");
			Start("TicketWalletActivity", extras);
		}

		static TicketWalletActivity Wallet => Current<TicketWalletActivity>();

		/// <summary>
		/// Reads the private timerVouchers field so tests can change its Interval or check Enabled.
		/// </summary>
		static System.Timers.Timer VoucherTimer(TicketWalletActivity wallet)
			=> (System.Timers.Timer)typeof(TicketWalletActivity).GetField("timerVouchers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wallet);

		static void ResetTickets()
		{
			Device.Menu();
			Assert.True(Device.Tap("Reset tickets"));
			Assert.True(Device.Tap("OK"));
		}

		[Fact]
		public void OpensSignedInWithCountedTabsStyledHeaderAndTiles()
		{
			// Expected counts: pass is active; day and single are available; weekly expired by
			// date and return through ForceExpired.
			StoreVouchers(Voucher("pass", Active), Voucher("day"), Voucher("single"), Voucher("weekly", ExpiredDaysAgo(1)), Voucher("return", ",\"ForceExpired\":\"true\""));
			StartSignedIn();
			ScreenWith("TicketWalletActivity theme=TicketWalletActivity secure", "Toolbar #toolbar bg=#FF1565C0", "\"Tickets and vouchers\" fg=#FFFFEB3B font=HeaderFont.ttf",
				"\"Active (1)\" fg=#FFFFEB3B", "\"Available (2)\" fg=#FFFFFFFF", "\"Expired (2)\" fg=#FFFFFFFF", "TextView \"pass\"");
		}

		[Theory]
		[InlineData("DefaultTab=expired", "\"Expired (1)\" fg=#FFFFEB3B", "TextView \"weekly\"")]
		[InlineData(null, "\"Available (1)\" fg=#FFFFEB3B", "TextView \"day\"")]
		public void OpensOnTheDefaultTab(string extra, string selectedTab, string tile)
		{
			StoreVouchers(Voucher("day"), Voucher("weekly", ExpiredDaysAgo(1)));
			// With no extra the wallet opens on Available; DefaultTab=expired selects Expired.
			StartSignedIn(extra == null ? new string[0] : new[] { extra });
			ScreenWith(selectedTab, tile);
		}

		[Fact]
		public void LightThemeAndAllowedScreenCaptureComeFromTheApp()
		{
			Device.CreateApp();
			// The app settings are set before start, giving the light theme and a print without
			// "secure".
			Device.Run(() => { App.DefaultActionBarTheme = ActionBarTheme.Light; App.AllowScreenCapture = true; });
			StartSignedIn();
			string screen = ScreenWith("theme=TicketWalletActivity_Light ==", "\"Available (0)\" fg=#FF000000");
			Assert.DoesNotContain("secure", screen);
		}

		[Theory]
		[InlineData("online", "started: ABS_Browser_Activity NodeID=login")]
		[InlineData("connecting", "toast: The network is connecting, please try again shortly")]
		[InlineData("offline", "toast: You are not connected to a network")]
		public void SignedOutFinishesAndOffersTheLogin(string network, string then)
		{
			Device.Network = network;
			Start("TicketWalletActivity");
			ScreenWith("toast: You need to be logged in to download tickets", "finished: TicketWalletActivity", then);
			// PostLoginInternalAction is set so the flow returns to the voucher list after login.
			Assert.Equal("showvoucherlisting", App.PostLoginInternalAction);
		}

		[Fact]
		public void ExpiredPageOffersLoadMoreForALongListAndOtherPagesDismissIt()
		{
			// Twelve vouchers old10 to old21 expired one day ago, plus one active voucher.
			StoreVouchers(Enumerable.Range(10, 12).Select(i => Voucher("old" + i, ExpiredDaysAgo(1))).Append(Voucher("pass", Active)).ToArray());
			StartSignedIn();
			Assert.True(Device.Tap("Expired (12)"));
			string screen = ScreenWith("\"Expired (12)\" fg=#FFFFEB3B", "snackbar: Older expired vouchers are hidden [Load more]");
			// Only ten expired tiles show until Load more is tapped.
			Assert.Equal(10, screen.Split("TextView \"old").Length - 1);
			Assert.True(Device.Tap("Load more"));
			Assert.Equal(12, ScreenWith("TextView \"old21\"").Split("TextView \"old").Length - 1);
			Assert.True(Device.Tap("Active (1)"));
			// Switching to another tab removes the snackbar.
			Assert.DoesNotContain("snackbar", ScreenWith("TextView \"pass\""));
		}

		[Fact]
		public void MenuResetsTicketsFromTheServerAndHidesLoginWithAStoredHeader()
		{
			StoreVouchers(Voucher("gone"));
			StartSignedIn();
			ResetTickets();
			// The reset replaced the stored "gone" voucher with the server's vouchers.
			ScreenWith("\"Active (2)\"", "\"Available (1)\"", "\"Expired (2)\"");
			Assert.True(Device.Tap("Active (2)"));
			string screen = ScreenWith("\"Active (2)\" fg=#FFFFEB3B", "TextView \"Day ticket\"");
			// With a stored header the screen shows no Login action.
			Assert.DoesNotContain("[Login]", screen);
			Assert.DoesNotContain(App.NodeStore.Tickets(), t => t.ID == "gone");
			// The wait ends once the server's activate handler has written an Activated value on
			// v-day in vouchers.json.
			Assert.True(Device.WaitFor(() => JsonNode.Parse(File.ReadAllText(Path.Combine(ServerData, "vouchers.json"))).AsArray().Single(v => (string)v["ID"] == "v-day")["Activated"] != null));

			Device.Network = "offline";
			ResetTickets();
			// Offline, the reset fails with a toast and the current tickets stay.
			ScreenWith("toast: Unable to contact the server", "\"Active (2)\"");
			Device.Menu();
			Assert.True(Device.Tap("Home"));
			ScreenWith("finished: TicketWalletActivity");
			// Home finishes the wallet and sets ReturnToRoot.
			Assert.True(App.ReturnToRoot);
		}

		[Fact]
		public void AutoDeletePromptSavesTheAnswerAndIsNotShownAgain()
		{
			Device.CreateApp();
			// The header is set only at runtime here, with no stored preference, and then the
			// auto-delete prompt appears.
			Device.Run(() => App.RuntimeAuthHeader = "y");
			Start("TicketWalletActivity");
			Device.Menu();
			ScreenWith("dialog: Information: Delete vouchers that expired more than two days ago automatically? [No thanks] [Yes please]", "menu: [Home] [Login]");
			Assert.True(Device.Tap("No thanks"));
			ScreenWith("dialog: OK: You can always reset your tickets from the menu [Dismiss]");
			// Answering No thanks stores the setting as "false".
			Assert.Equal("false", Settings.GetSetting(App, "AutoDeleteOldExpiredVouchers"));
			// After a reboot on the same folder the setting still holds, so the prompt does not
			// show again.
			Device.Boot(typeof(CoreApplication).Assembly, DeviceData);
			Device.CreateApp();
			Device.Run(() => App.RuntimeAuthHeader = "y");
			Start("TicketWalletActivity");
			Assert.DoesNotContain("dialog", ScreenWith("\"Active (0)\""));
		}

		[Fact]
		public void DeviceActivationsAreReportedAndKeptUntilTheServerAnswersOK()
		{
			string deviceActivated = ",\"Activated\":\"2026-12-01T00:00:00Z\",\"Expiry\":\"2099-01-01T00:00:00Z\",\"ActivatedOnDevice\":\"true\"";
			// Both vouchers are marked as activated on the device; the server knows only v-day.
			StoreVouchers(Voucher("v-day", deviceActivated), Voucher("unknown", deviceActivated));
			StartSignedIn();
			// The server stores activateddt as posted, and the text awaited has a space between
			// date and time, not the stored field's form.
			Assert.True(Device.WaitFor(() => File.ReadAllText(Path.Combine(ServerData, "vouchers.json")).Contains("2026-12-01 00:00:00Z")));
			// The unknown voucher gets UnknownTicket rather than OK, so it alone stays in
			// ActivatedTickets and in its saved setting.
			Assert.True(Device.WaitFor(() => App.ActivatedTickets.Keys.SequenceEqual(new[] { "unknown" })));
			Assert.Contains("unknown", Settings.GetSetting(App, "ActivatedTickets"));
			// The IDs of the tickets last displayed are saved in order.
			Assert.Equal("[\"v-day\",\"unknown\"]", Settings.GetSetting(App, "TicketsLastDisplayed"));
		}

		[Fact]
		public void AutoDeleteTrimsVouchersExpiredOverTwoDaysAgoOnlyPastTen()
		{
			Device.SetPref("AutoDeleteOldExpiredVouchers", "true");
			// e0 to e5 expired three days ago and e6 to e10 one day ago: eleven vouchers, more
			// than ten.
			StoreVouchers(Enumerable.Range(0, 11).Select(i => Voucher("e" + i, ExpiredDaysAgo(i < 6 ? 3 : 1))).ToArray());
			StartSignedIn();
			Assert.True(Device.WaitFor(() => App.ListExpiredVouchers.Count == 5));
			// All six expired over two days ago are removed, leaving the five recent ones.
			Assert.Equal(new[] { "e6", "e7", "e8", "e9", "e10" }, App.NodeStore.Tickets().Select(t => t.ID));
		}

		[Fact]
		public void RefreshExpiresActivatedTicketsAndDownloadsNewOnes()
		{
			StoreVouchers(Voucher("used", ",\"Activated\":\"2026-01-01T00:00:00Z\"" + ExpiredDaysAgo(1)));
			StartSignedIn();
			// Marks "used" as activated so the refresh has an entry to clear.
			Device.Run(() => App.ActivatedTickets["used"] = new System.Collections.Generic.Dictionary<string, string>());
			// A 100 ms interval makes the timer refresh soon.
			VoucherTimer(Wallet).Interval = 100;
			ScreenWith("\"Active (1)\"", "\"Available (2)\"", "\"Expired (3)\"");
			Assert.Empty(App.ActivatedTickets);
		}

		[Fact]
		public void ResumeAutoActivatesShowsTheSessionMessageAndReturnsToRoot()
		{
			// Ticket_AutoActivate makes the wallet activate this voucher when it resumes.
			StoreVouchers(Voucher("day", ",\"Tags\":{\"Ticket_AutoActivate\":\"true\"}"));
			StartSignedIn();
			ScreenWith("\"Available (1)\" fg=#FFFFEB3B");
			Start("ABS_Browser_Activity");
			Device.Run(() => App.ClientActions.SessionDisplayMsg = "Your session ended");
			Device.Back();
			// On returning, the voucher is active and the session message is shown once, then
			// cleared.
			ScreenWith("\"Active (1)\" fg=#FFFFEB3B", "TextView \"day\"", "dialog: Information: Your session ended [OK]");
			Assert.Equal("", App.ClientActions.SessionDisplayMsg);
			Device.Back();

			Start("ABS_Browser_Activity");
			// ResetTicketsOnResume makes the wallet reload from the server when it resumes.
			Device.Run(() => { App.ResetTicketsOnResume = true; });
			Device.Back();
			ScreenWith("\"Active (2)\"", "\"Available (1)\"");
			Start("ABS_Browser_Activity");
			// ReturnToRoot makes the wallet finish when it resumes.
			Device.Run(() => App.ReturnToRoot = true);
			Device.Back();
			ScreenWith("finished: TicketWalletActivity");
		}

		[Fact]
		public void RestoredWalletRelaunchesOneThatDownloadsAndFinishes()
		{
			StartSignedIn();
			Device.Restore();
			// The restored wallet starts a new one with CheckForNewTickets=true and finishes
			// itself, leaving one activity.
			ScreenWith("started: TicketWalletActivity CheckForNewTickets=true", "finished: TicketWalletActivity", "\"Available (2)\"");
			Assert.Single(Device.Activities);
		}

		[Fact]
		public void PauseStopsTheTimerAndDestroyLeavesTheTrackerAndDisposesBitmaps()
		{
			StartSignedIn();
			TicketWalletActivity wallet = Wallet;
			var timer = VoucherTimer(wallet);
			ICoreActivity root = new CycleHireActivity { activityRefTrackingID = "root" };
			// A root entry and a cached bitmap are added so the test can check what destroy keeps
			// and clears.
			Device.Run(() => { App.ActivityReferenceTracker.Insert(0, root); wallet.BitmapCache["icon"] = Bitmap.CreateScaledBitmap(null, 1, 1, true); });
			Start("ABS_Browser_Activity");
			// Pausing stops the voucher timer, and resuming starts it again.
			Assert.False(timer.Enabled);
			Device.Back();
			Assert.True(timer.Enabled);
			Device.Back();
			ScreenWith("finished: TicketWalletActivity");
			// On destroy the wallet removes only its own tracker entry and empties its bitmap
			// cache.
			Assert.Equal(new[] { root }, App.ActivityReferenceTracker);
			Assert.Empty(wallet.BitmapCache);
		}
	}
}
