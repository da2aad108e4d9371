/*
 * Names ten payment methods, each with a fixed integer code from 1 to 10.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.ElzabCashRegisterTypes
{
    /// <summary>
    /// A default-initialized value is 0, which matches none of these members.
    /// </summary>
    internal enum PaymentMode
    {
        Cash = 1,
        Carta = 2,
        Voucher = 3,
        Credit = 4,
        Transfer = 5,
        Account = 6,
        Foreign = 7,
        Cheque = 8,
        Mobile = 9,
        Token = 10
    }
}
