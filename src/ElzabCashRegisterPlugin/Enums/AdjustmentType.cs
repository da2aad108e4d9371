/*
 * Two adjustment kinds with implicit values: Increase is 0, Discount is 1.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum AdjustmentType
	{
		Increase,
		Discount
	}
}
