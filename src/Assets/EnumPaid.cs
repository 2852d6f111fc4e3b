// Store.GetPaid count of a single-state item that was bought.
public enum EnumPaid
{
    Paid = 1
}
