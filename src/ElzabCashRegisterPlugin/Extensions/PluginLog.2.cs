using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#nullable enable

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    /// <summary>
    /// Extension methods over ILog that prefix every line with file name, line number and caller,
    /// filled in by the compiler through the caller-info attributes.
    /// </summary>
    internal static class PluginLog
    {
        /// <summary>
        /// Reference loops are skipped instead of throwing, so object graphs with back references
        /// still log; enums are written by name and output stays on one line.
        /// </summary>
        private static readonly JsonSerializerSettings
            ForSending = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None,
                Converters = {new StringEnumConverter()}
            };

        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        /// <summary>
        /// Callers should pass only text and data; supplying the caller-info arguments explicitly
        /// replaces the values the compiler would insert.
        /// </summary>
        public static void StartMethod(
            this ILog log,
            string text = "", object? data = null, bool ignorePassword = false,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // Produces e.g. "(File: Printer.cs, line 42), Function:: Print :: Start:: text: "
            // followed by the data type and its JSON when data is given.
            log.Info(BaseMessage(functionName, lineNumber, filename) + " :: " +
                     Message(StartFunction, text, data, ignorePassword));
        }

        public static void FinishMethod(
            this ILog log,
            string text = "", object? data = null, bool ignorePassword = false,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            log.Info(BaseMessage(functionName, lineNumber, filename) + " :: " +
                     Message(FinishFunction, text, data, ignorePassword));
        }

        public static void DebugInfo(
            this ILog log,
            string text = "", object? data = null,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // With null data the line ends with a bare colon, since Serialize returns an empty
            // string.
            log.Info(BaseMessage(functionName, lineNumber, filename) + " :: " + text + ":" +
                     Serialize(data));
        }

        public static void DebugWarn(
            this ILog log,
            string text = "", object? data = null,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            log.Warn(BaseMessage(functionName, lineNumber, filename) + " :: " + text + ":" +
                     Serialize(data));
        }

        public static void DebugError(
            this ILog log,
            string text, Exception? ex,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // Every exception access is null-conditional, so a null exception still logs the text
            // with empty message and stack trace parts.
            log.Error(BaseMessage(functionName, lineNumber, filename) + " :: " +
                      text + ": ERROR: " + ex?.Message + Environment.NewLine +
                      ex?.InnerException?.Message + Environment.NewLine + " StackTrace: " +
                      ex?.StackTrace);
        }

        /// <summary>
        /// Overload without text; with both overloads taking a first argument, a single string
        /// argument binds to the (string, object) overload below, not this one.
        /// </summary>
        public static void DebugError(
            this ILog log,
            Exception? ex,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            log.Error(BaseMessage(functionName, lineNumber, filename) + " :: " +
                      "ERROR: " + ex?.Message + Environment.NewLine +
                      ex?.InnerException?.Message + Environment.NewLine + " StackTrace: " +
                      ex?.StackTrace);
        }

        public static void DebugError(
            this ILog log,
            string errorText = "", object? data = null,
            [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // The error text appears twice, before and after "ERROR:".
            log.Error(BaseMessage(functionName, lineNumber, filename) + " :: " +
                      errorText + ": ERROR: " + errorText + ":" + Serialize(data));
        }

        /// <summary>
        /// The ignorePassword flag is accepted but does not change the output.
        /// </summary>
        private static string Serialize(object? data, bool ignorePassword = false)
        {
            if (data == null)
            {
                return string.Empty;
            }

            // JSON starts on a new line so the header stays readable on its own.
            return "\n" + JsonConvert.SerializeObject(data, ForSending);
        }

        private static void LogMessage(string baseMessage, string content, Action<string>? logMethod)
        {
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Only the file name is kept, dropping the build machine's directory path.
            return $"(File: {System.IO.Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        private static string Message(string function, string text, object? data,
            bool ignorePassword = false)
        {
            var data_content = string.Empty;
            if (data != null)
            {
                data_content = $"{data.GetType()} is:{Serialize(data, ignorePassword)}";
            }

            return $"{function}:: {text}: {data_content}";
        }
    }
}
