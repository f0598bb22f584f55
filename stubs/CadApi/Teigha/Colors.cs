// Stands in for the CAD system's API (Teigha.Colors): an in-memory stand-in, not the real thing.
// A colour is ByLayer, ByBlock, an index (ACI 1..255) or a true RGB colour.
using System;

namespace Teigha.Colors
{
	public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, None = 200 }

	public sealed class Color
	{
		private readonly short m_iIndex;
		private readonly byte m_r, m_g, m_b;

		private Color(ColorMethod method, short index, byte r, byte g, byte b)
		{
			ColorMethod = method; m_iIndex = index; m_r = r; m_g = g; m_b = b;
		}

		public static Color FromColorIndex(ColorMethod method, short index)
		{
			if (method == ColorMethod.ByLayer || index == 256)
				return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
			if (method == ColorMethod.ByBlock || index == 0)
				return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
			int[] rgb = AciToRgb(index);
			return new Color(ColorMethod.ByAci, index, (byte)rgb[0], (byte)rgb[1], (byte)rgb[2]);
		}

		public static Color FromRgb(byte r, byte g, byte b) => new Color(ColorMethod.ByColor, NearestAci(r, g, b), r, g, b);
		public static Color FromColor(System.Drawing.Color c) => FromRgb(c.R, c.G, c.B);

		public ColorMethod ColorMethod { get; }
		// A true colour reports the nearest index colour.
		public short ColorIndex => m_iIndex;
		public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
		public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
		public bool IsByAci => ColorMethod == ColorMethod.ByAci;
		public bool IsByColor => ColorMethod == ColorMethod.ByColor;
		public byte Red => m_r;
		public byte Green => m_g;
		public byte Blue => m_b;

		public override string ToString()
		{
			if (IsByLayer) return "BYLAYER";
			if (IsByBlock) return "BYBLOCK";
			if (IsByAci) return m_iIndex.ToString();
			return m_r + "," + m_g + "," + m_b;
		}

		// The index palette: 1..9 fixed, 10..249 hue wheel (24 hues, 5 shades, full or half saturation), 250..255 greys.
		private static readonly int[][] s_basic = {
			new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 },
			new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
		private static readonly double[] s_shade = { 1.0, 0.8, 0.6, 0.5, 0.3 };

		internal static int[] AciToRgb(int i)
		{
			if (i >= 1 && i <= 9) return s_basic[i];
			if (i >= 250 && i <= 255) { int gr = 51 + (i - 250) * 204 / 5; return new[] { gr, gr, gr }; }
			if (i < 10 || i > 255) return s_basic[7];
			double h = (i / 10 - 1) * 15.0, v = s_shade[(i % 10) / 2], s = (i % 2 == 0) ? 1.0 : 0.5;
			double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
			double[] rgb = h < 60 ? new[] { c, x, 0 } : h < 120 ? new[] { x, c, 0 } : h < 180 ? new[] { 0, c, x }
				: h < 240 ? new[] { 0, x, c } : h < 300 ? new[] { x, 0, c } : new[] { c, 0, x };
			return new[] { (int)Math.Round((rgb[0] + m) * 255), (int)Math.Round((rgb[1] + m) * 255), (int)Math.Round((rgb[2] + m) * 255) };
		}

		private static short NearestAci(int r, int g, int b)
		{
			short iBest = 7; int iBestDist = int.MaxValue;
			for (short i = 1; i <= 255; i++)
			{
				int[] c = AciToRgb(i);
				int d = (c[0] - r) * (c[0] - r) + (c[1] - g) * (c[1] - g) + (c[2] - b) * (c[2] - b);
				if (d < iBestDist) { iBestDist = d; iBest = i; }
			}
			return iBest;
		}
	}
}
