// Stand-in for Mono.Android's Android.Widget: text views that measure their text plainly, edit
// texts that raise AfterTextChanged, image views, and the linear and relative layouts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum ToastLength { Short = 0, Long = 1 }

	public enum LayoutRules { RightOf = 1, AlignParentRight = 11, CenterInParent = 13, CenterVertical = 15 }

	public class TextView : View
	{
		string text = "";
		float textSizePx = -1;
		int fixedHeight = -1, lines;
		bool singleLine;

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Text { get => text; set { text = value ?? ""; RequestLayout(); OnTextChanged(); } }
		public string Hint { get; set; }
		public Color? TextColor { get; private set; }
		public Typeface Typeface { get; private set; }
		public InputTypes InputType { get; set; }
		public ITransformationMethod TransformationMethod { get; set; }
		public float TextSize => textSizePx < 0 ? 14 * Resources.DisplayMetrics.Density : textSizePx;

		protected virtual void OnTextChanged() { }

		public void SetTextColor(Color color) => TextColor = color;
		public void SetHintTextColor(Color color) { }
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
		public void SetHeight(int pixels) { fixedHeight = pixels; RequestLayout(); }
		public void SetLines(int lines) { this.lines = lines; RequestLayout(); }
		public void SetSingleLine(bool singleLine) { this.singleLine = singleLine; RequestLayout(); }

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			// Sp is scaled like Dip here, by density alone, while Android also scales Sp by the
			// user's font size setting.
			textSizePx = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.Density;
			RequestLayout();
		}

		// Each character is half the text size wide and each line 1.2 times the text size high.
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int padW = PaddingLeft + PaddingRight;
			int textWidth = (int)Math.Ceiling(Math.Max(Text.Length, (Hint ?? "").Length) * TextSize / 2);
			int width = ResolveSize(textWidth + padW, widthMeasureSpec);
			int lineCount = lines > 0 ? lines : singleLine ? 1 : Math.Max(1, (int)Math.Ceiling(textWidth / (double)Math.Max(1, width - padW)));
			int height = fixedHeight >= 0 ? fixedHeight : lineCount * (int)(TextSize * 1.2f) + PaddingTop + PaddingBottom;
			SetMeasuredDimension(width, ResolveSize(height, heightMeasureSpec));
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Background = new Drawable(); }
		public EditText(Context context, IAttributeSet attrs) : this(context) { }

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		protected override void OnTextChanged() => AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());

		/// <summary>
		/// Both overloads do nothing here; Android moves the cursor and throws for an index outside
		/// the text.
		/// </summary>
		public void SetSelection(int index) { }
		public void SetSelection(int start, int stop) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Bitmap Bitmap { get; private set; }
		public void SetImageBitmap(Bitmap bitmap) { Bitmap = bitmap; RequestLayout(); }
		public void SetScaleType(ScaleType scaleType) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(ResolveSize(Bitmap?.Width ?? 0, widthMeasureSpec), ResolveSize(Bitmap?.Height ?? 0, heightMeasureSpec));
		}

		public sealed class ScaleType : Java.Lang.Object
		{
			public static readonly ScaleType FitCenter = new ScaleType();
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		Orientation orientation;

		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Orientation Orientation { get => orientation; set { orientation = value; RequestLayout(); } }
		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) => Gravity = gravity;
		/// <summary>
		/// This replaces all gravity bits here, while Android changes only the vertical ones and
		/// keeps the horizontal.
		/// </summary>
		public void SetVerticalGravity(GravityFlags gravity) => Gravity = gravity;

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
			=> new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);

		bool Vertical => Orientation == Orientation.Vertical;

		// Children are stacked one after another along the orientation, each given what is left.
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// layout_weight and margins play no part here, unlike in Android's LinearLayout.
			int padW = PaddingLeft + PaddingRight, padH = PaddingTop + PaddingBottom, used = 0, cross = 0;
			foreach (View child in Shown)
			{
				var lp = child.LayoutParameters;
				if (Vertical)
				{
					child.Measure(GetChildMeasureSpec(widthMeasureSpec, padW, lp.Width), GetChildMeasureSpec(heightMeasureSpec, padH + used, lp.Height));
					used += child.MeasuredHeight;
					cross = Math.Max(cross, child.MeasuredWidth);
				}
				else
				{
					child.Measure(GetChildMeasureSpec(widthMeasureSpec, padW + used, lp.Width), GetChildMeasureSpec(heightMeasureSpec, padH, lp.Height));
					used += child.MeasuredWidth;
					cross = Math.Max(cross, child.MeasuredHeight);
				}
			}
			SetMeasuredDimension(ResolveSize((Vertical ? cross : used) + padW, widthMeasureSpec), ResolveSize((Vertical ? used : cross) + padH, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			int pos = Vertical ? PaddingTop : PaddingLeft;
			foreach (View child in Shown)
			{
				if (Vertical)
				{
					child.Layout(PaddingLeft, pos, PaddingLeft + child.MeasuredWidth, pos + child.MeasuredHeight);
					pos += child.MeasuredHeight;
				}
				else
				{
					// Horizontal gravity is ignored here, and vertical layouts ignore Gravity
					// entirely, unlike Android.
					int y = Gravity.HasFlag(GravityFlags.CenterVertical) ? (bottom - top - child.MeasuredHeight) / 2 : PaddingTop;
					child.Layout(pos, y, pos + child.MeasuredWidth, y + child.MeasuredHeight);
					pos += child.MeasuredWidth;
				}
			}
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// Does nothing here, unlike Android, which sets the vertical gravity of the children.
		/// </summary>
		public void SetVerticalGravity(GravityFlags gravity) { }

		static Dictionary<LayoutRules, int> Rules(View child) => (child.LayoutParameters as LayoutParams)?.rules ?? new Dictionary<LayoutRules, int>();

		// A child RightOf a shown sibling starts at that sibling's right edge.
		int Offset(View child) => Rules(child).TryGetValue(LayoutRules.RightOf, out int anchor) ? Shown.FirstOrDefault(c => c != child && c.Id == anchor)?.MeasuredWidth ?? 0 : 0;

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = 0, h = 0;
			foreach (View child in Shown.OrderBy(c => Rules(c).ContainsKey(LayoutRules.RightOf)))
			{
				int offset = Offset(child);
				child.Measure(GetChildMeasureSpec(widthMeasureSpec, PaddingLeft + PaddingRight + offset, child.LayoutParameters.Width),
					GetChildMeasureSpec(heightMeasureSpec, PaddingTop + PaddingBottom, child.LayoutParameters.Height));
				w = Math.Max(w, offset + child.MeasuredWidth);
				h = Math.Max(h, child.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(w + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(h + PaddingTop + PaddingBottom, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (View child in Shown)
			{
				var rules = Rules(child);
				int x = PaddingLeft + Offset(child), y = PaddingTop;
				if (rules.ContainsKey(LayoutRules.AlignParentRight)) x = right - left - PaddingRight - child.MeasuredWidth;
				if (rules.ContainsKey(LayoutRules.CenterInParent)) x = (right - left - child.MeasuredWidth) / 2;
				if (rules.ContainsKey(LayoutRules.CenterInParent) || rules.ContainsKey(LayoutRules.CenterVertical)) y = (bottom - top - child.MeasuredHeight) / 2;
				child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
			}
		}

		public new class LayoutParams : MarginLayoutParams
		{
			internal readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) => rules[verb] = -1;
			public void AddRule(LayoutRules verb, int anchor) => rules[verb] = anchor;
		}
	}

	public class Toast : Java.Lang.Object
	{
		string text;
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
		/// <summary>
		/// Nothing is displayed and the duration is ignored; the text is only recorded.
		/// </summary>
		public void Show() => Device.Record("toast: " + text);
	}
}
