using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using System.Timers;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Core.Node;
using mobi.velrivo.utilities;
using Android.Support.V4.View;
using Java.Lang;
using Android.Support.Design.Widget;
using Android.Content;

namespace Core
{
	[Activity(Label = "TicketWalletActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait ,Theme = "@style/TicketWalletActivity")]
    internal class TicketWalletActivity : Base_ActionBarActivity, ICoreActivity
	{
		CoreApplication app;
        public static Adapter adapter = null;
		IEnumerable<INode> listVouchers;
		Timer timerVouchers;

        public ViewPager viewPager;

        // These two fragments are called as part of static lazy loading, and also as part of OnResume():
        public static TicketWalletListFragment activeListFragment;
        public static TicketWalletListFragment availableListFragment;
        // This is only for static lazy loading:
        public static TicketWalletListFragment expiredListFragment;
        
        // Bool flags to we can lazy loaded our static [New] ListFragments depending on which pager is active etc..
        internal static bool activeListLoaded = false;
        internal static bool availableListLoaded = false;
        internal static bool expiredListLoaded = false;

        // These [New] ListFragments are accessed through static fields via other activities to dynamically update the display after a find nearby call etc..
        // These [New] ListFragments are also normally accessed through the above static lazy loaded fields ^

		public static string staticForegroundColour;

        public bool TrimTicketsHasBeenCalled = false;
		public static ProgressDialog pd;
		public Android.Support.V7.Widget.Toolbar toolbar;
		public static TabLayout tabLayout;
		public static ActionBarShade actionBarShade;
		public int defaultTabIndex = 0;
		
		public static bool activityIsRestored = false;
		bool closeTicketWalletActivityOnPause = false;
		public static Snackbar snackBarLoadMoreExpired;
		bool navigatedAway = false;

		bool _activityCreated;
		bool _activityIsPaused;
		IDictionary<string, Android.Graphics.Bitmap> _dictBitmapCache = new Dictionary<string, Android.Graphics.Bitmap>();

		public TicketWalletActivity()
		{
		}

		public Node.NodeStore NodeStore
		{
			get
			{
				return ((CoreApplication)Application).NodeStore;
			}
		}

		protected override void OnSaveInstanceState(Bundle savedInstanceState)
		{
			base.OnSaveInstanceState(savedInstanceState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
			// Runs after the system restores this activity from saved state. It starts a fresh
			// TicketWalletActivity with CheckForNewTickets set to "true", so the new copy
			// downloads tickets in OnCreate.
			RunOnUiThread(() => {
				// Reload the activity so any child activities don't produce a black screen... (like RAF)
				Intent intent = new Intent();
				intent.PutExtra("CheckForNewTickets", "true");
				intent.SetClass(this, typeof(TicketWalletActivity));
				StartActivity(intent);
			});
			// We also have to close ourselves on Pause when we do this otherwise there will be an extra TicketWalletActivity dangling around...
			closeTicketWalletActivityOnPause = true;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			app = (CoreApplication)Application;
            // If no auth header is stored or held at runtime, this finishes the activity and
            // starts the login flow. OnCreate still runs to the end afterwards, so the rest of
            // setup must still work with no logged-in user.
            CheckUserIsLoggedIn();

			// Reset static flags so even if TicketActivity is recreated active and available ListFragments will be created
			// These only actually update anything if they're created in List/Grid View
			activeListLoaded = false;
			availableListLoaded = false;
			expiredListLoaded = false;

			// Must run before SetContentView below, because it sets both the theme and the static
			// actionBarShade that picks the dark or light layout.
			SelectTheme();

			// The auto-delete prompt is only offered when a runtime auth header is present. It
			// appears only while the setting has never been saved.
			if (!string.IsNullOrEmpty(app.RuntimeAuthHeader))
			{
				Check_AutoDeleteOldExpiredVouchers_Dialog();
			}
			PopulateVoucherDataLists();

			// The Secure window flag blocks screenshots and screen recording of the tickets. The
			// flag is only added on API level 11 and above.
			if (app != null && !app.AllowScreenCapture && (int)Android.OS.Build.VERSION.SdkInt >= 11)
			{
				Window.AddFlags(WindowManagerFlags.Secure);
			}

			// pd is static, so every new instance replaces it with a dialog bound to itself. The
			// ShowProgress and HideProgress overloads always use this latest dialog.
			pd = new ProgressDialog(this);

			// Get screen density, height,width and store it in static variables so they're always accessible
			GetMetrics();

			if (actionBarShade == ActionBarShade.Dark)
			{
				SetContentView(Resource.Layout.activity_ticket_wallet);
			}
			else
			{
				SetContentView(Resource.Layout.activity_ticket_wallet_light);
			}
			toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayShowTitleEnabled(true);
            
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			defaultTabIndex = SetDefaultTabIndex();

			viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
            if (viewPager != null)
            {
                setupViewPager(viewPager, defaultTabIndex);
            }
            // The page change listener reads the static adapter and the static list fragments.
            // They must be assigned by setupViewPager before any page is selected.
            viewPager.SetOnPageChangeListener(new MyPageChangeListener(this));
            tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);
			tabLayout.SetupWithViewPager(viewPager);
			// Each tab gets a custom view from adapter.GetTabView, which also records the tab's
			// TextView in order. Tab index i must therefore match fragment index i for
			// UpdateTabViewText to change the right label.
			for (int i = 0; i < tabLayout.TabCount; i++)
			{
				TabLayout.Tab tab = tabLayout.GetTabAt(i);
				tab.SetCustomView(adapter.GetTabView(i, actionBarShade));
			}

			StyleHeaderAndTabs();
			UpdateTabText();
			// UpdateSelectedTabViewTextColour reads staticForegroundColour, so it has to come
			// after StyleHeaderAndTabs has set that colour.
			adapter.UpdateSelectedTabViewTextColour(defaultTabIndex);
			app.CurrentActivity = this;

			// start timer of 30?s to reload the ListView with new vouchers that may have vanished or been added
			timerVouchers = new System.Timers.Timer();
			timerVouchers.Elapsed += timerVouchers_Elapsed;
			// Fires every 30 seconds on a thread-pool thread, not the UI thread. The handler
			// therefore moves all list and view updates onto the UI thread with RunOnUiThread.
			timerVouchers.Interval = 30000; //30 seconds
			timerVouchers.Enabled = true;

            // Makes sure this activity is added to the app's reference tracker only once, even if
            // OnCreate runs again on the same object.
            if (!activityCreated)
            {
                app.ActivityReferenceTracker.Add(this);
            }
            activityCreated = true;
            activityRefTrackingID = "ticketwalletactivity";

			// If user is logged in, check if any new vouchers are available for download
			string strForceDownloadVouchersOnCreate = Intent.GetStringExtra("CheckForNewTickets");
			Utilities.ConsoleLog(strForceDownloadVouchersOnCreate);
			// This download runs only when the intent asks for it, for example the relaunch
			// started from OnRestoreInstanceState. Activated tickets are expired first so the
			// refresh after the download shows their current state.
			if (!string.IsNullOrEmpty(strForceDownloadVouchersOnCreate) && strForceDownloadVouchersOnCreate == "true")
			{
				((CoreApplication)Application).NodeStore.ExpireActivatedTickets(app);

				NodeFactory.FetchAndStoreVouchers(this, ((CoreApplication)Application).NodeStore, new Action(() => {
					RunOnUiThread(() => {
						PopulateVoucherDataLists();
						RefreshListFragments();
					});
				}));
			}
		}

		void StyleHeaderAndTabs()
		{
			// The built-in action bar title is hidden because the localised header text is shown
			// in tvHeader instead.
			SupportActionBar.SetDisplayShowTitleEnabled(false);

			TextView tvHeader = FindViewById<TextView>(Resource.Id.tvHeader);
			tvHeader.Text = app.Localisation.GetStringWithKey("TicketsAndVouchers");

			Android.Graphics.Color bkColour = Android.Graphics.Color.White;
			// Without a style colour the header falls back to a white background and black text.
			// ParseColor throws if a style string is not a valid colour.
			if (!string.IsNullOrEmpty(app.rootActivityStyles.styleHeaderBackgroundColor))
			{
				bkColour = Android.Graphics.Color.ParseColor(app.rootActivityStyles.styleHeaderBackgroundColor);
			}
			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(bkColour));
			tabLayout.SetBackgroundColor(bkColour);

			Android.Graphics.Color foreColour = Android.Graphics.Color.Black;
			if (!string.IsNullOrEmpty(app.rootActivityStyles.styleHeaderForegroundColor))
			{
				// Stored in a static field so the nested Adapter can colour the selected tab
				// without holding a reference to this activity.
				staticForegroundColour = app.rootActivityStyles.styleHeaderForegroundColor;
				foreColour = Android.Graphics.Color.ParseColor(app.rootActivityStyles.styleHeaderForegroundColor);
			}
			tvHeader.SetTextColor(foreColour);

			// A font asset that is missing or fails to load is ignored, and the header keeps its
			// default typeface.
			if (!string.IsNullOrEmpty(app.rootActivityStyles.styleHeaderFontName))
			{
				try
				{
					Typeface tf = Typeface.CreateFromAsset(this.Assets, app.rootActivityStyles.styleHeaderFontName + ".ttf");
					tvHeader.SetTypeface(tf, TypefaceStyle.Normal);
				}
				catch { }
			}
		}

		void SelectDefaultTab()
		{
			defaultTabIndex = SetDefaultTabIndex();
			viewPager.SetCurrentItem(defaultTabIndex, true);
		}

		void UpdateTabText()
		{
			// Update the text with the Length and ID
			adapter.UpdateTabViewText(0, app.Localisation.GetStringWithKey("Active") + " (" + app.ListActiveVouchers.Count + ")");
			adapter.UpdateTabViewText(1, app.Localisation.GetStringWithKey("Available") + " (" + app.ListAvailableVouchers.Count + ")");
			adapter.UpdateTabViewText(2, app.Localisation.GetStringWithKey("Expired") + " (" + app.ListExpiredVouchers.Count + ")");
		}

		void CheckUserIsLoggedIn()
		{
			if (string.IsNullOrEmpty(Settings.GetSetting(Android.App.Application.Context, "AuthHeader")) && string.IsNullOrEmpty(app.RuntimeAuthHeader))
			{
				Android.Widget.Toast.MakeText(this, app.Localisation.GetStringWithKey("YouNeedToBeLoggedInToDownloadTickets"), Android.Widget.ToastLength.Short).Show();
				this.Finish();
				// Remembered by the app so that after login it can show the voucher listing again.
				app.PostLoginInternalAction = "showvoucherlisting";
				if (Utilities.DeviceIsConnected(this) == Utilities.DeviceConnectionStatus.Online)
				{
					Dictionary<string, string> dictParameters = new Dictionary<string, string>()
	{
		{ "InitType", "ServerLogin" }
	};
					NavigationProcessor.GetNodeIDForNavAction(dictParameters, this, (strNodeID) =>
					{
						RunOnUiThread(() =>
						{
							Intent intent = new Intent();
							// ABS_Browser_Activity requires app to be fully initialized, that's why we get the ID here...
							intent.SetClass(this, typeof(ABS_Browser_Activity));
							intent.PutExtra("NodeID", strNodeID);
							intent.AddFlags(ActivityFlags.NewTask);
							StartActivity(intent);
						});
					});
				}
				else if (Utilities.DeviceIsConnected(this) == Utilities.DeviceConnectionStatus.Connecting)
				{
					Toast.MakeText(this, app.Localisation.GetStringWithKey("NetworkConnecting"), ToastLength.Short).Show();
				}
				else
				{
					Toast.MakeText(this, app.Localisation.GetStringWithKey("NetworkNotConnected"), ToastLength.Short).Show();
				}
			}
		}
        /// <summary>
        /// Rebuilds every existing list fragment from the app's current voucher lists, then
        /// refreshes the counts in the tab labels. Any exception is swallowed, so a failure in one
        /// fragment can leave the later ones and the tab counts unchanged.
        /// </summary>
        void RefreshListFragments()
        {
            try
            {
                if (activeListFragment != null)
                {
                    activeListFragment.RemoveVoucherNodeFragments();
                    activeListFragment.AddVoucherNodeFragments();
                }
                if (availableListFragment != null)
                {
                    availableListFragment.RemoveVoucherNodeFragments();
                    availableListFragment.AddVoucherNodeFragments();
                }
                if (expiredListFragment != null)
                {
                    expiredListFragment.RemoveVoucherNodeFragments();
                    expiredListFragment.AddVoucherNodeFragments();
                }
                UpdateTabText();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Clears every list fragment without re-adding anything. ResetTickets uses this to show
        /// empty lists while it downloads again.
        /// </summary>
        void EmptyListFragments()
        {
            try
            {
                if (activeListFragment != null)
                {
                    activeListFragment.RemoveVoucherNodeFragments();
                }
                if (availableListFragment != null)
                {
                    availableListFragment.RemoveVoucherNodeFragments();
                }
                if (expiredListFragment != null)
                {
                    expiredListFragment.RemoveVoucherNodeFragments();
                }
                UpdateTabText();
            }
            catch { }
        }
		void setupViewPager(ViewPager viewPager, int defaultTabIndex)
		{
			activeListFragment = TicketWalletListFragment.newInstance("active", 0);
			availableListFragment = TicketWalletListFragment.newInstance("available", 1);
			expiredListFragment = TicketWalletListFragment.newInstance("expired", 2);

			adapter = new Adapter(SupportFragmentManager);
			adapter.AddFragment(activeListFragment, app.Localisation.GetStringWithKey("Active"));
			adapter.AddFragment(availableListFragment, app.Localisation.GetStringWithKey("Available"));
			adapter.AddFragment(expiredListFragment, app.Localisation.GetStringWithKey("Expired"));
			viewPager.Adapter = adapter;
			viewPager.SetCurrentItem(defaultTabIndex, true);

            // A limit of 2 keeps all three pages alive next to the current one, so the list
            // fragments are not destroyed while the user swipes between tabs.
            viewPager.OffscreenPageLimit = 2;
		}

        /// <summary>
        /// A "DefaultTab" intent extra takes priority, and an unrecognised value gives 0. With no
        /// extra, the Active tab wins if it has any vouchers, then Available. If both are empty the
        /// result is also 0.
        /// </summary>
        public int SetDefaultTabIndex()
        {
            int index = 0;
            string strPageToDisplay = Intent.GetStringExtra("DefaultTab");
            if (!string.IsNullOrEmpty(strPageToDisplay))
            {
                if (strPageToDisplay == "active")
                {
                    index = 0;
                }
                else if (strPageToDisplay == "available")
                {
                    index = 1;
                }
                else if (strPageToDisplay == "expired")
                {
                    index = 2;
                }

                return index;
            }

            // If RAF has returned returned an active ticket, force the active list to be displayed
            if (app.ListActiveVouchers.Count > 0)
            {
                index = 0;
            }
            else if (app.ListAvailableVouchers.Count > 0)
            {
                index = 1;
            }

            return index;
        }

		public void SelectTheme()
		{
			if (app.DefaultActionBarTheme == ActionBarTheme.Dark)
			{
				SetTheme(Resource.Style.TicketWalletActivity);
				actionBarShade = ActionBarShade.Dark;
			}
			else
			{
				SetTheme(Resource.Style.TicketWalletActivity_Light);
                actionBarShade = ActionBarShade.Light;
            }
		}

		/// <summary>
		/// This is an async void method, so callers cannot await it. The save to cache is awaited
		/// inside, which means the trimming and the serialisation below run after callers have
		/// already moved on.
		/// </summary>
		public async void PopulateVoucherDataLists()
		{
			List<Voucher> rawList;
			listVouchers = ((CoreApplication)Application).NodeStore.Tickets();
			rawList = Voucher.PopulateVoucherDataLists(listVouchers, NodeStore, app);
			// Every voucher returned is reported to the server as activated. ActivateServerTicket
			// first records it in ActivatedTickets, so any report that has not completed stays
			// saved until the server replies OK.
			rawList.ForEach(ActivateServerTicket);

			await app.NodeStore.SaveToCache();
            
			// only trim once, because PopulateVoucherDataLists gets called a couple of times...
			if (!TrimTicketsHasBeenCalled)
			{
				// Trim old expired tickets
				if (Settings.GetSetting(this, "AutoDeleteOldExpiredVouchers") == "true")      // only do if Options Menu item has been ticked...
				{
					// Trimming only starts once there are more than 10 expired vouchers. At
					// exactly 10 or fewer, nothing is trimmed, whatever the vouchers' ages.
					if (app.ListExpiredVouchers.Count > 10)
					{
						// The trimmed vouchers are also deleted from the NodeStore, not just
						// removed from the displayed list.
						app.ListExpiredVouchers = TrimmedOldExpiredTickets(app.ListExpiredVouchers);
					}
				}
			}

            Settings.SerializeTicketsLastDisplayed(app.CurrentActivity, app.TicketsLastDisplayed);
		}

		/// <summary>
		/// Sorts expired vouchers into keep and remove lists, using a cutoff of two days before now
		/// in UTC. For example, if it is 12:00 UTC on the 10th, a voucher that expired at 11:59 on
		/// the 8th is removed, and one that expired at 12:01 on the 8th is kept.
		/// </summary>
		public System.Collections.Generic.List<Voucher> TrimmedOldExpiredTickets(System.Collections.Generic.List<Voucher> _listExpiredVouchers)
		{
			TrimTicketsHasBeenCalled = true;
			DateTime dtTwoDaysAgo = DateTime.UtcNow.AddDays(-2);       // Only keep "expired" vouchers for 2 days

			List<Voucher> listExpiredVouchersToKeep = new List<Voucher>();
			List<Voucher> listExpiredVouchersToRemove = new List<Voucher>();

			_listExpiredVouchers.ForEach((voucher) =>
			{
				// only examine vouchers that is not a "Pre-Authorised Payment" type (they don't have an expiry) and not a Ticket_InvalidDevice type (which is basically a permnent voucher):
				if (!voucher.ForceExpired || !voucher.Tags.ContainsKey("Ticket_InvalidDevice"))
				{
					// Vouchers with no expiry, shown by DateTime.MinValue, are always kept.
					if (voucher.Expiry != System.DateTime.MinValue)
					{
						try
						{
							// The cutoff is compared against the raw "Expiry" field parsed as UTC,
							// not against the Expiry property. If that field cannot be parsed, the
							// voucher is kept.
							DateTime voucherExpiry = voucher["Expiry"].ToUTCDateTime().ToUniversalTime();
							if (voucherExpiry < dtTwoDaysAgo)
							{
								listExpiredVouchersToRemove.Add(voucher);
							}
							else
							{
								listExpiredVouchersToKeep.Add(voucher);
							}
						}
						catch
						{
							// change so we don't delete ones we can't parse:
							listExpiredVouchersToKeep.Add(voucher);
						}
					}
					else
					{
						// Cannot ascertain a "Time Preference", show anyway:
						listExpiredVouchersToKeep.Add(voucher);
					}
				}
				else    // Still show the Pre-Authorised Payment...
				{
					listExpiredVouchersToKeep.Add(voucher);
				}
			});

			Utilities.ConsoleLog("items to keep: " + listExpiredVouchersToKeep.Count.ToString());
			Utilities.ConsoleLog("items to trim: " + listExpiredVouchersToRemove.Count.ToString());

			// The removed vouchers and their child nodes are deleted from the store before the
			// kept list is returned.
			NodeStore.DeleteVouchersAndChildren(listExpiredVouchersToRemove);

			return listExpiredVouchersToKeep;
		}

		/// <summary>
		/// Records the activation locally and saves it to settings before sending it to the server.
		/// The record is removed only when the server's first reply item is named "OK", so a failed
		/// or rejected call stays saved.
		/// </summary>
		void ActivateServerTicket(Node.Voucher voucherNode)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>
			{
				{"ticketid", voucherNode.ID},
				{"todt", voucherNode.Expiry.ToString("u")},     // "Expiry" useful field
				{"activateddt",voucherNode.Activated.ToString("u")}    // "Activated" sometimes not in Ticket_Info(XML)
			};
			app.ActivatedTickets[voucherNode.ID] = dict;

			Settings.SerializeActivatedTickets(this, app.ActivatedTickets);

			NodeFactory.ActivateServerTicket(this, dict, (obj) => {
				// An empty reply keeps the record, as a rejected one does.
				if (obj.FirstOrDefault()?.Name == "OK")
				{
					app.ActivatedTickets.Remove(voucherNode.ID);
				}
				Settings.SerializeActivatedTickets(this, app.ActivatedTickets);
			});
		}
        
		public void Check_AutoDeleteOldExpiredVouchers_Dialog()
		{
			// An empty setting means the user has never answered. After either button is pressed
			// it holds "true" or "false", and the prompt does not appear again from OnCreate.
			if (string.IsNullOrEmpty(Settings.GetSetting(this, "AutoDeleteOldExpiredVouchers")))
			{
				Show_AutoDeleteOldExpiredVouchers_Dialog();
			}
		}

		public void Show_AutoDeleteOldExpiredVouchers_Dialog()
		{
			RunOnUiThread(() =>
			{
				// only performed on first ever launch of the app
				Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
				builder.SetTitle(app.Localisation.GetStringWithKey("Information"));
				builder.SetMessage(app.Localisation.GetStringWithKey("AutoDeleteOldExpiredVouchers"));
				builder.SetNeutralButton(app.Localisation.GetStringWithKey("NoThanks"), (sender, e) =>
				{
					Android.Support.V7.App.AlertDialog.Builder builderConfirm = new Android.Support.V7.App.AlertDialog.Builder(this);

					builderConfirm.SetTitle(app.Localisation.GetStringWithKey("OK"));
					builderConfirm.SetMessage(app.Localisation.GetStringWithKey("YouCanAlwaysResetTickets"));
					builderConfirm.SetNeutralButton(app.Localisation.GetStringWithKey("Dismiss"), (sender2, e2) =>
					{
						((Android.Support.V7.App.AlertDialog)sender2).Dismiss();
					});
					builderConfirm.Show();
					((Android.Support.V7.App.AlertDialog)sender).Dismiss();
					// Choosing "No thanks" saves "false" and shows a note that tickets can always
					// be reset.
					Settings.SaveSetting(this, "AutoDeleteOldExpiredVouchers", "false");
				});
				builder.SetPositiveButton(app.Localisation.GetStringWithKey("YesPlease"), (sender, e) =>
				{
					((Android.Support.V7.App.AlertDialog)sender).Dismiss();
					Settings.SaveSetting(this, "AutoDeleteOldExpiredVouchers", "true");
				});
				builder.Show();
			});
		}

		/// <summary>
		/// Runs on a timer thread. ExpireActivatedTickets is called off the UI thread, and only the
		/// list and view updates are moved onto the UI thread.
		/// </summary>
		void timerVouchers_Elapsed(object sender, ElapsedEventArgs e)
		{
			((CoreApplication)Application).NodeStore.ExpireActivatedTickets(app);

			NodeFactory.FetchAndStoreVouchers(this, ((CoreApplication)Application).NodeStore, new Action(() => {
				RunOnUiThread(() => {
					PopulateVoucherDataLists();
					RefreshListFragments();
				});
			}));
		}

		// Strenthen the functionality of the onPause() event handler
		protected override void OnPause()
		{
			base.OnPause();

			// Set in OnRestoreInstanceState. It finishes the restored copy once the replacement
			// instance has started.
			if (closeTicketWalletActivityOnPause)
			{
				this.Finish();
			}

			navigatedAway = true;
			activityIsPaused = true;
			if (pd.IsShowing)
			{
				pd.Hide();
			}

			// stop vouchers list timerVouchers
			if (timerVouchers != null)
			{
				if (timerVouchers.Enabled)
				{
					Utilities.ConsoleLog("stopping voucher list timer");
					// The timer is stopped while the activity is paused, so background downloads
					// and view updates don't run while it is off screen.
					timerVouchers.Stop();
				}
			}

			// Remember which tickets were displayed so changes can be detected on resume
			cachedActiveTicketIDs.Clear();
			cachedAvailableTicketIDs.Clear();
			app.ListActiveVouchers.ForEach((node) =>
			{
				cachedActiveTicketIDs.Add(node.ID);
			});
			app.ListAvailableVouchers.ForEach((node) =>
			{
				cachedAvailableTicketIDs.Add(node.ID);
			});
		}

		List<string> cachedActiveTicketIDs = new List<string>();
		List<string> cachedAvailableTicketIDs = new List<string>();

		protected override void OnResumeFragments()
		{
			base.OnResumeFragments();

			// This check is skipped on the first resume after OnCreate, because only OnPause sets
			// navigatedAway.
			if (navigatedAway)
			{
				// Autoactivation of vouchers takes place, and tickets are updated in local cache and server cache
				Utilities.AutoActivateVouchers(app);

				// repopulate vouchers as they may have expired etc..
				PopulateVoucherDataLists();

				// If tickets were removed while backgrounded force list to be recreated
				bool refreshList = false;
				// A different count, or any current ID not found in the snapshot, triggers a
				// rebuild. Same-size lists with the same IDs in a new order do not.
				if (app.ListActiveVouchers.Count != cachedActiveTicketIDs.Count)
				{
					refreshList = true;
				}
				else
				{
					app.ListActiveVouchers.ForEach((node) =>
					{
						if (!cachedActiveTicketIDs.Contains(node.ID))
						{
							refreshList = true;
						}
					});
				}
				if (app.ListAvailableVouchers.Count != cachedAvailableTicketIDs.Count)
				{
					refreshList = true;
				}
				else
				{
					app.ListAvailableVouchers.ForEach((node) =>
					{
						if (!cachedAvailableTicketIDs.Contains(node.ID))
						{
							refreshList = true;
						}
					});
				}
				
				if (refreshList)
				{
					RefreshListFragments();
					// After a rebuild, SelectDefaultTab moves to the tab chosen from the intent or
					// the current voucher counts.
					SelectDefaultTab();
				}
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			// update current activity to this...(e.g. if we come back after logging in)
			CoreApplication app = (CoreApplication)Application;
			app.CurrentActivity = this;

			// ReturnToRoot is checked both before and after the work below, so a flag set during
			// that work still closes the activity.
			if (app.ReturnToRoot == true)
			{
				this.Finish();
			}
			activityIsPaused = false;
			if (app.AppIdleTimeout != null)
			{
				app.ResetAppIdleCount();
			}

			// restart vouchers list timerVouchers
			if (timerVouchers != null)
			{
				if (!timerVouchers.Enabled)
				{
					Utilities.ConsoleLog("restarting voucher list timer");
					timerVouchers.Start();
				}
			}

			// Reset tickets if a global app setting was set...(i.e. cache cleared, or ResetTickets performed from another Activity)
			if (app.ResetTicketsOnResume)
			{
				app.ResetTicketsOnResume = false;
				ResetTickets();
			}
			if (!string.IsNullOrEmpty(app.ClientActions.SessionDisplayMsg))
			{
				ShowSessionReset(true);
			}
			if (app.ReturnToRoot == true)
			{
				this.Finish();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			try
			{
				// Unregistering from the tracker is skipped while the app is exiting, or when this
				// is the only activity tracked. Another instance may share this tracking ID, so
				// this instance itself is removed.
				if (!app.AppIsExitting && app.ActivityReferenceTracker.Count > 1)
				{
					ICoreActivity activityToRemove = app.ActivityReferenceTracker.SingleOrDefault(a => a == this);
					if (activityToRemove != null)
					{
						app.ActivityReferenceTracker.Remove(activityToRemove);
					}
				}
			}
			catch (System.Exception)
			{
			}

			if (timerVouchers != null)
			{
				timerVouchers.Stop();
				Utilities.ConsoleLog("stopping ticket list timer...");
				timerVouchers.Dispose();
			}

			// Release all Drawable references and things etc..
			Utilities.ConsoleLog("Disposing of " + _dictBitmapCache.Count + " cached Drawable(s)");
			// This null check comes after the log line above has already read Count, so the check
			// cannot stop a null dereference there.
			if (_dictBitmapCache != null)
			{
				_dictBitmapCache.ForEach((d) =>
				{
					if (d.Value != null)
					{
						d.Value.Dispose();
					}
				});
				_dictBitmapCache.Clear();
			}
		}

		protected void ResetTickets()
		{
			CoreApplication app = (CoreApplication)Application;
			((CoreApplication)Application).NodeStore.ExpireActivatedTickets(app);

			// The reset only happens while online. Offline, a toast is shown and the local tickets
			// are left alone.
			if (Utilities.DeviceIsConnected(this) == Utilities.DeviceConnectionStatus.Online)
			{
				ShowProgress(app.Localisation.GetStringWithKey("CheckingForTickets"), app.Localisation.GetStringWithKey("PleaseWait"));
				// Setting the download timestamp back to the Unix epoch makes the next fetch
				// return all tickets rather than only the changes.
				app.ClientActions.LastTicketDownloadTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				((CoreApplication)Application).NodeStore.DeleteAllTickets();
				app.ListActiveVouchers.Clear();
				app.ListAvailableVouchers.Clear();
				app.ListExpiredVouchers.Clear();
				EmptyListFragments();
				NodeFactory.FetchAndStoreVouchers(this, ((CoreApplication)Application).NodeStore, new Action(() => {
					RunOnUiThread(() => {
						Utilities.AutoActivateVouchers(app);
						PopulateVoucherDataLists();
						RefreshListFragments();
						HideProgress();
					});
				}),
				false, 
				new Action<System.Exception>((ex) => {
					HideProgress();
				}));
			}
			else
			{
				Android.Widget.Toast.MakeText(this, app.Localisation.GetStringWithKey("UnableToContactServer"), Android.Widget.ToastLength.Long).Show();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Back/Up button
			IMenuItem item1 = menu.Add(0, 1, 1, app.Localisation.GetStringWithKey("Home"));
			MenuItemCompat.SetShowAsAction(item1, MenuItemCompat.ShowAsActionIfRoom);
			if (actionBarShade == ActionBarShade.Dark)
			{
				item1.SetIcon(Resource.Drawable.homewb);
			}
			else
			{
				item1.SetIcon(Resource.Drawable.homebw);
			}
            
			IMenuItem item2 = menu.Add(0, 2, 1, app.Localisation.GetStringWithKey("Login"));
			MenuItemCompat.SetShowAsAction(item2, MenuItemCompat.ShowAsActionCollapseActionView);

			IMenuItem item3 = menu.Add(0, 3, 1, app.Localisation.GetStringWithKey("ResetTickets"));
			MenuItemCompat.SetShowAsAction(item3, MenuItemCompat.ShowAsActionCollapseActionView);

			IMenuItem item4 = menu.Add(0, 4, 1, app.Localisation.GetStringWithKey("AutoDeleteOldVouchers"));
			MenuItemCompat.SetShowAsAction(item4, MenuItemCompat.ShowAsActionCollapseActionView);

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case 1:
					// ReturnToRoot tells the activities that resume after this one to finish as
					// well, going back to the root.
					app.ReturnToRoot = true;
					this.Finish();
					break;

				case 2:
					if (Utilities.DeviceIsConnected(this) == Utilities.DeviceConnectionStatus.Online)
					{
						Dictionary<string, string> dictParameters = new Dictionary<string, string>()
	{
		{ "InitType", "ServerLogin" }
	};
						NavigationProcessor.GetNodeIDForNavAction(dictParameters, this, (strNodeID) => {
							RunOnUiThread(() =>
							{
								Intent intent = new Intent();
								// ABS_Browser_Activity requires app to be fully initialized, that's why we get the ID here...
								intent.SetClass(this, typeof(ABS_Browser_Activity));
								intent.PutExtra("NodeID", strNodeID);
								intent.AddFlags(ActivityFlags.NewTask);
								StartActivity(intent);
							});
						});
					}
					else if (Utilities.DeviceIsConnected(this) == Utilities.DeviceConnectionStatus.Connecting)
					{
						Toast.MakeText(this, app.Localisation.GetStringWithKey("NetworkConnecting"), ToastLength.Short).Show();
					}
					else
					{
						Toast.MakeText(this, app.Localisation.GetStringWithKey("NetworkNotConnected"), ToastLength.Short).Show();
					}
					break;

				case 3:
					Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);

					builder.SetTitle(app.Localisation.GetStringWithKey("Confirm"));
					builder.SetMessage(app.Localisation.GetStringWithKey("ResetTicketsConfirm"));
					builder.SetPositiveButton(app.Localisation.GetStringWithKey("OK"), (sender, e) =>
					{
						RunOnUiThread(() =>
						{
							((Android.Support.V7.App.AlertDialog)sender).Dismiss();
						});
						// ResetTickets is called from the button click on the UI thread. It shows
						// the progress dialog and starts the download.
						ResetTickets();
					});
					builder.SetNeutralButton(app.Localisation.GetStringWithKey("Close"), (sender, e) =>
					{
						((Android.Support.V7.App.AlertDialog)sender).Dismiss();
					});
					builder.Show();
					// Returns without calling the base method, which marks this item as handled
					// here.
					return true;

				case 4:
					Show_AutoDeleteOldExpiredVouchers_Dialog();
					return true;

				case Android.Resource.Id.Home:
					// Finished in response to simply tapping the home button should cause an OnPause() event and then an OnResume() event as the TicketWalletActivity is a 'child' activity
					// the first and each subsequent time the ticket_wallet_activity is started from the RootActivity, which is the 'main menu', the 'Activate' button (or any menu items within the RootActivity) do not
					// perform any interactions as the RootActivity is still busy loading the necessary menu items and rendering everything, and checking for Activities has finished.
					// This means that if you tap the 'Activate' button a second time before the initial ticket_wallet_activity has been loeaded the 'Activate' button sometimes or nearly always does not respond, so
					// a user would have to tap it a third time for the ticket_wallet_activity to start.  If we don't finish the ticket_cwallet_activity in response to the home button as below, then the RootActivity continues to be
					// 'busy' which prevents any further events from being fired by menu items in the RootActivity until the RootActivity has finished reloading itself - thus fixing the above problem.
					this.Finish();
					break;
				default:
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			IMenuItem item2 = menu.FindItem(2);

			// The Login item is shown only when no AuthHeader is stored. A runtime-only auth
			// header does not hide it.
			if (string.IsNullOrEmpty(Settings.GetSetting(Application.Context, "AuthHeader")))
			{
				item2.SetVisible(true);
			}
			else
			{
				item2.SetVisible(false);
			}

			return true;
		}

		public class MyPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
		{
			Android.Content.Context _context;
			public MyPageChangeListener(Android.Content.Context context)
			{
				this._context = context;
			}

			public void OnPageScrollStateChanged(int p0)
			{
				
			}

			public void OnPageScrolled(int p0, float p1, int p2)
			{
				
			}

			/// <summary>
			/// Each list is filled the first time its page is selected in this instance, using the
			/// static loaded flags. Only the Expired page can show the "load more" snackbar. Moving
			/// to any other page dismisses it.
			/// </summary>
			public void OnPageSelected(int position)
			{
				adapter.UpdateSelectedTabViewTextColour(position);
                if (position == 0)
                {
                    if (!activeListLoaded)
                    {
                        activeListFragment.RemoveVoucherNodeFragments();
                        activeListFragment.AddVoucherNodeFragments();
                        activeListLoaded = true;
                    }
                    if (snackBarLoadMoreExpired != null)
                    {
                        snackBarLoadMoreExpired.Dismiss();
                    }
                }
                else if (position == 1)
                {
                    if (!availableListLoaded)
                    {
                        availableListFragment.RemoveVoucherNodeFragments();
                        availableListFragment.AddVoucherNodeFragments();
                        availableListLoaded = true;
                    }
                    if (snackBarLoadMoreExpired != null)
                    {
                        snackBarLoadMoreExpired.Dismiss();
                    }
                }
                else if (position == 2)
                {
                    if (!expiredListLoaded)
                    {
                        expiredListFragment.RemoveVoucherNodeFragments();
                        expiredListFragment.AddVoucherNodeFragments();
                        expiredListLoaded = true;
                    }
                    // limitListResults means the expired list was cut short, so the snackbar
                    // offers to load the rest.
                    if (expiredListFragment.limitListResults)
                    {
                        expiredListFragment.CreateSnackBarLoadMoreExpired();
                        if (snackBarLoadMoreExpired != null)
                        {
                            snackBarLoadMoreExpired.Show();
                        }
                    }
                }
			}
        }

        //  Nested classes
        public class Adapter : Android.Support.V4.App.FragmentPagerAdapter
        {
            private System.Collections.Generic.List<Android.Support.V4.App.Fragment> pageFragments = new System.Collections.Generic.List<Android.Support.V4.App.Fragment>();
            private System.Collections.Generic.List<string> listTitles = new System.Collections.Generic.List<string>();
            // A list isn't necessary to cache the fragments but stores a reference to the Tab textview for total flexibility of setting/modifying text...
            // A list of viewtabs isn't necessary as we can access the derived tabs through the Tablayout itself...
            private List<TextView> listTabTextViews = new List<TextView>(); 

            public Adapter(Android.Support.V4.App.FragmentManager fm) : base(fm) { }

            public void AddFragment(Android.Support.V4.App.Fragment fragment, string title)
            {
                pageFragments.Add(fragment);
                listTitles.Add(title);
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                return pageFragments[position];
            }

            public override int GetItemPosition(Java.Lang.Object objectValue)
            {
		     	return base.GetItemPosition(objectValue);
            }

            public override int Count
            {
                get
                {
                    return pageFragments.Count;
                }
            }

			public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
			{
				Drawable image = Android.App.Application.Context.Resources.GetDrawable(Resource.Drawable.orlogo2);
				image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
				SpannableString sb = new SpannableString("    " + this.listTitles[position]);
				ImageSpan imageSpan = new ImageSpan(image, SpanAlign.Bottom);
				// The span covers only the first of the four leading spaces, so that character is
				// drawn as the logo image, followed by the padded title.
				sb.SetSpan(imageSpan, 0, 1, SpanTypes.ExclusiveExclusive);
				return sb;
			}

            // Not sure why in order to add a ViewTab to the TabLayout, you have to use CreateTabView which is a custom class SlidingTabStrip which adds the view
            // to the view switcher...and has no syntax to add the tab as default TabLayout Adapter which would seem more logical...anyway, this allows us to add
            // a custom logo
            public View GetTabView(int position, ActionBarShade actionBarShade)
            {
                View tab = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.custom_tab, null);
                TextView tv = (TextView)tab.FindViewById(Resource.Id.textView1);
                tv.Text = this.listTitles[position];
                if (actionBarShade == ActionBarShade.Dark)
                {
                    tv.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
                }
                else
                {
                    tv.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
                }
                // A list isn't necessary to cache the Tabs but stores a reference to the Tab textview for total flexibility of setting/modifying text...
                this.listTabTextViews.Add(tv);
                return tab;
            }

            public void UpdateTabViewText(int position, string text)
			{
				TextView tv = this.listTabTextViews[position];
				tv.Text = text;
			}

            public void UpdateSelectedTabViewTextColour(int position)
            {
                // Set all tabs to unselected colour...
                listTabTextViews.ForEach((tv) =>
                {
					// actionBarShade is the outer static field, so every tab is reset to white or
					// black according to the current theme.
					if (actionBarShade == ActionBarShade.Dark)
					{
						tv.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
					}
					else
					{
						tv.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
					}
                });
                // Then set the selected tab index colour...
				TextView tabSelected = this.listTabTextViews[position];
				// The selected tab uses the header foreground colour if one is styled. Otherwise
				// it gets the same colour as the unselected tabs.
				if (!string.IsNullOrEmpty(staticForegroundColour))
				{
					tabSelected.SetTextColor(Android.Graphics.Color.ParseColor(staticForegroundColour));
				}
				else 
				{
					if (actionBarShade == ActionBarShade.Dark)
					{
						tabSelected.SetTextColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
					}
					else
					{
						tabSelected.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
					}
				}
            }

            public override void NotifyDataSetChanged()
            {
                base.NotifyDataSetChanged();
            }
        }

        public IDictionary<string, Android.Graphics.Bitmap> BitmapCache
        {
            get { return _dictBitmapCache; }
        }

        //  ICoreActivity Interface overrides
        public bool activityCreated
        {
            get { return _activityCreated; }
            set { _activityCreated = value; }
        }
        public string activityRefTrackingID { get; set; }
        public bool activityIsPaused
        {
            get { return _activityIsPaused; }
            set { _activityIsPaused = value; }
        }
        public void ShowDialog(string title, string msg, bool finish = false)
        {
            return;
        }
        public void ShowToast(string msg)
        {
            return;
        }
        public void ShowProgress(string Message)
        {
            ShowProgress(Message, app.Localisation.GetStringWithKey("PleaseWait"));
        }
        public void ShowProgress(string Message, bool IsCancelable)
        {
            ShowProgress(Message, app.Localisation.GetStringWithKey("PleaseWait"), IsCancelable);
        }
        public void ShowProgress(string Message, string Title)
        {
            // With no cancel flag given, the dialog can be cancelled, including by touching
            // outside it.
            ShowProgress(Message, Title, true);
        }
        public void ShowProgress(string Message, string Title, bool IsCancelable)
        {
            RunOnUiThread(() =>
            {
                pd.SetTitle(Title);
                pd.SetMessage(Message);
                pd.Indeterminate = true;
                pd.SetCancelable(IsCancelable);
                pd.SetCanceledOnTouchOutside(IsCancelable);
                pd.Show();
            });
        }

        public void HideProgress()
        {
            RunOnUiThread(() =>
            {
                pd.Hide();
            });
        }
        public void FinishActivity()
        {
            return;
        }
        public void GetMetrics()
        {
            Android.Views.Display d = WindowManager.DefaultDisplay;
            DisplayMetrics metrics = new DisplayMetrics();
            d.GetMetrics(metrics);
            activityDensity = Resources.DisplayMetrics.Density;
            // Dividing pixels by density gives dp. For example, 1920 px at a density of 3.0 gives
            // 640 dp.
            activityHeightDp = metrics.HeightPixels / activityDensity;
            activityHeightPx = metrics.HeightPixels;
            activityWidthDp = metrics.WidthPixels / activityDensity;
            activityWidthPx = metrics.WidthPixels;
        }
        public void SessionReset()
        {
            return;
        }
        public void SessionResetVouchers()
        {
            return;
        }
        public void ShowBlockingDialog(string msg)
        {
            return;
        }
        public void HideBlockingDialog()
        {
            return;
        }
        public void ShowBlockWarningDialog(string msg)
        {
            return;
        }
        public void RefreshView()
        {
            return;
        }
		public enum ActionBarShade
		{
			Dark = 0,
			Light = 1
		}

		string ICoreActivity.GetString(int ResId)
		{
			return base.GetString(ResId);
		}
    }
}
