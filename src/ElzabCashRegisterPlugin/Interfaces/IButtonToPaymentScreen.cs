/*
 * Lets a button be registered, disposed, and toggled through an operation service.
 */
using System;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{
	internal interface IButtonToPaymentScreen
	{
		IDisposable RegisterNipButton();

		void SetDisabled(IOperationService os);

		void SetEnabled(IOperationService os);
	}
}
