using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Core.Caching;
using Core.Node.FormControls;

namespace Core
{
	/// <summary>
	/// The cycle hire screen for the node named by the NodeID extra: the node's name in the toolbar, a
	/// tile per child in the list (the "slider"; an autocomplete text box goes in the toolbar), and the
	/// context panel that shows a tapped tile's node. With Debug=true it shows the debug list instead.
	/// </summary>
	[Activity(Label = "CycleHireActivity", Theme = "@style/TicketWalletActivity")]
	public class CycleHireActivity : Base_ActionBarActivity, ICoreActivity
	{
		public static TypeFaceCache TypeFaceCache = new TypeFaceCache();

		public ContextViewLayout contextViewLayout;
		public string toolbarBackgroundColour;

		CoreApplication app;
		LinearLayout layoutSlider;
		TextView tvContextViewName;
		LinearLayout layoutContextViewFlow;
		Button btnNavigate;
		INode selectedNode;
		List<CycleHireBaseFragment> sliderFragments = new List<CycleHireBaseFragment>();
		IDictionary<string, Bitmap> _dictBitmapCache = new Dictionary<string, Bitmap>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			app = (CoreApplication)Application;
			GetMetrics();
			SetContentView(Resource.Layout.CycleHire_Activity);

			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			if (!string.IsNullOrEmpty(app.rootActivityStyles.styleHeaderBackgroundColor))
			{
				toolbarBackgroundColour = app.rootActivityStyles.styleHeaderBackgroundColor;
				toolbar.SetBackgroundColor(Color.ParseColor(toolbarBackgroundColour));
			}

			layoutSlider = FindViewById<LinearLayout>(Resource.Id.layoutSlider);
			tvContextViewName = FindViewById<TextView>(Resource.Id.tvContextViewName);
			layoutContextViewFlow = FindViewById<LinearLayout>(Resource.Id.layoutContextViewFlow);
			btnNavigate = FindViewById<Button>(Resource.Id.btnNavigate);
			btnNavigate.Click += (sender, e) =>
			{
				Intent intent = new Intent(this, typeof(CycleHireActivity));
				intent.PutExtra("NodeID", selectedNode.ID);
				StartActivity(intent);
			};

			// The panel is the ContextViewLayout itself, as tall as the screen below the toolbar's parent.
			contextViewLayout = FindViewById<ContextViewLayout>(Resource.Id.contextViewLayout);
			contextViewLayout.Init(contextViewLayout, this);

			if (Intent.GetStringExtra("Debug") == "true")
			{
				SupportFragmentManager.BeginTransaction().Add(Resource.Id.layoutSlider, new CycleHireListFragment_Debug()).Commit();
				return;
			}

			NodeFactory.FetchNodesWithPartUri(this, "node/" + Intent.GetStringExtra("NodeID"), results => RunOnUiThread(() =>
			{
				List<INode> nodes = results.ToList();
				NodeStore.Add(nodes);
				SupportActionBar.Title = nodes[0].Name;
				foreach (INode textBox in nodes.Skip(1).Where(IsToolbarTextBox))
				{
					SupportFragmentManager.BeginTransaction().Add(Resource.Id.layoutToolbarForm, CycleHireTextBoxFragment.newInstance(textBox, activityWidthPx, 100, true)).Commit();
				}
				RefreshSingleList(nodes.Skip(1).Where(n => !IsToolbarTextBox(n)), new List<string>());
			}), ex => RunOnUiThread(() =>
			{
				Toast.MakeText(this, app.Localisation.GetStringWithKey("UnableToContactServer"), ToastLength.Long).Show();
			}));
		}

		static bool IsToolbarTextBox(INode node)
		{
			return node is TextBox && node.Tags.ContainsKey("Style.Cell.AutoCompleteParentID") && node.Tags.ContainsKey("Style.Cell.PostbackUri");
		}

