/*
 * Two price kinds: Brutto with value 0 and Netto with value 1.
 */
namespace CommonM.Enums
{
    public enum PriceTypeEnum
    {
        Brutto = 0,
        Netto = 1
    }
}
