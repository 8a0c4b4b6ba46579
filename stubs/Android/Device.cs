// The stand-in device that hosts the app: one UI thread with a queue, the activity stack and its
// lifecycle, the measure and layout pass, resources and assets, and what the host needs to drive
// it: a screen print, taps, typing, swipes, the options menu and the back key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class Device
	{
		public static int WidthPx = 1080, HeightPx = 1920;
		public static float Density = 2.75f;
		public static string Network = "online";
		public static string DataDir, ResourcesDir, AssetsDir;
		public static Assembly AppAssembly;
		public static Application App { get; private set; }
		public static readonly List<Activity> Activities = new List<Activity>();
		public static Activity Current => Activities.LastOrDefault();

		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		// A dialog shows over the activity it belongs to.
		static List<Dialog> ShownDialogs() { lock (Dialogs) return Dialogs.Where(d => d.Owner == Current).ToList(); }
		internal static Snackbar Snackbar;
		static readonly List<string> events = new List<string>();
		static IMenu openMenu;
		static Dictionary<string, string> values;

		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static Thread uiThread;
		static int pending;
		static volatile bool layoutRequested;

		class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
		}

		// Resets the device with the app in this assembly and its data folder under dataDir.
		public static void Boot(Assembly app, string dataDir)
		{
			AppAssembly = app;
			resourceClass = null;
			DataDir = dataDir;
			ResourcesDir = Path.Combine(AppContext.BaseDirectory, "Resources");
			AssetsDir = Path.Combine(AppContext.BaseDirectory, "Assets");
			Network = "online";
			Run(() => { EndProcess(); events.Clear(); });
		}

		// Ends the app's activities, so that their timers stop, and forgets the app.
		static void EndProcess()
		{
			foreach (Activity activity in Activities.ToList()) Guard(() => { if (activity.resumed) Pause(activity); activity.PerformDestroy(); });
			App = null; Activities.Clear(); Dialogs.Clear(); Snackbar = null; openMenu = null;
		}

		public static void SetPref(string key, string value) => new SharedPreferences().PutString(key, value).Commit();

		public static bool IsUiThread => Thread.CurrentThread == uiThread;

		public static void Post(Action action)
		{
			lock (queue)
			{
				if (uiThread == null)
				{
					uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
					uiThread.Start();
				}
			}
			Interlocked.Increment(ref pending);
			queue.Add(action);
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			foreach (Action action in queue.GetConsumingEnumerable())
			{
				Guard(action);
				for (int pass = 0; layoutRequested && pass < 5; pass++) Guard(LayOut);
				Interlocked.Decrement(ref pending);
			}
		}

		static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Console.Error.WriteLine("UI thread: " + e); }
		}

		public static void RunOnUiThread(Action action)
		{
			if (IsUiThread) action();
			else Post(action);
		}

		// Runs the action on the UI thread and waits until the queue is empty.
		public static T Run<T>(Func<T> func)
		{
			T result = default;
			if (IsUiThread) return func();
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null) throw new TargetInvocationException(error);
			WaitIdle();
			return result;
		}

		public static void Run(Action action) => Run(() => { action(); return 0; });

		public static void WaitIdle()
		{
			for (int i = 0; i < 1000 && Volatile.Read(ref pending) > 0; i++) Thread.Sleep(5);
		}

		// Polls on the UI thread until the condition holds, for up to the timeout.
		public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
		{
			for (int waited = 0; waited < timeoutMs; waited += 20)
			{
				if (Run(condition)) return true;
				Thread.Sleep(20);
			}
			return false;
		}

		internal static void RequestLayout() => layoutRequested = true;

		static void LayOut()
		{
			layoutRequested = false;
			var window = Current?.Window;
			if (window?.Content == null) return;
			window.Content.Measure(View.MeasureSpec.MakeMeasureSpec(WidthPx, View.MeasureSpec.Exactly), View.MeasureSpec.MakeMeasureSpec(HeightPx, View.MeasureSpec.Exactly));
			window.Content.Layout(0, 0, WidthPx, HeightPx);
			window.ViewTreeObserver.DispatchGlobalLayout();
		}

		internal static void Record(string line) { lock (events) events.Add(line); }

		// Activities

		public static void Start(string activityName, Dictionary<string, string> extras)
		{
			var intent = new Intent(null, AppAssembly.GetTypes().First(t => t.Name == activityName && typeof(Activity).IsAssignableFrom(t)));
			foreach (var extra in extras) intent.PutExtra(extra.Key, extra.Value);
			StartActivity(intent);
			WaitIdle();
		}

		// The app's Application subclass, created once per process.
		public static void CreateApp() => Run(() =>
		{
			if (App != null) return;
			App = (Application)Activator.CreateInstance(AppAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
			App.OnCreate();
		});

		internal static void StartActivity(Intent intent) => Post(() => Launch(intent, null));

		static void Launch(Intent intent, Bundle savedState)
		{
			CreateApp();
			Record("started: " + intent);
			if (Current != null && Current.resumed) Pause(Current);
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			Activities.Add(activity);
			activity.PerformCreate(savedState);
			if (savedState != null) activity.PerformRestoreInstanceState(savedState);
			if (!activity.IsFinishing) Resume(activity);
			RequestLayout();
		}

		static void Resume(Activity activity)
		{
			activity.resumed = true;
			activity.PerformResume();
		}

		static void Pause(Activity activity)
		{
			activity.resumed = false;
			activity.PerformPause();
		}

		internal static void Finish(Activity activity)
		{
			activity.IsFinishing = true;
			Post(() =>
			{
				if (!Activities.Contains(activity)) return;
				bool wasCurrent = activity == Current;
				if (activity.resumed) Pause(activity);
				activity.PerformDestroy();
				Activities.Remove(activity);
				Record("finished: " + activity.GetType().Name);
				// Here the finishing activity is destroyed before the one below it resumes; on
				// Android the one below resumes first, and the finishing one is stopped and
				// destroyed afterwards.
				if (wasCurrent && Current != null && !Current.IsFinishing) Resume(Current);
				RequestLayout();
			});
		}

		// The process is killed with the current activity saved, then that activity is restored.
		public static void Restore()
		{
			Run(() =>
			{
				var activity = Current;
				var state = new Bundle();
				activity.PerformSaveInstanceState(state);
				// EndProcess runs OnPause and OnDestroy on each activity, which a killed Android
				// process never does. Only the current activity is relaunched; the rest of the
				// stack is dropped instead of being recreated when navigated back to.
				EndProcess();
				Launch(activity.Intent, state);
			});
		}

		// Resources: ids are the app's Resource class's constants, values come from values/*.xml.

		static Type resourceClass;
		static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		static Type ResourceClass(string kind)
			=> (resourceClass = resourceClass ?? AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.Namespace != "Android")).GetNestedType(kind);

		internal static string ResourceName(string kind, int id) => ResourceClass(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;

		internal static int ResourceId(string kind, string name) => (int)ResourceClass(kind).GetField(name).GetValue(null);

		internal static string Value(string type, string name)
		{
			values = values ?? Directory.GetFiles(Path.Combine(ResourcesDir, "values"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements())
				.ToDictionary(e => e.Name.LocalName + "/" + (string)e.Attribute("name"), e => e.Value);
			return values[type + "/" + name];
		}

		internal static int Dimension(string value)
		{
			if (value == "match_parent" || value == "fill_parent") return -1;
			if (value == "wrap_content") return -2;
			float number = float.Parse(value.TrimEnd('d', 'p', 'x', 's'), System.Globalization.CultureInfo.InvariantCulture);
			// sp is scaled by the same Density as dp, with no font scale, where Android multiplies
			// sp by a scaled density that includes the user's font size setting. Example: 16dp or
			// 16sp gives (int)(16 × 2.75 + 0.5) = 44.
			return value.EndsWith("px") ? (int)number : (int)(number * Density + 0.5f);
		}

		// Looked up once per element name, in every loaded assembly.
		internal static Type ViewType(string name)
		{
			if (!viewTypes.TryGetValue(name, out Type type))
				viewTypes[name] = type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null);
			return type;
		}

		// The screen: visible views as an indented tree, then dialogs, the snackbar, the menu and
		// what happened since the last print.

		static IEnumerable<(View view, int depth)> Visible(View view, int depth, int x, int y, int clipTop, int clipBottom, int clipLeft, int clipRight)
		{
			int left = x + view.Left, top = y + view.Top;
			clipLeft = Math.Max(clipLeft, left); clipTop = Math.Max(clipTop, top);
			clipRight = Math.Min(clipRight, left + view.Width); clipBottom = Math.Min(clipBottom, top + view.Height);
			if (view.Visibility != ViewStates.Visible || clipLeft >= clipRight || clipTop >= clipBottom) yield break;
			yield return (view, depth);
			if (view is ViewGroup group)
				for (int i = 0; i < group.ChildCount; i++)
					foreach (var child in Visible(group.GetChildAt(i), depth + 1, left, top, clipTop, clipBottom, clipLeft, clipRight))
						yield return child;
		}

		static IEnumerable<(View view, int depth)> VisibleViews()
			=> Current?.Window.Content == null ? Enumerable.Empty<(View, int)>() : Visible(Current.Window.Content, 0, 0, 0, 0, HeightPx, 0, WidthPx);

		static string IdName(View view) => view.Id == 0 ? null : ResourceClass("Id").GetFields().FirstOrDefault(f => (int)f.GetValue(null) == view.Id)?.Name;

		static string Describe(View view)
		{
			var sb = new StringBuilder(view.GetType().Name);
			if (IdName(view) != null) sb.Append(" #" + IdName(view));
			if (view is Toolbar toolbar && toolbar.ShowTitle && toolbar.Title != null) sb.Append(" title=\"" + toolbar.Title + "\"");
			if (view is TextView tv)
			{
				sb.Append(" \"" + tv.Text + "\"");
				if (!string.IsNullOrEmpty(tv.Hint)) sb.Append(" hint=\"" + tv.Hint + "\"");
				if (tv.TextColor != null) sb.Append(" fg=" + tv.TextColor);
				if (tv.Typeface != null) sb.Append(" font=" + tv.Typeface.Name);
				if (tv.InputType != 0) sb.Append(" input=" + tv.InputType);
				if (tv.TransformationMethod != null) sb.Append(" password");
				if (!tv.Enabled) sb.Append(" read-only");
			}
			if (view.Background is Graphics.Drawables.ColorDrawable cd) sb.Append(" bg=" + cd.Color);
			if (view.Background?.ColorFilter != null) sb.Append(" tint=" + view.Background.ColorFilter);
			if (view is ImageView iv && iv.Bitmap != null) sb.Append($" image {iv.Bitmap.Width}x{iv.Bitmap.Height}");
			return sb.Append($" [{view.Width}x{view.Height}]").ToString();
		}

		public static string Print() => Run(() =>
		{
			var sb = new StringBuilder();
			if (Current == null) sb.AppendLine("(no activity)");
			else sb.AppendLine("== " + Current.Intent + (Current.themeId != 0 ? " theme=" + ResourceName("Style", Current.themeId) : "")
				+ (Current.Window.Flags.HasFlag(WindowManagerFlags.Secure) ? " secure" : "") + " ==");
			foreach (var (view, depth) in VisibleViews()) sb.AppendLine(new string(' ', depth * 2) + Describe(view));
			ShownDialogs().ForEach(d => sb.AppendLine(d.ToString()));
			if (Snackbar != null && Snackbar.OnCurrentActivity) sb.AppendLine(Snackbar.ToString());
			if (openMenu != null) sb.AppendLine("menu:" + string.Concat(((Menu)openMenu).Items.Where(i => i.IsVisible).Select(i => " [" + i.Title + "]")));
			lock (events) { events.ForEach(e => sb.AppendLine(e)); events.Clear(); }
			return sb.ToString();
		});

		// Input

		static View FindView(string key) => VisibleViews().Select(v => v.view)
			.FirstOrDefault(v => IdName(v) == key || (v is TextView tv && (tv.Text == key || tv.Hint == key)));

		public static bool Tap(string key) => Run(() =>
		{
			if (openMenu != null)
			{
				var item = ((Menu)openMenu).Items.FirstOrDefault(i => i.IsVisible && i.Title == key);
				openMenu = null;
				if (item != null) return Current.OnOptionsItemSelected(item) || true;
			}
			if (key == "up") return Current.OnOptionsItemSelected(new MenuItem { ItemId = Resource.Id.Home }) || true;
			var dialog = ShownDialogs().OfType<AlertDialog>().LastOrDefault();
			if (dialog != null)
			{
				if (dialog.Buttons.All(b => b.Key != key)) return false;
				dialog.Click(key);
				return true;
			}
			if (Snackbar != null && Snackbar.OnCurrentActivity && Snackbar.ActionText == key)
			{
				Snackbar.Act();
				return true;
			}
			for (View view = FindView(key); view != null; view = view.Parent)
				if (view.PerformClick()) return true;
			return false;
		});

		public static bool Type(string key, string text) => Run(() =>
		{
			var target = FindView(key) as EditText;
			if (target == null) return false;
			foreach (var edit in VisibleViews().Select(v => v.view).OfType<EditText>()) edit.HasFocus = edit == target;
			target.Text = text;
			return true;
		});

		// A downward fling: down at the view's centre, up 400 px lower 100 ms later, offered to
		// each view group from the root down.
		public static bool SwipeDown(string key) => Run(() =>
		{
			var view = FindView(key);
			if (view == null) return false;
			var path = new List<ViewGroup>();
			for (var v = view; v != null; v = v.Parent) if (v is ViewGroup g) path.Insert(0, g);
			long now = Environment.TickCount64;
			// Both events carry x at half the screen width and y at 500 then 900, whatever the
			// view's position. Each group gets only OnInterceptTouchEvent, without the dispatch
			// and OnTouchEvent calls that Android's touch delivery would add.
			foreach (var ev in new[] { MotionEvent.Obtain(now, now, MotionEventActions.Down, WidthPx / 2, 500, 0), MotionEvent.Obtain(now, now + 100, MotionEventActions.Up, WidthPx / 2, 900, 0) })
				path.ForEach(g => g.OnInterceptTouchEvent(ev));
			return true;
		});

		public static void Menu() => Run(() =>
		{
			var activity = Current;
			if (activity.menu == null)
			{
				activity.menu = new Menu();
				activity.OnCreateOptionsMenu(activity.menu);
			}
			activity.OnPrepareOptionsMenu(activity.menu);
			openMenu = activity.menu;
		});

		public static void Back() => Run(() =>
		{
			if (openMenu != null) openMenu = null;
			else if (ShownDialogs().LastOrDefault() is Dialog dialog) dialog.Dismiss();
			else Current?.OnBackPressed();
		});
	}
}
