/*
 * Drives CycleHireActivity through the DeviceTest helpers and checks what the device prints, the
 * form values the app keeps and the measured sizes and positions of views. Most tests start the
 * activity with a NodeID extra, wait with ScreenWith until the expected texts have printed, then
 * act through Device taps, typing and swipes. Some tests rewrite or delete files in ServerData
 * partway through to make later fetches fail; the server reads its files on each request, so the
 * next fetch sees the change at once. The flow layout test builds a CycleHireFlowLayout by hand
 * and measures it without any server data.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;

namespace Core.Tests
{
	public class CycleHireTests : DeviceTest
	{
		/// <summary>
		/// The printed form of the Kings Cross tile's name, shared by tests that wait for that tile
		/// to appear.
		/// </summary>
		const string KingsCross = "TextView \"Kings Cross\" fg=#FF2E7D32 font=HeaderFont.ttf";

		[Fact]
		public void ScreenShowsTheNodeNameAndATilePerChild()
		{
			Start("CycleHireActivity", "NodeID=cyclehire");
			// Each text only has to show in some print made since the call, so the texts need not
			// all be on the same screen at the same moment.
			string screen = ScreenWith("Toolbar #toolbar title=\"Cycle hire\" bg=#FF1565C0", "RelativeLayout #layoutInner bg=#FF1565C0",
				"EditText \"\" hint=\"Search\" fg=#FFFFFFFF input=ClassText tint=#FFFFFFFF", "ImageView image 1080x810 [1080x810]",
				"ImageView image 138x138", KingsCross, "TextView \"12 bikes\" fg=#FF2E7D32 [898x39]", "ImageView image 110x110", "TextView \"Victoria\"",
				"EditText \"\" hint=\"Email\"");
			// Splitting on the hint and subtracting one counts its occurrences, so this proves
			// there is exactly one search box.
			Assert.Equal(1, screen.Split("hint=\"Search\"").Length - 1);
			var slider = Device.Run(() => Device.Current.FindViewById<LinearLayout>(Resource.Id.layoutSlider));
			// The slider's last child is checked on its own for a height of 550 px.
			Assert.Equal(550, slider.GetChildAt(slider.ChildCount - 1).Height);
			// Images that fail to download leave their tiles empty.
			File.Delete(Path.Combine(ServerData, "images", "map.png"));
			// With both images gone, the server answers their paths with a 404 and a body of "[]",
			// so both downloads fail.
			File.Delete(Path.Combine(ServerData, "images", "bike.png"));
			Start("CycleHireActivity", "NodeID=cyclehire");
			// The pause lets the failed downloads finish; the sizes must stay while the word
			// "image" no longer prints for them.
			Thread.Sleep(500);
			ScreenWith("ImageView [1080x810]", "ImageView [138x138]");
		}

		[Fact]
		public void TextBoxStoresValidTextTintsInvalidTextAndTakesItsSettings()
		{
			// The app is created first so a member value can be preset before the activity reads
			// it.
			Device.CreateApp();
			Device.Run(() => App.FormValues["member"] = "M-2002");
			Start("CycleHireActivity", "NodeID=cyclehire");
			// The preset member value fills its box, which prints as read-only; the PIN box prints
			// password input flags.
			ScreenWith("EditText \"M-2002\" hint=\"Member\" input=ClassText read-only [124x98]", "hint=\"PIN\" input=ClassText, TextVariationPassword, TextFlagNoSuggestions password");
			// Invalid text stays in the box with a tint, but the stored form value is the empty
			// string.
			Assert.True(Device.Type("Email", "not an address"));
			ScreenWith("EditText \"not an address\" hint=\"Email\" input=ClassText, TextVariationEmailAddress, TextFlagNoSuggestions tint=#FFFF0000");
			Assert.Equal("", App.FormValues["email"]);
			Assert.True(Device.Type("Email", "a@b.com"));
			// The print has no tint before the size bracket here, so valid text clears the tint
			// and is stored as typed.
			Assert.Contains("EditText \"a@b.com\" hint=\"Email\" input=ClassText, TextVariationEmailAddress, TextFlagNoSuggestions [", Device.Print());
			Assert.Equal("a@b.com", App.FormValues["email"]);
			// Clearing the box also prints no tint, so empty text is not tinted as invalid.
			Assert.True(Device.Type("Email", ""));
			Assert.Contains("EditText \"\" hint=\"Email\" input=ClassText, TextVariationEmailAddress, TextFlagNoSuggestions [", Device.Print());
		}

		[Fact]
		public void AutocompleteFetchesAfterAPauseAndRefreshesTheList()
		{
			Start("CycleHireActivity", "NodeID=cyclehire");
			ScreenWith("TextView \"Victoria\"");
			Assert.True(Device.Type("Search", "king"));
			// Waiting for exactly two slider children shows the refreshed list has arrived before
			// the screen is checked.
			Assert.True(Device.WaitFor(() => Device.Current.FindViewById<LinearLayout>(Resource.Id.layoutSlider).ChildCount == 2));
			string screen = ScreenWith(KingsCross);
			Assert.DoesNotContain("Victoria", screen);
			// The typed search text is kept as the "search" form value.
			Assert.Equal("king", App.FormValues["search"]);
			// A failed fetch hides the progress bar again.
			File.WriteAllText(Path.Combine(ServerData, "nodes.json"), "[]");
			Assert.True(Device.Type("Search", "kings"));
			// The sleep gives the fetch time to start, so the progress bar's absence is not
			// checked before it could have shown.
			Thread.Sleep(1500);
			Assert.True(Device.WaitFor(() => !Device.Print().Contains("ProgressBar")));
		}

		[Fact]
		public void TappingATileOpensTheContextPanelAndAFlingClosesIt()
		{
			Start("CycleHireActivity", "NodeID=cyclehire");
			ScreenWith(KingsCross);
			Assert.True(Device.Tap("Victoria"));
			// Tapping a tile shows the context panel with the tile's name and a Navigate button.
			ScreenWith("TextView #tvContextViewName \"Victoria\"", "Button #btnNavigate \"Navigate\"");
			// A downward swipe on the panel closes it and brings the slider back.
			Assert.True(Device.SwipeDown("contextViewContent"));
			ScreenWith("LinearLayout #layoutSlider");
			Assert.True(Device.Tap("Kings Cross"));
			string screen = ScreenWith("TextView #tvContextViewName \"Kings Cross\"", "TextView \"Dock 2 with an e-bike\"", "Button #btnNavigate \"Navigate\"");
			// While the panel is open the slider is not printed at all.
			Assert.DoesNotContain("layoutSlider", screen);
			Assert.True(Device.SwipeDown("contextViewContent"));
			screen = ScreenWith("LinearLayout #layoutSlider");
			Assert.DoesNotContain("contextViewContent", screen);
			Assert.True(Device.Tap("Kings Cross"));
			ScreenWith("Button #btnNavigate \"Navigate\"");
			Assert.True(Device.Tap("Navigate"));
			// Navigate starts a new CycleHireActivity for the tapped tile's node, titled with its
			// name and listing its own children.
			ScreenWith("started: CycleHireActivity NodeID=st-kings", "title=\"Kings Cross\"", "TextView \"Dock 5\"");
		}

		[Fact]
		public void FlowLayoutWrapsBeforeTheRightPaddingAndEqualisesRowHeights()
		{
			// Debug=true only supplies a running activity to use as the views' context.
			Start("CycleHireActivity", "Debug=true");
			var (flow, views) = Device.Run(() =>
			{
				var layout = new CycleHireFlowLayout(Device.Current);
				layout.SetPadding(10, 10, 10, 10);
				var texts = new[] { "aaaaaaaa", "bbbbbbbb", "cc", "dddddddd" }.Select(t => new TextView(Device.Current) { Text = t }).ToArray();
				texts[1].SetHeight(80);
				foreach (var text in texts) layout.AddView(text);
				// The width spec is exactly 400 and the height is unspecified, so the layout
				// chooses its own height.
				layout.Measure(View.MeasureSpec.MakeMeasureSpec(400, View.MeasureSpec.Exactly), View.MeasureSpec.MakeMeasureSpec(0, View.MeasureSpec.Unspecified));
				layout.Layout(0, 0, 400, layout.MeasuredHeight);
				return (layout, texts);
			});
			// Each text is 154 px wide (8 characters), \"cc\" 39 px, the gap 22 px: two fit in 400 px with 10 px padding.
			Assert.Equal(new[] { 10, 186, 10, 71 }, views.Select(v => v.Left));
			// "cc" would start at 186 + 154 + 22 = 362 and end at 401, past 400 − 10 = 390, so it
			// wraps; the second row starts at 10 + 80 (the tallest in row one) + 22 = 112.
			Assert.Equal(new[] { 10, 10, 112, 112 }, views.Select(v => v.Top));
			Assert.Equal(10 + 80 + 22 + 46 + 10, flow.MeasuredHeight);
			// A height spec of 0 equals MakeMeasureSpec(0, Unspecified), because the Unspecified
			// mode is 0; this second pass applies the row heights.
			Device.Run(() => { flow.Measure(View.MeasureSpec.MakeMeasureSpec(400, View.MeasureSpec.Exactly), 0); flow.Layout(0, 0, 400, flow.MeasuredHeight); });
			// After the second pass each view takes its row's height: 80 for the first row and 46
			// for the second.
			Assert.Equal(new[] { 80, 80, 46, 46 }, views.Select(v => v.Height));
		}

		[Fact]
		public void DebugListShowsTenRowsOfTwoHalfWidthCells()
		{
			// In debug mode the activity shows a fixed list with no node data.
			Start("CycleHireActivity", "Debug=true");
			string screen = ScreenWith("LinearLayout #listLayoutRoot");
			var list = Device.Run(() => Device.Current.FindViewById<LinearLayout>(Resource.Id.listLayoutRoot));
			Assert.Equal(10, list.ChildCount);
			// Collects the first two children of each of the ten rows, 20 cells in all.
			var cells = Enumerable.Range(0, 10).SelectMany(r => new[] { ((ViewGroup)list.GetChildAt(r)).GetChildAt(0), ((ViewGroup)list.GetChildAt(r)).GetChildAt(1) }).ToList();
			Assert.All(cells, c => Assert.Equal(540, c.Width));
			// Each cell's first child is checked to be between 50 and 199 px tall.
			Assert.All(cells, c => Assert.InRange(((ViewGroup)c).GetChildAt(0).Height, 50, 199));
		}
	}
}
