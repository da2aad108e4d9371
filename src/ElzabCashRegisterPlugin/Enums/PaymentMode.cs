/*
 * Payment modes numbered 1 to 10, leaving 0 without a member.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum PaymentMode
	{
		Cash = 1,
		Carta,
		Voucher,
		Credit,
		Transfer,
		Account,
		Foreign,
		Cheque,
		Mobile,
		Token
	}
}
