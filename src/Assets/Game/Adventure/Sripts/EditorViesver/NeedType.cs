// What an adventure lock asks for.
public enum NeedType
{
    Star,
    Item,
    Pay
}
