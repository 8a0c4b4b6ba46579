using System;
using Android.App;
using Android.Support.V7.App;

namespace Core
{
	public class ActionBarDrawerEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Base of the app's activities: the screen metrics that GetMetrics fills in and the session
	/// messages.
	/// </summary>
	public class Base_ActionBarActivity : AppCompatActivity
	{
		public float activityWidthPx { get; set; }
		public float activityHeightPx { get; set; }
		public float activityDensity { get; set; }
		public float activityWidthDp { get; set; }
		public float activityHeightDp { get; set; }

		/// <summary>
		/// Shows the session message in a dialog; with the flag set the message is cleared once shown.
		/// </summary>
		public void ShowSessionReset(bool emptySessionResetDisplayMsg)
		{
			CoreApplication app = (CoreApplication)Application;
			Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
			builder.SetTitle(app.Localisation.GetStringWithKey("Information"));
			builder.SetMessage(app.ClientActions.SessionDisplayMsg);
			builder.SetNeutralButton(app.Localisation.GetStringWithKey("OK"), (sender, e) =>
			{
				((Android.Support.V7.App.AlertDialog)sender).Dismiss();
			});
			builder.Show();
			if (emptySessionResetDisplayMsg)
			{
				app.ClientActions.SessionDisplayMsg = string.Empty;
			}
		}

		public void SessionExpireVouchers(string voucherIDs)
		{
			return;
		}
	}

	/// <summary>
	/// The app's node browser, started with a NodeID extra. It lies outside this slice.
	/// </summary>
	[Activity(Label = "ABS_Browser_Activity")]
	public class ABS_Browser_Activity : Base_ActionBarActivity
	{
	}

	public class NodeStoreBinder
	{
	}

	public class NodeStoreServiceConnection
	{
	}
}
