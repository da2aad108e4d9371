/*
 * Provides logging helpers that write debug output through ILog.Info only while the static
 * DebugMode flag is set. It also has a helper that pulls a name out of angle brackets.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    internal static class PluginHelpers
    {
        internal static bool DebugMode = true;

        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        /// <summary>
        /// Serializes data to JSON, skipping reference loops instead of failing on them. The output
        /// is prefixed with the calling member's name, source file name and line number, which the
        /// caller-info attributes fill in.
        /// </summary>
        internal static void Debug(this ILog log, object data, [CallerMemberName] string ClassName = "", [CallerLineNumber] long LineNumber = 0, [CallerFilePath] string filename = "")
        {
            var stringifyData = JsonConvert.SerializeObject(data, jsonSerializerSettings);

            Debug(log, $"{ClassName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{stringifyData}");
        }

        internal static void Debug(this ILog log, string text)
        {
            if (DebugMode)
            {
                log.Info("(DEBUG) " + text);
            }
        }

        private static string Pattern => @"<(.*?)>";

        /// <summary>
        /// Returns the text inside the first pair of angle brackets: "&lt;Print&gt;b__0" gives
        /// "Print". A string with no bracketed part is returned unchanged.
        /// </summary>
        internal static string GetMethodName(this string funcName)
        {
            string result = funcName;

            Match m = Regex.Match(result, Pattern);

            if (m.Success)
            {
                result = m.Groups[1].Value;
            }

            return result;
        }
    }
}
