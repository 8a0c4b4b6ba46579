// Stand-in for the Android Support v4/v7 and Design libraries: fragments and their manager,
// ViewPager with FragmentPagerAdapter, AppCompatActivity and its action bar, AlertDialog, Toolbar,
// TabLayout and Snackbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Widget { class DrawerLayout { } }
namespace Android.Support.V4.Content { class ContextCompat { } }

namespace Android.Support.V4.App
{
	public class Fragment : Java.Lang.Object
	{
		FragmentManager childFragmentManager;

		public FragmentActivity Activity { get; internal set; }
		public Context Context => Activity;
		public Android.Views.View View { get; internal set; }
		public FragmentManager ChildFragmentManager => childFragmentManager ?? (childFragmentManager = new FragmentManager(Activity, this));
		internal FragmentManager ChildManagerIfAny => childFragmentManager;

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnResume() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnDestroyView() { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity host;
		readonly Fragment parent;
		readonly List<Fragment> fragments = new List<Fragment>();

		internal FragmentManager(FragmentActivity host, Fragment parent) { this.host = host; this.parent = parent; }

		public IList<Fragment> Fragments => fragments.ToList();
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		// Attaches the fragment, creates its view and puts it in the container with that id.
		internal void Add(int containerViewId, Fragment fragment)
		{
			fragments.Add(fragment);
			fragment.Activity = host;
			fragment.OnAttach(host);
			fragment.OnCreate(null);
			// A missing container leaves the view detached in this stub, while Android throws an
			// IllegalArgumentException for a container id it cannot find.
			var container = (parent == null ? host.FindViewById(containerViewId) : parent.View?.FindViewById(containerViewId)) as ViewGroup;
			fragment.View = fragment.OnCreateView(LayoutInflater.From(host), container, null);
			if (fragment.View != null) container?.AddView(fragment.View);
			fragment.OnActivityCreated(null);
			if (host.resumed) Resume(fragment);
		}

		internal void Remove(Fragment fragment)
		{
			fragments.Remove(fragment);
			fragment.View?.Parent?.RemoveView(fragment.View);
			fragment.OnDestroyView();
		}

		static void Resume(Fragment fragment)
		{
			fragment.OnResume();
			fragment.ChildManagerIfAny?.DispatchResume();
		}

		internal void DispatchResume() => fragments.ToList().ForEach(Resume);
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment) { ops.Add(() => manager.Add(containerViewId, fragment)); return this; }
		/// <summary>
		/// The tag is dropped here, so it cannot be looked up later, unlike Android, which keeps it
		/// for FindFragmentByTag.
		/// </summary>
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Add(containerViewId, fragment);
		public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => manager.Remove(fragment)); return this; }

		// As on Android, the transaction runs later on the UI thread's queue.
		public int Commit()
		{
			Device.Post(() => ops.ForEach(op => op()));
			// Always 0 here; Android returns the back stack entry id, or a negative number when
			// the transaction was not added to the back stack.
			return 0;
		}
	}

	public class FragmentActivity : Activity
	{
		FragmentManager supportFragmentManager;
		public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this, null));

		protected virtual void OnResumeFragments() => SupportFragmentManager.DispatchResume();

		internal override void PerformResume()
		{
			base.PerformResume();
			OnResumeFragments();
		}
	}

	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		readonly FragmentManager fragmentManager;
		protected FragmentPagerAdapter(FragmentManager fm) { fragmentManager = fm; }

		public abstract Fragment GetItem(int position);

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			// GetItem runs for every page this stub instantiates, while Android's adapter first
			// looks for a fragment it already made for that position and calls GetItem only when
			// none is found.
			Fragment fragment = GetItem(position);
			fragmentManager.BeginTransaction().Add(container.Id, fragment).Commit();
			return fragment;
		}

		public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue) => ((Fragment)objectValue).View == view;
	}
}

