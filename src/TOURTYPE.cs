// Tournament format.
public enum TOURTYPE
{
    bestof
}
