using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Core.Caching
{
	/// <summary>
	/// Typefaces made from font files in the assets, once per file name. A file that can't be loaded
	/// gives null.
	/// </summary>
	public class TypeFaceCache
	{
		readonly Dictionary<string, Typeface> typefaces = new Dictionary<string, Typeface>();

		public Typeface GetTypeFace(Context context, string fileName)
		{
			lock (typefaces)
			{
				if (!typefaces.TryGetValue(fileName, out Typeface typeface))
				{
					try
					{
						typeface = Typeface.CreateFromAsset(context.Assets, fileName);
					}
					catch
					{
						typeface = null;
					}
					typefaces[fileName] = typeface;
				}
				return typeface;
			}
		}
	}
}
