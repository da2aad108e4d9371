/*
 * Declares the native entry points of lib\ElzabDR.dll so managed code can call them through
 * P/Invoke. Each member is a static extern method that uses the stdcall convention and returns an
 * int. No CharSet is given, so string arguments are marshaled with the default ANSI conversion.
 * Parameters marked out receive values written by the native side. StringBuilder parameters act as
 * buffers that the native side fills in place.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.lib
{
    /// <summary>
    /// The class has no fields, so every call goes straight to the native library and any state
    /// kept between calls lives on the native side.
    /// </summary>
    sealed class ElzabDR
    {
        /// <summary>
        /// The library path is relative, so where the DLL is found depends on how the process
        /// resolves relative paths. The DLL is bound on the first call to one of these methods, not
        /// when the class is first referenced, so a missing file surfaces as DllNotFoundException
        /// at that call.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CommunicationInit(int PortNo, int Speed, int Timeout);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int NonFiscalPrintoutEnd();

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int addNonFiscalPrintoutLineSTX(string text, string addText, int textAligment, int generatorType, int textStyle, int addTextStyle);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CommunicationEnd();

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReceiptBegin();

        /// <summary>
        /// The twenty arguments are passed by position in exactly this order, eighteen strings and
        /// two ints. All the issuer and recipient fields share one type, so swapping two of them
        /// still compiles but sends the wrong text.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pInvoiceBeginEx(
            string number,
            string description,
            int copies,
            int signature,
            string issuer1,
            string issuer2,
            string issuer3,
            string issuer4,
            string issuer5,
            string issuer6,
            string issuerAuthorizedPerson,
            string recipient1,
            string recipient2,
            string recipient3,
            string recipient4,
            string recipient5,
            string recipient6,
            string recipientAuthorizedPerson,
            string paymentDeadline,
            string paymentForm);

        /// <summary>
        /// Marshaling is by position, so these parameter names matter only to C# callers that use
        /// named arguments. Price and quantity go across as plain ints.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pReceiptItemEx(int Sprzed, string Nazwa, int Stawka, int Komunikat, int Ilosc, int MP, string Jedn, int Cena);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReceiptEnd(int Disc);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int OpenDrawer(int Number);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReceiptCancel();

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DailyReport(int Unconditionally);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PeriodReport(int Fiscal, int yy1, int mm1, int dd1, int yy2, int mm2, int dd2);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int MonthlyReport(int Fiscal, int Year, int Month);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int NumberReport(int Fiscal, int FirstNumber, int LastNumber);

        /// <summary>
        /// The native side writes the number into Number, and the int return value is separate from
        /// it.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReceiptNumber(out int Number);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DailyReportNumber(out int Number);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PrinterStatusReport();

        /// <summary>
        /// The seven values A to G are passed by value, and only Ile comes back through out.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetVAT(out int Ile, int A, int B, int C, int D, int E, int F, int G);

        /// <summary>
        /// All eight parameters are out, so the caller supplies no input and reads every value
        /// after the call.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadVAT(out int Ile, out int A, out int B, out int C, out int D, out int E, out int F, out int G);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pFillPayment(int Number, string Name, int Total, int Rest);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pFillLines(int Number, string Line, out int FreeLines);

        /// <summary>
        /// Message must be created with enough capacity before the call, because the marshaler
        /// hands the native side a buffer sized to the StringBuilder's capacity and copies the text
        /// back afterwards.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pErrMessage(int Number, StringBuilder Message);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pReadUniqueNumber(StringBuilder Number);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pReadTotal(StringBuilder Total);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FillPaymentSTX(int paymentNumber, string paymentName, int total, int change, int paymentKind);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PackageItemWithName(int Param, string Nazwa, int Quantity, int Price);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int NonFiscalPrintoutBegin(int number);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PrintLastReceipt();

        /// <summary>
        /// Response follows the same buffer rule: allocate its capacity before the call, or a
        /// longer reply cannot be returned in full.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ElzabSTXCommand(string Command, StringBuilder Response);

        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PercentDiscountOrSurcharge(int Discount, int Percent);

        /// <summary>
        /// This declaration accepts any string. The digit-only and ten-character checks live in
        /// NipManager.IsNipValid, not here.
        /// </summary>
        [DllImport(@"lib\ElzabDR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int pReceiptPurchaserNIP(string NIP);
    }
}
