/*
 * Keeps a NIP string per order id; validation reports failures through an out error message.
 */
using System;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{
	internal interface INipManager
	{
		void CleanNip(Guid orderId);

		string GetNip(Guid orderId);

		bool HaveNip(Guid orderId);

		bool IsNipValid(string nip, out string error);

		void SetNip(Guid orderId, string nip);
	}
}