namespace Android.Support.V4.View
{
	public static class MenuItemCompat
	{
		public const int ShowAsActionIfRoom = 1, ShowAsActionCollapseActionView = 8;
		public static void SetShowAsAction(IMenuItem item, int actionEnum) => ((MenuItem)item).ShowAsAction = actionEnum;
	}

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public abstract int Count { get; }
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public virtual int GetItemPosition(Java.Lang.Object objectValue) => PositionUnchanged;
		/// <summary>
		/// Empty here, so the pager is never told of changes; on Android this makes the pager
		/// recheck its pages.
		/// </summary>
		public virtual void NotifyDataSetChanged() { }
		public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue);
	}

	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		int currentItem, offscreenPageLimit = 1;
		readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		IOnPageChangeListener listener;

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// Pages of the previous adapter are only forgotten here, whereas Android's pager destroys
		/// them when the adapter changes.
		/// </summary>
		public PagerAdapter Adapter { get => adapter; set { adapter = value; items.Clear(); Populate(); } }
		public int CurrentItem => currentItem;
		public int OffscreenPageLimit { get => offscreenPageLimit; set { offscreenPageLimit = value; Populate(); } }

		public void SetOnPageChangeListener(IOnPageChangeListener listener) => this.listener = listener;
		public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			// smoothScroll is ignored and no scroll events reach the listeners; Android animates
			// the scroll and also reports OnPageScrolled and OnPageScrollStateChanged.
			item = Math.Max(0, Math.Min(item, adapter.Count - 1));
			bool changed = item != currentItem;
			currentItem = item;
			Populate();
			RequestLayout();
			if (!changed) return;
			listener?.OnPageSelected(item);
			listeners.ForEach(l => l.OnPageSelected(item));
		}

		// Creates the pages within OffscreenPageLimit of the current one.
		void Populate()
		{
			if (adapter == null) return;
			for (int i = Math.Max(0, currentItem - offscreenPageLimit); i <= Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit); i++)
				if (!items.ContainsKey(i)) items[i] = adapter.InstantiateItem(this, i);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
			foreach (var child in Shown)
				child.Measure(MeasureSpec.MakeMeasureSpec(w, MeasureSpec.Exactly), MeasureSpec.MakeMeasureSpec(h, MeasureSpec.Exactly));
			SetMeasuredDimension(w, h);
		}

		// Each page sits one pager width further along; the current one is in view.
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (var child in Shown)
			{
				int position = items.FirstOrDefault(i => adapter.IsViewFromObject(child, i.Value)).Key;
				int x = (position - currentItem) * (right - left);
				child.Layout(x, 0, x + right - left, bottom - top);
			}
		}

		public interface IOnPageChangeListener
		{
			void OnPageScrollStateChanged(int state);
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : LinearLayout
	{
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public string Title { get; set; }
		internal bool ShowTitle = true;

		// A shown title takes an action bar's height, 56 dp.
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			if (ShowTitle && Title != null) SetMeasuredDimension(MeasuredWidth, Math.Max(MeasuredHeight, ResolveSize((int)(56 * Device.Density + 0.5f), heightMeasureSpec)));
		}
	}
}

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		readonly Toolbar toolbar;
		internal ActionBar(Toolbar toolbar) { this.toolbar = toolbar; }
		public string Title { get => toolbar.Title; set => toolbar.Title = value; }
		public void SetDisplayShowTitleEnabled(bool showTitle) => toolbar.ShowTitle = showTitle;
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
		public void SetBackgroundDrawable(Drawable d) => toolbar.Background = d;
	}

	public class AppCompatActivity : FragmentActivity
	{
		public ActionBar SupportActionBar { get; private set; }
		public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
	}

	public class AlertDialog : Dialog
	{
		internal string Title, Message;
		internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

		// A button runs its handler with the dialog as sender, then the dialog closes.
		internal void Click(string text)
		{
			Buttons.First(b => b.Key == text).Value?.Invoke(this, new DialogClickEventArgs());
			Dismiss();
		}

		public override string ToString() => "dialog: " + Title + ": " + Message + string.Concat(Buttons.Select(b => " [" + b.Key + "]"));

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();
			public Builder(Context context) { dialog.Owner = context; }
			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);
			Builder Button(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler)); return this; }
			public AlertDialog Show() { dialog.Show(); return dialog; }
		}
	}
}

namespace Android.Support.Design.Widget
{
	public class TabLayout : LinearLayout
	{
		readonly List<Tab> tabs = new List<Tab>();

		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int TabCount => tabs.Count;
		public Tab GetTabAt(int index) => tabs[index];

		// A tab per page, titled from the adapter; tapping a tab selects its page.
		public void SetupWithViewPager(ViewPager viewPager)
		{
			RemoveAllViews();
			tabs.Clear();
			for (int i = 0; i < viewPager.Adapter.Count; i++)
			{
				int position = i;
				var tab = new Tab(new LinearLayout(Context));
				tab.view.AddView(new TextView(Context) { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() });
				// Only tab-to-page is wired here; Android also selects the tab of the current page
				// and follows page changes.
				tab.view.Click += (s, e) => viewPager.SetCurrentItem(position, true);
				AddView(tab.view);
				tabs.Add(tab);
			}
		}

		public class Tab : Java.Lang.Object
		{
			internal readonly LinearLayout view;
			internal Tab(LinearLayout view) { this.view = view; }

			public Tab SetCustomView(View customView)
			{
				view.RemoveAllViews();
				view.AddView(customView);
				return this;
			}
		}
	}

	public class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		internal string Text, ActionText;
		Action<View> action;
		View view;

		/// <summary>
		/// The duration is ignored, so every snackbar here stays until dismissed or replaced, as
		/// LengthIndefinite does on Android.
		/// </summary>
		public static Snackbar Make(View view, string text, int duration) => new Snackbar { view = view, Text = text };
		public Snackbar SetAction(string text, Action<View> listener) { ActionText = text; action = listener; return this; }
		public bool IsShown => Device.Snackbar == this;
		internal bool OnCurrentActivity => view.Context == Device.Current;
		public void Show() => Device.Snackbar = this;
		public void Dismiss() { if (IsShown) Device.Snackbar = null; }

		internal void Act()
		{
			Dismiss();
			action?.Invoke(view);
		}

		public override string ToString() => "snackbar: " + Text + " [" + ActionText + "]";
	}
}
