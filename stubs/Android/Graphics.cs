// Stand-in for Mono.Android's Android.Graphics, Android.Graphics.Drawables and Android.Text: colours,
// bitmaps decoded from PNG headers (size only), drawables, typefaces from assets, spans and input types.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint argb;
		public Color(uint argb) { this.argb = argb; }

		public static Color White => new Color(0xFFFFFFFF);
		public static Color Black => new Color(0xFF000000);
		public static Color Red => new Color(0xFFFF0000);
		public static Color LightGray => new Color(0xFFCCCCCC);

		public static Color Argb(int a, int r, int g, int b) => new Color((uint)(a << 24 | r << 16 | g << 8 | b));

		// #RRGGBB or #AARRGGBB, as Android's parseColor takes them.
		public static Color ParseColor(string colorString)
		{
			// Android's parseColor also accepts colour names such as red; this stub throws for
			// anything not starting with #.
			if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9)
				|| !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, null, out uint value))
				throw new ArgumentException("Unknown color: " + colorString);
			return new Color(colorString.Length == 7 ? value | 0xFF000000 : value);
		}

		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class ColorFilter : Java.Lang.Object { }

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { SrcAtop, SrcIn }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public class Typeface : Java.Lang.Object
	{
		public string Name { get; private set; }

		public static Typeface CreateFromAsset(AssetManager assets, string path)
		{
			assets.Open(path).Dispose();
			return new Typeface { Name = path };
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap { Width = dstWidth, Height = dstHeight };

		internal static Bitmap FromPng(byte[] data)
		{
			// The PNG signature, then the IHDR chunk whose first two big-endian ints are the size.
			if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return null;
			int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
			return new Bitmap { Width = Int(16), Height = Int(20) };
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeStream(Stream stream)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			return Bitmap.FromPng(copy.ToArray());
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public Color? ColorFilter { get; private set; }
		/// <summary>
		/// Bounds are not kept in this stub, unlike Android's Drawable.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom) { }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
		/// <summary>
		/// Any ColorFilter object clears the recorded tint here, where Android applies that filter.
		/// </summary>
		public void SetColorFilter(ColorFilter filter) => ColorFilter = null;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap.Width;
		public override int IntrinsicHeight => Bitmap.Height;
	}
}

namespace Android.Graphics.Drawables.Shapes { class Shape { } }

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1, ClassNumber = 2, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80,
		TextFlagCapCharacters = 0x1000, TextFlagNoSuggestions = 0x80000
	}

	public enum SpanTypes { ExclusiveExclusive = 33 }

	public class AfterTextChangedEventArgs : EventArgs { }

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string text;
		public SpannableString(string text) { this.text = text; }
		/// <summary>
		/// The span is dropped in this stub; ToString gives only the plain text.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
		public override string ToString() => text;
	}
}

namespace Android.Text.Style
{
	public enum SpanAlign { Bottom = 0, Baseline = 1 }

	public class ImageSpan : Java.Lang.Object
	{
		public ImageSpan(Drawable drawable, SpanAlign verticalAlignment) { }
	}
}

namespace Android.Text.Method
{
	public interface ITransformationMethod { }

	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
		public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
	}
}
