/*
 * Shared constants: the plugin name (used as factory code, description and message source), a
 * 30-second message timeout and a 7-day trial period.
 */
using System;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project
{
    internal class GlobalConst
    {
        internal const string ConfigAttribute = "NullableAttribute";

        internal static readonly TimeSpan TimeOutMessage = new TimeSpan(0, 0, 30);

        internal static readonly string NamePlugin = "Elzab Cash Register Driver";

        internal static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(7);
    }
}
