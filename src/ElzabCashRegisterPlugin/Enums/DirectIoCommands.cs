/*
 * Three direct I/O command kinds, valued 0 to 2 by declaration order.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum DirectIoCommands
	{
		PrintLastReceipt,
		PrintDiagnosticInfo,
		PrintReportByDate
	}
}
