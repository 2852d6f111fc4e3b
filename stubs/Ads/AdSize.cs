// Stand-in for GoogleMobileAds.Api.AdSize (AdMob plugin): a banner size in dp, equal by value.
namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize MediumRectangle = new AdSize(300, 250);

		public int Width { get; }
		public int Height { get; }

		public AdSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public override bool Equals(object obj)
		{
			return obj is AdSize other && other.Width == Width && other.Height == Height;
		}

		public override int GetHashCode()
		{
			return Width * 10007 + Height;
		}

		public static bool operator ==(AdSize a, AdSize b)
		{
			return a is null ? b is null : a.Equals(b);
		}

		public static bool operator !=(AdSize a, AdSize b)
		{
			return !(a == b);
		}
	}
}
