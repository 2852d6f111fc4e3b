// Stand-in for UnityEngine.Random (Unity engine): a System.Random underneath.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rnd = new System.Random();

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
				return minInclusive;
			return rnd.Next(minInclusive, maxExclusive);
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			// Never yields maxInclusive: NextDouble stays below 1.
			return minInclusive + (float)rnd.NextDouble() * (maxInclusive - minInclusive);
		}
	}
}
