/*
 * Subscribes an order to notifications about changes on its edit screen.
 */
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{
	internal interface IOrderEditScreenChanged
	{
		void Subscribe(IOrder order);
	}
}
