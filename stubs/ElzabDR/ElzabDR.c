/*
 * Stand-in of the Elzab printer's vendor driver library (lib\ElzabDR.dll), which cannot be had here.
 * A virtual fiscal printer with exactly the functions the plug-in calls through lib/ElzabDR.cs.
 * Units follow the callers: money in hundredths, quantities with MP decimal
 * digits, percents in hundredths of a percent. Every printed line goes to the journal file named by
 * ELZABDR_JOURNAL, else ElzabDR-journal.txt in the working folder. Every call answers 0 on success and
 * a non-zero code, explained by pErrMessage, when it is misused.
 * Built by the plug-in's build with gcc into lib/libElzabDR.so; Mono maps the DLL name to it through
 * ElzabCashRegisterPlugin.dll.config.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define API __attribute__((visibility("default")))

enum { E_OK, E_PORT, E_NODOC, E_DOCOPEN, E_BADPORT, E_STX, E_DATE, E_NORECEIPT, E_ARG, E_DOCTYPE };

static const char *messages[] = {
    "OK",
    "Port is not open",
    "No document is open",
    "A document is already open",
    "Port number must not be zero",
    "Unknown STX command",
    "Date out of range",
    "No receipt has been printed yet",
    "Invalid argument",
    "Command not allowed in this document",
};

enum { DOC_NONE, DOC_RECEIPT, DOC_INVOICE, DOC_NONFISCAL };

#define MAX_LINES 200
#define LINE_LENGTH 128
#define FOOTER_LINES 30
#define SERIAL_NUMBER "ELZ-VIRTUAL-01" /* the virtual printer's identity, at most 15 characters */

static int port_open;
static int doc;
static long long doc_value, doc_adjustment, doc_cash, doc_package;
static int doc_footer_lines;
static char doc_lines[MAX_LINES][LINE_LENGTH];
static int doc_line_count;
static char last_receipt[MAX_LINES][LINE_LENGTH];
static int last_receipt_count = -1;
static long long grand_total, daily_total, drawer;
static int receipt_number, daily_receipts, daily_report_number;

static void print_line(const char *format, ...)
{
    char line[LINE_LENGTH];
    va_list args;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);

    const char *path = getenv("ELZABDR_JOURNAL");
    FILE *journal = fopen(path && *path ? path : "ElzabDR-journal.txt", "a");
    if (journal) {
        fprintf(journal, "%s\n", line);
        fclose(journal);
    }
    if ((doc == DOC_RECEIPT || doc == DOC_INVOICE) && doc_line_count < MAX_LINES)
        strcpy(doc_lines[doc_line_count++], line);
}

/* Hundredths as text, "12.34", with the given decimal separator. */
static const char *money(long long value, char separator, char *buffer)
{
    long long absolute = value < 0 ? -value : value;
    sprintf(buffer, "%s%lld%c%02lld", value < 0 ? "-" : "", absolute / 100, separator, absolute % 100);
    return buffer;
}

static int need_fiscal_document(void)
{
    if (!port_open) return E_PORT;
    if (doc == DOC_NONE) return E_NODOC;
    return doc == DOC_NONFISCAL ? E_DOCTYPE : E_OK;
}

static int need_no_document(void)
{
    if (!port_open) return E_PORT;
    return doc != DOC_NONE ? E_DOCOPEN : E_OK;
}

static void open_document(int type, const char *title)
{
    doc = type;
    doc_value = doc_adjustment = doc_cash = doc_package = 0;
    doc_footer_lines = doc_line_count = 0;
    print_line("----- %s -----", title);
}

/* Over TCP/IP, PortNo is the address as one integer, its first octet highest, and may be negative. */
API int CommunicationInit(int PortNo, int Speed, int Timeout)
{
    (void)Speed; (void)Timeout;
    if (PortNo == 0) return E_BADPORT;
    port_open = 1;
    return E_OK;
}

API int CommunicationEnd(void)
{
    port_open = 0;
    return E_OK;
}

