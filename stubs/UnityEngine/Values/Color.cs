// Stand-in for UnityEngine.Color (Unity engine): plain value type with Unity's formulas.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1f;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
		{
			if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
				RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
			else if (rgbColor.g > rgbColor.r)
				RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
			else
				RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
		}

		static void RGBToHSVHelper(float offset, float dominant, float c1, float c2, out float H, out float S, out float V)
		{
			V = dominant;
			if (V == 0f)
			{
				S = 0f;
				H = 0f;
				return;
			}
			float diff = V - Math.Min(c1, c2);
			if (diff != 0f)
			{
				S = diff / V;
				H = offset + (c1 - c2) / diff;
			}
			else
			{
				S = 0f;
				H = offset + (c1 - c2);
			}
			H /= 6f;
			if (H < 0f)
				H += 1f;
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			Color c = white;
			if (S == 0f)
			{
				c.r = c.g = c.b = V;
				return c;
			}
			if (V == 0f)
			{
				c.r = c.g = c.b = 0f;
				return c;
			}
			c.r = c.g = c.b = 0f;
			float h6 = H * 6f;
			int sector = (int)Math.Floor(h6);
			float t = h6 - sector;
			float v1 = V * (1f - S);
			float v2 = V * (1f - S * t);
			float v3 = V * (1f - S * (1f - t));
			switch (sector)
			{
				case -1: c.r = V; c.g = v1; c.b = v2; break;
				case 0: c.r = V; c.g = v3; c.b = v1; break;
				case 1: c.r = v2; c.g = V; c.b = v1; break;
				case 2: c.r = v1; c.g = V; c.b = v3; break;
				case 3: c.r = v1; c.g = v2; c.b = V; break;
				case 4: c.r = v3; c.g = v1; c.b = V; break;
				case 5: c.r = V; c.g = v1; c.b = v2; break;
				case 6: c.r = V; c.g = v3; c.b = v1; break;
			}
			return c;
		}

		public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
		public override bool Equals(object other) { return other is Color c && Equals(c); }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}
}
