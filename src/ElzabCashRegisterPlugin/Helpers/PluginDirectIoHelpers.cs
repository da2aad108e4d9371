/*
 * Runs direct fiscal-printer operations (duplicate receipt, status report and period report),
 * passing each as a delegate to ElzabCashRegister.FiscalCommand. The period report first collects
 * its report type and date range from a dialog shown on a separate thread.
 */
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    internal sealed class PluginDirectIoHelpers
    {
        internal static void PrintDuplicateReceipt()
        {
            ElzabCashRegisterPlugin.ElzabCashRegister.FiscalCommand(() => ElzabDR.PrintLastReceipt());
        }

        internal static void PrintDiagnosticInformation()
        {
            ElzabCashRegisterPlugin.ElzabCashRegister.FiscalCommand(() => ElzabDR.PrinterStatusReport());
        }

        internal static void PrintPeriodReport()
        {
            PluginStartWindowHelpers.StartWindow();

            // Blocks the caller until the dialog's thread ends, which happens after the window
            // closes, so the result read next is final.
            PluginStartWindowHelpers.ThreadJoin();

            var dataForReport = PluginStartWindowHelpers.GetResult();

            // When the dialog gives no result, nothing is printed and the operation ends with an
            // exception.
            if (dataForReport == null)
            {
                throw new PaymentActionFailedException(Resource.CommandUnSuccessfulString ?? "", false);
            }

            // Item1 is the report type chosen in the dialog; Item2 and Item3 are the start and end
            // dates, the years given by their last two digits.
            ElzabCashRegisterPlugin.ElzabCashRegister.FiscalCommand(() => ElzabDR.PeriodReport(dataForReport.Item1 /* reportType */,
               dataForReport.Item2.Year % 100,
               dataForReport.Item2.Month,
               dataForReport.Item2.Day,
               dataForReport.Item3.Year % 100,
               dataForReport.Item3.Month,
               dataForReport.Item3.Day));
        }
    }
}