API int pErrMessage(int Number, char *Message)
{
    snprintf(Message, 200, "%s", Number >= 0 && Number < (int)(sizeof messages / sizeof *messages) ? messages[Number] : "Unknown error");
    return E_OK;
}

API int ReceiptBegin(void)
{
    int error = need_no_document();
    if (error) return error;
    open_document(DOC_RECEIPT, "PARAGON FISKALNY");
    return E_OK;
}

static void print_field(const char *label, const char *value)
{
    if (value && *value) print_line("%s: %s", label, value);
}

API int pInvoiceBeginEx(const char *number, const char *description, int copies, int signature,
    const char *issuer1, const char *issuer2, const char *issuer3, const char *issuer4, const char *issuer5,
    const char *issuer6, const char *issuerAuthorizedPerson, const char *recipient1, const char *recipient2,
    const char *recipient3, const char *recipient4, const char *recipient5, const char *recipient6,
    const char *recipientAuthorizedPerson, const char *paymentDeadline, const char *paymentForm)
{
    int error = need_no_document();
    if (error) return error;
    if (copies < 0) return E_ARG;
    open_document(DOC_INVOICE, "FAKTURA");
    print_field("Numer", number);
    print_field("Opis", description);
    print_line("Kopie: %d, podpis: %d", copies, signature);
    const char *issuers[] = { issuer1, issuer2, issuer3, issuer4, issuer5, issuer6 };
    const char *recipients[] = { recipient1, recipient2, recipient3, recipient4, recipient5, recipient6 };
    for (int i = 0; i < 6; i++) print_field("Wystawca", issuers[i]);
    print_field("Wystawil", issuerAuthorizedPerson);
    for (int i = 0; i < 6; i++) print_field("Nabywca", recipients[i]);
    print_field("Odebral", recipientAuthorizedPerson);
    print_field("Termin", paymentDeadline);
    print_field("Forma platnosci", paymentForm);
    return E_OK;
}

/* Sprzed 1 sells; Stawka 1-7 is the VAT letter A-G; Ilosc has MP decimal digits; Cena in hundredths. */
API int pReceiptItemEx(int Sprzed, const char *Nazwa, int Stawka, int Komunikat, int Ilosc, int MP, const char *Jedn, int Cena)
{
    (void)Komunikat;
    int error = need_fiscal_document();
    if (error) return error;
    if (Sprzed != 1 || Stawka < 1 || Stawka > 7 || Ilosc <= 0 || MP < 0 || MP > 3 || Cena < 0) return E_ARG;

    long long scale = 1;
    for (int i = 0; i < MP; i++) scale *= 10;
    long long value = ((long long)Cena * Ilosc + scale / 2) / scale;
    doc_value += value;

    char price[32], total[32];
    print_line("%s %lld.%0*lld %s x %s = %s %c", Nazwa, Ilosc / scale, MP, Ilosc % scale, Jedn,
        money(Cena, '.', price), money(value, '.', total), 'A' + Stawka - 1);
    return E_OK;
}

/* Discount 0 is a surcharge, 1 a discount; Percent in hundredths of a percent of the items' value. */
API int PercentDiscountOrSurcharge(int Discount, int Percent)
{
    int error = need_fiscal_document();
    if (error) return error;
    if (Discount < 0 || Discount > 1 || Percent < 0 || (Discount == 1 && Percent > 10000)) return E_ARG;

    long long amount = (doc_value * Percent + 5000) / 10000;
    doc_adjustment += Discount ? -amount : amount;

    char text[32];
    print_line("%s %d.%02d%% %s", Discount ? "RABAT" : "NARZUT", Percent / 100, Percent % 100, money(Discount ? -amount : amount, '.', text));
    return E_OK;
}

static int fill_payment(int number, const char *name, int total, int change)
{
    int error = need_fiscal_document();
    if (error) return error;
    if (total < 0 || change < 0) return E_ARG;
    if (number == 1) doc_cash += (long long)total - change; /* payment form 1 is cash */

    char text[32];
    print_line("%s %s", name, money(total, '.', text));
    return E_OK;
}