		/// <summary>
		/// The list keeps the tiles whose node ID is in keepIDs, then shows a tile for each node and the
		/// space row below them. Runs on the UI thread whichever thread calls it.
		/// </summary>
		public void RefreshSingleList(IEnumerable<INode> nodes, List<string> keepIDs)
		{
			RunOnUiThread(() =>
			{
				List<CycleHireBaseFragment> kept = sliderFragments.Where(f => f.node != null && keepIDs.Contains(f.node.ID)).ToList();
				List<CycleHireBaseFragment> added = nodes.Select(TileFor).Append(CycleHireSpaceFragment.newInstance()).ToList();
				Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
				sliderFragments.Except(kept).ToList().ForEach(fragment => transaction.Remove(fragment));
				added.ForEach(fragment => transaction.Add(Resource.Id.layoutSlider, fragment));
				transaction.Commit();
				sliderFragments = kept.Concat(added).ToList();
			});
		}

		CycleHireBaseFragment TileFor(INode node)
		{
			if (node is Node.Media.Image)
			{
				return CycleHireImageFragment.newInstance(node, activityWidthPx, 100);
			}
			if (node is TextBox)
			{
				return CycleHireTextBoxFragment.newInstance(node, activityWidthPx, 100);
			}
			return CycleHireNodeFragment.newInstance(node, activityWidthPx, 100);
		}

		/// <summary>
		/// Opens the context panel on the node: its name and its children's names, fetched from the
		/// server, in a flow layout.
		/// </summary>
		public void ShowContextView(INode node)
		{
			selectedNode = node;
			NodeFactory.FetchNodesWithPartUri(this, "node/" + node.ID, results => RunOnUiThread(() =>
			{
				NodeStore.Add(results);
				tvContextViewName.Text = node.Name;
				layoutContextViewFlow.RemoveAllViews();
				CycleHireFlowLayout flowLayout = new CycleHireFlowLayout(this);
				results.Skip(1).ToList().ForEach(child => flowLayout.AddView(new TextView(this) { Text = child.Name }));
				layoutContextViewFlow.AddView(flowLayout);
				// Opened after the layout pass, so the panel knows its content's height.
				contextViewLayout.Post(contextViewLayout.AnimateOpenContextView);
			}), ex => Utilities.ConsoleLog(ex.Message));
		}

		public void ShowNavigateButton()
		{
			btnNavigate.Visibility = Android.Views.ViewStates.Visible;
		}

		public void CloseSlider()
		{
			layoutSlider.Visibility = Android.Views.ViewStates.Gone;
		}

		public void ResetContextView()
		{
			tvContextViewName.Text = string.Empty;
			layoutContextViewFlow.RemoveAllViews();
			btnNavigate.Visibility = Android.Views.ViewStates.Invisible;
			layoutSlider.Visibility = Android.Views.ViewStates.Visible;
		}

		public Node.NodeStore NodeStore => app.NodeStore;
		public IDictionary<string, Bitmap> BitmapCache => _dictBitmapCache;

		//  ICoreActivity Interface overrides
		public bool activityCreated { get; set; }
		public string activityRefTrackingID { get; set; }
		public bool activityIsPaused { get; set; }
		public void ShowDialog(string title, string msg, bool finish = true) { return; }
		public void ShowToast(string msg) { return; }
		public void ShowProgress(string Message) { return; }
		public void ShowProgress(string Message, bool IsCancelable) { return; }
		public void ShowProgress(string Message, string Title) { return; }
		public void ShowProgress(string Message, string Title, bool IsCancelable) { return; }
		public void HideProgress() { return; }
		public void FinishActivity() { return; }
		public void SessionReset() { return; }
		public void SessionResetVouchers() { return; }
		public void ShowBlockingDialog(string msg) { return; }
		public void HideBlockingDialog() { return; }
		public void ShowBlockWarningDialog(string msg) { return; }
		public void RefreshView() { return; }

		public void GetMetrics()
		{
			activityDensity = Resources.DisplayMetrics.Density;
			activityHeightPx = Resources.DisplayMetrics.HeightPixels;
			activityWidthPx = Resources.DisplayMetrics.WidthPixels;
			activityHeightDp = activityHeightPx / activityDensity;
			activityWidthDp = activityWidthPx / activityDensity;
		}
	}
}
