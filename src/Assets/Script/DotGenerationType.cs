// How GameDotsBox picks the type of a new dot.
public enum DotGenerationType
{
    LinearRandom,
    NormalizeRandom
}