API int pFillPayment(int Number, const char *Name, int Total, int Rest)
{
    return fill_payment(Number, Name, Total, Rest);
}

API int FillPaymentSTX(int paymentNumber, const char *paymentName, int total, int change, int paymentKind)
{
    (void)paymentKind;
    return fill_payment(paymentNumber, paymentName, total, change);
}

API int pFillLines(int Number, const char *Line, int *FreeLines)
{
    (void)Number;
    int error = need_fiscal_document();
    if (error) return error;
    print_line("%s", Line);
    doc_footer_lines++;
    *FreeLines = doc_footer_lines < FOOTER_LINES ? FOOTER_LINES - doc_footer_lines : 0;
    return E_OK;
}

API int pReceiptPurchaserNIP(const char *NIP)
{
    int error = need_fiscal_document();
    if (error) return error;
    print_line("NIP nabywcy: %s", NIP);
    return E_OK;
}

/* Param 0 takes a deposit in, 1 pays it back, 2 cancels a taken deposit, 3 cancels a paid-back one. */
API int PackageItemWithName(int Param, const char *Nazwa, int Quantity, int Price)
{
    static const char *titles[] = { "KAUCJA POBRANA", "KAUCJA ZWROCONA", "ANULOWANIE POBRANIA", "ANULOWANIE ZWROTU" };
    int error = need_fiscal_document();
    if (error) return error;
    if (Param < 0 || Param > 3 || Quantity <= 0 || Price < 0) return E_ARG;

    long long amount = (long long)Quantity * Price;
    doc_package += Param == 0 || Param == 3 ? amount : -amount;

    char price[32], total[32];
    print_line("%s %s %d x %s = %s", titles[Param], Nazwa, Quantity, money(Price, '.', price), money(amount, '.', total));
    return E_OK;
}

/* Closes the receipt or invoice: its value goes to the totals, its cash and deposits to the drawer. */
API int ReceiptEnd(int Disc)
{
    (void)Disc;
    int error = need_fiscal_document();
    if (error) return error;

    long long value = doc_value + doc_adjustment;
    grand_total += value;
    daily_total += value;
    drawer += doc_cash + doc_package;
    receipt_number++;
    daily_receipts++;

    char text[32];
    print_line("SUMA PLN %s", money(value, '.', text));
    print_line("Nr %d", receipt_number);
    memcpy(last_receipt, doc_lines, sizeof doc_lines);
    last_receipt_count = doc_line_count;
    doc = DOC_NONE;
    return E_OK;
}

API int ReceiptCancel(void)
{
    if (!port_open) return E_PORT;
    if (doc == DOC_NONE) return E_NODOC;
    print_line("*** ANULOWANY ***");
    doc = DOC_NONE;
    return E_OK;
}

API int NonFiscalPrintoutBegin(int number)
{
    (void)number;
    int error = need_no_document();
    if (error) return error;
    open_document(DOC_NONFISCAL, "WYDRUK NIEFISKALNY");
    return E_OK;
}

static int need_non_fiscal_document(void)
{
    if (!port_open) return E_PORT;
    if (doc == DOC_NONE) return E_NODOC;
    return doc != DOC_NONFISCAL ? E_DOCTYPE : E_OK;
}

API int addNonFiscalPrintoutLineSTX(const char *text, const char *addText, int textAligment, int generatorType, int textStyle, int addTextStyle)
{
    (void)textAligment; (void)generatorType; (void)textStyle; (void)addTextStyle;
    int error = need_non_fiscal_document();
    if (error) return error;
    print_line(addText && *addText ? "%s %s" : "%s", text, addText);
    return E_OK;
}

API int NonFiscalPrintoutEnd(void)
{
    int error = need_non_fiscal_document();
    if (error) return error;
    print_line("----- KONIEC WYDRUKU -----");
    doc = DOC_NONE;
    return E_OK;
}

