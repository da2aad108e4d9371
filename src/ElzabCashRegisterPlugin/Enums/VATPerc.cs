/*
 * Rates A to C carry distinct values; D to G share 0.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum VATPerc
	{
		A = 2300,
		B = 800,
		C = 500,
		/// <summary>
		/// Five names equal 0, so formatting the value 0 may yield any of them.
		/// </summary>
		D = 0,
		E = 0,
		F = 0,
		G = 0,
		NOT_IMPLIMENTED = 0
	}
}
