// Stand-in for Mono.Android's Android.Views, Android.Views.Animations and Android.Util: views that hold
// their state and measure and lay out for real, the inflater that reads the app's .axml layouts,
// menus, touch events, gestures and animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;

namespace Android.Util
{
	public interface IAttributeSet { string GetAttributeValue(string name); }

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { Top = 48, Left = 3, CenterVertical = 16, CenterHorizontal = 1, Center = 17 }

	[Flags]
	public enum WindowManagerFlags { Secure = 0x2000 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

	public class View : Java.Lang.Object
	{
		static int nextGeneratedId = 1;
		ViewStates visibility;
		ViewGroup.LayoutParams layoutParameters;

		public View(Context context) { Context = context; }
		/// <summary>
		/// attrs are ignored here; the inflater sets the few attributes it reads after
		/// construction.
		/// </summary>
		public View(Context context, IAttributeSet attrs) : this(context) { }

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public int Id { get; set; }
		public ViewGroup Parent { get; internal set; }
		public bool Enabled { get; set; } = true;
		public bool HasFocus { get; internal set; }
		public Drawable Background { get; set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public ViewTreeObserver ViewTreeObserver => (Context as Activity)?.Window.ViewTreeObserver ?? new ViewTreeObserver();

		public ViewStates Visibility { get => visibility; set { visibility = value; RequestLayout(); } }
		public ViewGroup.LayoutParams LayoutParameters { get => layoutParameters; set { layoutParameters = value; RequestLayout(); } }

		public event EventHandler Click;

		public bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
			RequestLayout();
		}

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

		public static int GenerateViewId() => nextGeneratedId++;

		public View FindViewById(int id) => Find(v => v.Id == id);
		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
		internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

		public void RequestLayout() => Device.RequestLayout();
		/// <summary>
		/// Nothing is drawn in this stub, so this does nothing.
		/// </summary>
		public void Invalidate() { }
		public bool Post(Action action) { Device.Post(action); return true; }
		/// <summary>
		/// The view is not moved here; the animation only raises AnimationEnd after its duration.
		/// </summary>
		public void StartAnimation(Animation animation) => animation.Start();

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(ResolveSize(0, widthMeasureSpec, true), ResolveSize(0, heightMeasureSpec, true));
		}

		protected void SetMeasuredDimension(int width, int height) { MeasuredWidth = width; MeasuredHeight = height; }