API int OpenDrawer(int Number)
{
    if (!port_open) return E_PORT;
    if (Number < 1) return E_ARG;
    print_line("[szuflada %d otwarta]", Number);
    return E_OK;
}

static void print_sales_report(const char *title)
{
    char sales[32], cash[32], total[32];
    print_line("----- %s -----", title);
    print_line("SPRZEDAZ %s", money(daily_total, '.', sales));
    print_line("PARAGONOW %d", daily_receipts);
    print_line("GOTOWKA W KASIE %s", money(drawer, '.', cash));
    print_line("SUMA TOTALIZERA %s", money(grand_total, '.', total));
}

/* The Z report: prints the day and closes it. */
API int DailyReport(int Unconditionally)
{
    (void)Unconditionally;
    int error = need_no_document();
    if (error) return error;
    daily_report_number++;
    print_sales_report("RAPORT DOBOWY FISKALNY");
    print_line("Nr raportu %d", daily_report_number);
    daily_total = 0;
    daily_receipts = 0;
    return E_OK;
}

API int PeriodReport(int Fiscal, int yy1, int mm1, int dd1, int yy2, int mm2, int dd2)
{
    int error = need_no_document();
    if (error) return error;
    if (yy1 < 0 || yy1 > 99 || yy2 < 0 || yy2 > 99 || mm1 < 1 || mm1 > 12 || mm2 < 1 || mm2 > 12
        || dd1 < 1 || dd1 > 31 || dd2 < 1 || dd2 > 31 || yy1 * 10000 + mm1 * 100 + dd1 > yy2 * 10000 + mm2 * 100 + dd2)
        return E_DATE;
    char total[32];
    print_line("----- RAPORT OKRESOWY %s -----", Fiscal ? "FISKALNY" : "NIEFISKALNY");
    print_line("20%02d-%02d-%02d - 20%02d-%02d-%02d", yy1, mm1, dd1, yy2, mm2, dd2);
    print_line("RAPORTOW DOBOWYCH %d, SUMA TOTALIZERA %s", daily_report_number, money(grand_total, '.', total));
    return E_OK;
}

API int PrinterStatusReport(void)
{
    int error = need_no_document();
    if (error) return error;
    print_line("----- DIAGNOSTYKA -----");
    print_line("Numer unikatowy %s", SERIAL_NUMBER);
    print_line("Ostatni paragon %d, raport dobowy %d", receipt_number, daily_report_number);
    return E_OK;
}

API int PrintLastReceipt(void)
{
    int error = need_no_document();
    if (error) return error;
    if (last_receipt_count < 0) return E_NORECEIPT;
    print_line("----- DUPLIKAT -----");
    for (int i = 0; i < last_receipt_count; i++) print_line("%s", last_receipt[i]);
    return E_OK;
}

API int ReceiptNumber(int *Number)
{
    if (!port_open) return E_PORT;
    *Number = receipt_number;
    return E_OK;
}

API int pReadUniqueNumber(char *Number)
{
    if (!port_open) return E_PORT;
    strcpy(Number, SERIAL_NUMBER);
    return E_OK;
}

API int pReadTotal(char *Total)
{
    if (!port_open) return E_PORT;
    sprintf(Total, "%lld", grand_total);
    return E_OK;
}

/* RRP I5 J1 prints the X report; LCR T3 answers the cash in the drawer as LCR<GS>T<amount>. */
API int ElzabSTXCommand(const char *Command, char *Response)
{
    if (!port_open) return E_PORT;
    if (strcmp(Command, "RRP\x1DI5\x1DJ1") == 0) {
        int error = need_no_document();
        if (error) return error;
        print_sales_report("RAPORT X");
        strcpy(Response, "RRP");
        return E_OK;
    }
    if (strcmp(Command, "LCR\x1DT3") == 0) {
        char cash[32];
        sprintf(Response, "LCR\x1DT%s", money(drawer, ',', cash));
        return E_OK;
    }
    return E_STX;
}
