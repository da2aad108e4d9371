/*
 * Four container packaging operations with implicit values from 0 to 3.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum ContainerPackaging
	{
		Sell,
		Returns,
		CancelSelling,
		CancelReturning
	}
}
