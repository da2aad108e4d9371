/*
 * Shared helpers for the Elzab plugin. One helper turns the `BaudRate` enum into choice values for
 * a settings list. The other pulls the payload field out of a raw reply that the device splits
 * with control characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegister;

namespace Brarovo.Front.Api.ElzabCashRegister.Helpers
{
	internal class PluginDefaultHelpers
	{
		#region Default handle operations

		/// <summary>Return all baud rates as a list.</summary>
		internal static List<DeviceCustomEnumSettingValue> GetBaudrates()
		{
			var baudRates = new List<DeviceCustomEnumSettingValue>();

			// The `foreach` unboxes each enum value to `int`, which works only while `BaudRate`'s
			// underlying type is `int`.
			var arr = System.Enum.GetValues(typeof(BaudRate));

			foreach (int value in arr)
			{
				var name = System.Enum.GetName(typeof(BaudRate), value);
				// `Name` holds the numeric rate and `Label` drops the first three characters of
				// the member name, so a name like `XYZ9600` with value 9600 gives `Label` "9600".
				// A member name shorter than three characters throws
				// `ArgumentOutOfRangeException`.
				baudRates.Add(new DeviceCustomEnumSettingValue { Label = name.Substring(3), Name = value.ToString() });
			}

			return baudRates;
		}

		#endregion

		#region Handle raw data from Elzab

		/// <summary>Return result as string from STX command.</summary>
		internal static string GetResultSTXCommand(StringBuilder resultCommand)
		{
			return new string((resultCommand
					.ToString()
					.Split(new[] { '\u001D', '\u001E' })
					.ElementAtOrDefault(1)
					?? string.Empty)
				  .SkipWhile(c => char.IsLetter(c))
				  .ToArray());
		}

		#endregion
	}
}
