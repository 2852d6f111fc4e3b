using System;

public class IncrementBuildVersion
{
    internal static long BundleToLong()
    {
        //0.8.0.71b
        string ver = StaticField<MainManager>.get.VersionText.text.Replace("DOTSBOX ", string.Empty).Replace("b", string.Empty).Replace(" ", string.Empty).Replace(".", string.Empty);
        return long.Parse(ver);
    }
    internal static string LongToBundle(long ver)
    {
        string v2 = ver.ToString();
        return ver / 1000 + "." + v2[v2.Length - 3] + "." + v2[v2.Length - 2] + "." + v2[v2.Length - 1];
    }
    internal static string LongToSting(long ver)
    {
        string pure = LongToBundle(ver);
        return pure.Remove(pure.IndexOfAll('.')[1], 1) + (ver / 1000 == 0 ? "b" : string.Empty);
    }
}
