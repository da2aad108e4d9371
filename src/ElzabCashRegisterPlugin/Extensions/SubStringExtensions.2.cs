namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class SubStringExtensions
    {
        /// <summary>
        /// Printer text limit in characters.
        /// </summary>
        private const int MAX_LENGHT_STRING = 40;

        internal static string SubStrMaxLength(this string str)
        {
            // Longer strings are cut to the first 40 characters; null and shorter strings come
            // back unchanged.
            return str?.Length > MAX_LENGHT_STRING ? str.Substring(0, MAX_LENGHT_STRING) : str!;
        }
    }
}
