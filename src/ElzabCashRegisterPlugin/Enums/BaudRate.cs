/*
 * Serial baud rates numbered from 1, so no member equals 0.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums
{
	internal enum BaudRate
	{
		ebr4800 = 1,
		ebr9600,
		ebr19200,
		ebr38400,
		ebr57600,
		ebr115200
	}
}
