/*
 * Cuts a string to at most 40 characters. Null and shorter strings come back unchanged.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class SubStringExtensions
    {
        private const int MAX_LENGTH_STRING = 40;

        internal static string SubStrMaxLength(this string str)
        {
            return str?.Length > MAX_LENGTH_STRING ? str.Substring(0, MAX_LENGTH_STRING) : str;
        }
    }
}
