/*
 * Builds one-line log entries and passes them to the ILog Info, Warn or Error method. Each entry
 * starts with the caller's file name, line and member name, which the compiler fills in through
 * caller-info attributes. Start and Finish entries add text and optional data labelled with its
 * runtime type. The Debug forms append serialized data, and the error forms add the exception
 * message, the inner exception message and the stack trace. The forms that take a string or
 * exception as receiver pass their caller info on explicitly, so the entry names the original call
 * site.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class PluginLog
    {
        /// <summary>
        /// Shared serializer settings: reference loops are skipped instead of throwing, enums are
        /// written as their names, and the JSON is compact.
        /// </summary>
        private static readonly JsonSerializerSettings ForSending = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.None,
            Converters = { new StringEnumConverter() }
        };

        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        public static void StartMethod(this ILog log, string text = "", object data = null, bool ignorePassword = false, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // ignorePassword travels through Message to Serialize, so only these Start and Finish
            // forms can strip password properties.
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(StartFunction, text, data, ignorePassword), log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null, bool ignorePassword = false, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(FinishFunction, text, data, ignorePassword), log.Info);
        }

        public static void DebugInfo(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // With no data, Serialize returns an empty string and the entry ends in "text:".
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Info);
        }

        public static void DebugWarn(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Warn);
        }

        /// <summary>
        /// With no inner exception, the inner message slot is empty and the entry has an empty line
        /// there.
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), 
                $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}", 
                log.Error);
        }

        public static void DebugError(this ILog log, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        /// <summary>
        /// Data is serialized here without password stripping, because this form has no
        /// ignorePassword parameter.
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{errorText}: ERROR: {errorText}:{Serialize(data)}", log.Error);
        }

        /// <summary>
        /// Forms with the text or the exception as receiver, for calls such as "...".StartMethod(log).
        /// </summary>
        public static void StartMethod(this string text, ILog log, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            // The caller info is passed explicitly. If it were left to the compiler, it would name
            // this method in PluginLog.cs instead of the real caller.
            log.StartMethod(text, null, false, functionName, lineNumber, filename);
        }

        public static void FinishMethod(this string text, ILog log, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            log.FinishMethod(text, null, false, functionName, lineNumber, filename);
        }

        public static void DebugInfo(this string text, ILog log, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            log.DebugInfo(text, null, functionName, lineNumber, filename);
        }

        public static void DebugError(this string text, ILog log, Exception ex, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            log.DebugError(text, ex, functionName, lineNumber, filename);
        }

        /// <summary>
        /// Here the exception is the receiver, and the call forwards to the text-and-exception
        /// error form with the caller's location.
        /// </summary>
        public static void DebugError(this Exception ex, ILog log, string text, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            log.DebugError(text, ex, functionName, lineNumber, filename);
        }

        /// <summary>
        /// Null data gives an empty string. Otherwise the JSON is prefixed with a newline, so it
        /// starts on its own line after the message text.
        /// </summary>
        private static string Serialize(object data, bool ignorePassword = false)
        {
            if (data == null)
            {
                return string.Empty;
            }

            if (!ignorePassword)
                return "\n" + JsonConvert.SerializeObject(data, ForSending);

            // With ignorePassword, every property whose name holds "password" is left out.
            var json = JToken.FromObject(data, JsonSerializer.Create(ForSending));
            (json as JContainer)?.Descendants().OfType<JProperty>()
                .Where(x => x.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0).ToList()
                .ForEach(x => x.Remove());
            // Data that serializes to a primitive is not a JContainer, so nothing is removed. The
            // matches are copied with ToList before removal, so the tree is not changed while it
            // is being walked.
            return "\n" + json.ToString(Formatting.None);
        }

        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            // A null log method means the entry is silently dropped.
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Path.GetFileName keeps only the file name from the compile-time path that
            // CallerFilePath supplies.
            return  $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        private static string Message(string function, string text, object data, bool ignorePassword = false)
        {
            var dataResult = string.Empty;
            if (data != null)
            {
                // GetType gives the full type name, so an integer 5 appears as "System.Int32 is:"
                // followed by a newline and 5.
                dataResult = $"{data.GetType()} is:{Serialize(data, ignorePassword)}";
            }
            return $"{function}:: {text}: {dataResult}";
        }
    }
}
