/*
 * Builds the baud-rate choices for a device setting from the BaudRate enum, and extracts the
 * payload field from a device reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    class PluginDefaultHelpers
    {
        internal static List<DeviceCustomEnumSettingValue> GetBaudrates()
        {
            List<DeviceCustomEnumSettingValue> baudrates = new List<DeviceCustomEnumSettingValue>();

            foreach (var item in Enum.GetValues(typeof(BaudRate)))
            {
                var baudrate = Enum.GetName(typeof(BaudRate), item);

                baudrates.Add(new DeviceCustomEnumSettingValue()
                {
                    Label = baudrate.Substring(3),
                    Name = ((int)item).ToString()
                });
            }

            return baudrates;
        }

        internal static string GetResultSTXCommand(System.Text.StringBuilder resultCommand)
        {
            // Splits on the GS and RS control characters, takes the second field and strips its
            // leading letters: "AB<GS>XY123<RS>rest" gives "123". A reply with no separator gives
            // an empty string.
            return new string((resultCommand.ToString().Split('\u001D', '\u001E').ElementAtOrDefault(1) ?? string.Empty).SkipWhile(c => char.IsLetter(c)).ToArray());
        }
    }
}
