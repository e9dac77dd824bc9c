/*
 * Lists payment methods; each Description holds the label returned by
 * EnumExtension.GetDescription.
 */
using System.ComponentModel;

namespace CommonM.Enums
{
    public enum PaymentTypeEnum
    {
        [Description("Gotówka")]
        Cash = 0,
        [Description("Przelew")]
        BankTransfer = 1,
        [Description("Pobranie")]
        CashOnDelivery = 2,
    }
}