		public void Layout(int l, int t, int r, int b)
		{
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		public static class MeasureSpec
		{
			public const int Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30;
			public static int MakeMeasureSpec(int size, int mode) => (size & 0x3FFFFFFF) | mode;
			public static int GetMode(int spec) => spec & ~0x3FFFFFFF;
			public static int GetSize(int spec) => spec & 0x3FFFFFFF;
		}

		public static int ResolveSize(int size, int measureSpec) => ResolveSize(size, measureSpec, false);

		// View's default size takes all of an AT_MOST spec; ResolveSize takes no more than it needs.
		static int ResolveSize(int size, int spec, bool fill)
		{
			int mode = MeasureSpec.GetMode(spec), specSize = MeasureSpec.GetSize(spec);
			if (mode == MeasureSpec.Exactly) return specSize;
			if (mode == MeasureSpec.AtMost) return fill ? specSize : Math.Min(size, specSize);
			return size;
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => children[index];

		public void AddView(View child) => AddView(child, -1);

		public void AddView(View child, int index)
		{
			// A child that still has a parent is not refused here, unlike Android, which throws
			// IllegalStateException; the child would stay in the old parent's list as well.
			child.LayoutParameters = child.LayoutParameters ?? GenerateDefaultLayoutParams();
			child.Parent = this;
			children.Insert(index < 0 ? children.Count : index, child);
			RequestLayout();
		}

		public void RemoveView(View child)
		{
			children.Remove(child);
			child.Parent = null;
			RequestLayout();
		}

		public void RemoveAllViews()
		{
			foreach (View child in children.ToList()) RemoveView(child);
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		internal override View Find(Func<View, bool> match) => base.Find(match) ?? children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			int mode = MeasureSpec.GetMode(spec), size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			if (childDimension >= 0) return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpec.Exactly);
			if (mode == MeasureSpec.Unspecified) return MeasureSpec.MakeMeasureSpec(0, MeasureSpec.Unspecified);
			return MeasureSpec.MakeMeasureSpec(size, childDimension == LayoutParams.MatchParent ? mode : MeasureSpec.AtMost);
		}

		internal IEnumerable<View> Shown => children.Where(c => c.Visibility != ViewStates.Gone);

		// Stacks the children at the top left, as a FrameLayout does.
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = 0, h = 0;
			foreach (View child in Shown)
			{
				child.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight, child.LayoutParameters.Width),
					GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom, child.LayoutParameters.Height));
				w = Math.Max(w, child.MeasuredWidth);
				h = Math.Max(h, child.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(w + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(h + PaddingTop + PaddingBottom, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (View child in Shown)
				child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin, TopMargin, RightMargin, BottomMargin;
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public event EventHandler GlobalLayout;
		internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
	}

	public class Display : Java.Lang.Object
	{
		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.Density = Device.Density;
			outMetrics.WidthPixels = Device.WidthPx;
			outMetrics.HeightPixels = Device.HeightPx;
		}
	}

	public interface IWindowManager { Display DefaultDisplay { get; } }

	public class Window : Java.Lang.Object, IWindowManager
	{
		public WindowManagerFlags Flags { get; private set; }
		public View Content { get; internal set; }
		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
		public Display DefaultDisplay { get; } = new Display();
		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			// Layouts are read here as source XML from the resources folder at run time, rather
			// than from the compiled resources Android uses.
			string file = System.IO.Path.Combine(Device.ResourcesDir, "layout", Device.ResourceName("Layout", resource) + ".axml");
			View view = Create(XDocument.Load(file).Root, root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		View Create(XElement element, ViewGroup parent)
		{
			string name = element.Name.LocalName;
			Type type = Device.ViewType(name.Contains('.') ? name : "Android.Widget." + name) ?? Device.ViewType("Android.Views." + name);
			var attrs = new AttributeSet(element);
			// Only id, text, orientation, visibility, padding and layout width and height are
			// applied here; Android's views read all their attributes, such as margins, gravity
			// and weights.
			View view = (View)Activator.CreateInstance(type, context, attrs);
			string value;
			if ((value = attrs.GetAttributeValue("id")) != null) view.Id = Device.ResourceId("Id", value.Substring(value.IndexOf('/') + 1));
			if ((value = attrs.GetAttributeValue("text")) != null) ((TextView)view).Text = value;
			if ((value = attrs.GetAttributeValue("orientation")) != null) ((LinearLayout)view).Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			if ((value = attrs.GetAttributeValue("visibility")) != null) view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if ((value = attrs.GetAttributeValue("padding")) != null) { int p = Device.Dimension(value); view.SetPadding(p, p, p, p); }
			if (parent != null)
			{
				int w = Device.Dimension(attrs.GetAttributeValue("layout_width")), h = Device.Dimension(attrs.GetAttributeValue("layout_height"));
				view.LayoutParameters = parent is LinearLayout ? new LinearLayout.LayoutParams(w, h)
					: parent is RelativeLayout ? new RelativeLayout.LayoutParams(w, h) : new ViewGroup.LayoutParams(w, h);
			}
			foreach (XElement child in element.Elements())
				((ViewGroup)view).AddView(Create(child, (ViewGroup)view));
			return view;
		}

		class AttributeSet : IAttributeSet
		{
			readonly XElement element;
			public AttributeSet(XElement element) { this.element = element; }
			public string GetAttributeValue(string name) => (string)element.Attribute(android + name);
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsVisible { get; }
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetVisible(bool visible);
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
	}

	class MenuItem : IMenuItem
	{
		public int ItemId { get; set; }
		public string Title { get; set; }
		public bool IsVisible { get; private set; } = true;
		public int ShowAsAction;
		/// <summary>
		/// The icon is ignored here.
		/// </summary>
		public IMenuItem SetIcon(int iconRes) => this;
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
	}

	class Menu : IMenu
	{
		public readonly List<MenuItem> Items = new List<MenuItem>();
		/// <summary>
		/// groupId and order are ignored here, so items keep the order they were added in, unlike
		/// Android, which sorts them by order.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title };
			Items.Add(item);
			return item;
		}
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
	}

	public class MotionEvent : Java.Lang.Object
	{
		float x, y;
		public MotionEventActions ActionMasked { get; private set; }
		public MotionEventActions Action => ActionMasked;
		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		public float GetX() => x;
		public float GetY() => y;
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
			=> new MotionEvent { DownTime = downTime, EventTime = eventTime, ActionMasked = action, x = x, y = y };
	}

	public class GestureDetector : Java.Lang.Object
	{
		const float MinimumFlingVelocity = 50;
		readonly IOnGestureListener listener;
		MotionEvent down;

		public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

		/// <summary>
		/// Only Down and Up are looked at here, and OnScroll, OnLongPress and OnShowPress are never
		/// called; Android also tracks Move events and touch slop.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.ActionMasked == MotionEventActions.Down)
			{
				down = e;
				return listener.OnDown(e);
			}
			if (e.ActionMasked != MotionEventActions.Up || down == null) return false;
			// Velocity here is the whole displacement over the elapsed time rather than Android's
			// tracked velocity: 30 px right in 200 ms gives 0.2 s and 150 px/s, above 50, so a
			// fling; a zero gap counts as 1 ms.
			float seconds = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
			float vx = (e.GetX() - down.GetX()) / seconds, vy = (e.GetY() - down.GetY()) / seconds;
			if (Math.Abs(vx) > MinimumFlingVelocity || Math.Abs(vy) > MinimumFlingVelocity)
				return listener.OnFling(down, e, vx, vy);
			return listener.OnSingleTapUp(e);
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }
		public bool FillEnabled { get; set; }
		public event EventHandler AnimationEnd;

		// The animation ends after its duration, on the UI thread.
		internal void Start() => Task.Delay((int)Duration).ContinueWith(t => Device.Post(() => AnimationEnd?.Invoke(this, EventArgs.Empty)));
	}

	public class TranslateAnimation : Animation
	{
		/// <summary>
		/// The deltas are ignored here.
		/// </summary>
		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
	}
}
