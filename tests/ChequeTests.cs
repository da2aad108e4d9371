/*
 * Checks how a cash register device built by the plug-in handles cheques. Each test makes a device
 * through the harness, often with changed settings, and builds a ChequeTask from Harness.Cheque
 * and Harness.Sale. It runs the task with Do, then checks the printed journal, the CashSum and
 * TotalIncomeSum the device returns, and the NIP left with the order. Tests that check cash or
 * income first take a baseline from DoBillCheque or DoPayIn and assert only differences from it,
 * so the device's starting totals do not matter. Refusals are expected as
 * PaymentActionFailedException, and several tests also assert that a refused cheque added nothing
 * to the journal.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Host;
using Xunit;

namespace ElzabCashRegisterPlugin.Tests
{
    public class ChequeTests
    {
        private const string Nip = "5260250274";

        /// <summary>
        /// xUnit builds a new ChequeTests for every test, so the harness, its journal and host
        /// data, and the order are never shared between tests.
        /// </summary>
        private readonly Harness _harness = new Harness();
        private readonly Order _order;

        public ChequeTests()
        {
            _order = _harness.AddOrder();
        }

        /// <summary>
        /// Each call gets a fresh OperationDataContext unless one is passed. The retry test shows
        /// that reusing a context after a successful call makes the device skip printing, so only
        /// that test passes one.
        /// </summary>
        private Brarovo.Front.Api.Data.Device.Results.CashRegisterResult Do(Brarovo.Front.Api.Devices.ICashRegister device, ChequeTask cheque, OperationDataContext context = null)
            => device.DoCheque(cheque, _harness.View, context ?? new OperationDataContext(), _harness.Host.Operations);

        /// <summary>
        /// A null unit leaves the product without a MeasuringUnit. The container tag makes the
        /// product's sale print as a KAUCJA POBRANA line outside the receipt total, as the first
        /// test shows. The device can find the product by the ProductId on a sale because it goes
        /// into the host's product list.
        /// </summary>
        private Product AddProduct(string unit, bool container = false)
        {
            var product = new Product { Type = ProductType.Good, MeasuringUnit = unit == null ? null : new MeasuringUnit { Name = unit } };
            if (container)
                product.ProductTags.Add(new ProductTag { Group = new ProductTagGroup { Name = "container" }, Value = "container" });
            _harness.Host.Operations.Products.Add(product);
            return product;
        }

        /// <summary>
        /// The buyer used by the invoice and NIP tests. Its NIP carries a trailing space, and the
        /// invoice test expects that space to be gone from the printed line.
        /// </summary>
        private static OrganizationDetailsInfo Customer(string code = Nip) => new OrganizationDetailsInfo
        {
            Name = "Restauracja Pod Lwem Sp. z o.o. Oddzial 2",
            Code = code + " ",
            FullAddressIndex = "00-950",
            FullAddressCity = "Warszawa",
            FullAddressStreet = "Prosta 1",
        };

        [Fact]
        public void SaleReceipt_PrintsItemsContainerPaymentsPrepaymentsBuyerNipAndDiscount()
        {
            var device = _harness.CreateComDevice();
            var before = device.DoBillCheque(new BillTask(), _harness.View);
            var beer = AddProduct("szt");
            var bottle = AddProduct("szt", container: true);
            // A prepay payment on the order. The second half of this test checks that it is
            // printed only once the cheque itself carries prepayments.
            _order.Payments.Add(new Payment { Type = new PaymentType { Name = "Transfer" }, Sum = 5, IsPrepay = true });
            // The two sums after the order come out as the cash (20) and card (7) payment lines.
            // Each sale gives name, price, amount, tax id and, optionally, a product id. Tax id 1
            // prints as A and 2 as B, and Soup, having no product, prints the unit pcs.
            var cheque = Harness.Cheque(_order, 20, 7,
                Harness.Sale("Beer", 8.50m, 2, "1", beer.Id),
                Harness.Sale("Bottle", 0.50m, 2, "1", bottle.Id),
                Harness.Sale("Soup", 12.00m, 1, "2"));
            // This sale has no price or sum. The expected lines go straight from Soup to the
            // payments, so it is never printed.
            cheque.Sales.Add(new ChequeSale { Name = "Note without a sum", Amount = 1 });
            // A 3.00 discount is 10% of the 30.00 of all three priced sales. It is expected as 10%
            // of the lines with a tax letter (17.00 + 12.00 = 29.00), which is -2.90, giving SUMA
            // 26.10.
            cheque.Sales[0].DiscountSum = 3;
            cheque.EInvoiceType = EInvoiceType.Customer1;
            cheque.CustomerDetailsInfo = new OrganizationDetailsInfo { Code = Nip };

            var result = Do(device, cheque);

            Assert.Equal(new[]
            {
                "----- PARAGON FISKALNY -----",
                "Beer 2.000 szt x 8.50 = 17.00 A",
                "KAUCJA POBRANA Bottle 2 x 0.50 = 1.00",
                "Soup 1.000 pcs x 12.00 = 12.00 B",
                "gotówka 20.00", "20", "Carta 7.00", "7",
                "NIP nabywcy: " + Nip,
                "RABAT 10.00% -2.90",
                "SUMA PLN 26.10",
            }, _harness.Journal.Take(11));
            // Income rises by the receipt total alone; the 1.00 KAUCJA line is outside SUMA.
            Assert.Equal(before.TotalIncomeSum + 26.10m, result.TotalIncomeSum);
            Assert.Equal(before.CashSum + 21.00m, result.CashSum);
            var data = _harness.Host.Operations.ExternalData;
            Assert.Equal(Nip, data.Single(x => x.Key == "NIP" && x.Order == _order).Item.Value);
            Assert.Equal("{\"NIP\":\"" + Nip + "\",\"TypeDocument\":\"Чек по NIP:\"}", data.Single(x => x.Key == "Report").Item.Value);

            // The order's prepayment lines are printed only for a cheque with prepayments.
            var printed = _harness.Journal.Length;
            // Do gives this second call a fresh context too, so the same cheque is printed again
            // rather than treated as a retry.
            cheque.PrepaymentIds.Add(Guid.NewGuid());
            cheque.PrepaymentSum = 5;
            Do(device, cheque);
            // Only lines printed by the second call are searched. The prepay line names the
            // payment type and its sum.
            Assert.Contains("Предоплата 17 : Transfer : 5", _harness.Journal.Skip(printed));
        }

        [Fact]
        public void SaleReceipt_TakesTheButtonNipWhileKsefSendingIsOn_AddsASurcharge_AndClearsTheNip()
        {
            // SendNipToKsef is applied before the device is set up. In that mode, the NIP entered
            // for the order is printed on an ordinary receipt.
            var device = _harness.CreateComDevice(s => Harness.SendNipToKsef(s));
            _harness.EnterNip(_order, "1234567890");
            var cheque = Harness.Cheque(_order, 11, 0, Harness.Sale("Tea", 10, 1));
            // A 1.00 surcharge on the 10.00 tea prints as 10.00% and brings the total to 11.00,
            // the cash the cheque pays.
            cheque.Sales[0].IncreaseSum = 1;

            Do(device, cheque);

            Assert.Contains("NIP nabywcy: 1234567890", _harness.Journal);
            Assert.Contains("NARZUT 10.00% 1.00", _harness.Journal);
            Assert.Contains("SUMA PLN 11.00", _harness.Journal);
            Assert.False(_harness.ShowsNip(_order));
        }

        [Fact]
        public void ButtonNipAndCustomerNipTogether_AreRefusedWhileKsefSendingIsOn()
        {
            var device = _harness.CreateComDevice(s => Harness.SendNipToKsef(s));
            _harness.EnterNip(_order, "1234567890");
            var cheque = Harness.Cheque(_order, 10, 0, Harness.Sale("Tea", 10, 1));
            cheque.EInvoiceType = EInvoiceType.Customer1;
            cheque.CustomerDetailsInfo = Customer();

            // The refusal comes before printing, so the journal stays empty.
            var error = Assert.Throws<PaymentActionFailedException>(() => Do(device, cheque));

            Assert.Equal("Нужно выбрать один NIP", error.Message);
            Assert.Empty(_harness.Journal);
        }

        [Fact]
        public void Invoice_PrintsHeaderRecipientNipCopiesAndDueDate()
        {
            var device = _harness.CreateComDevice(s =>
            {
                s.Choose("PaymentTypeWithDueDateSetting", "Card");
                s.Get<DeviceNumberSetting>("InvoiceCopiesCounts").Value = 2;
            });
            // 10 in cash and 5 by card cover the 15.00 tea, which is why the payment-form line
            // names both.
            var cheque = Harness.Cheque(_order, 10, 5, Harness.Sale("Tea", 15, 1));
            cheque.EInvoiceType = EInvoiceType.Print;
            cheque.EInvoiceNumber = "12/2026";
            cheque.CustomerDetailsInfo = Customer();

            var result = Do(device, cheque);

            // The 41-character buyer name is expected in pieces of 19, 19 and 3 characters, and
            // the Odebral line carries only the first piece. The NIP line has no trailing space.
            Assert.Equal(new[]
            {
                "----- FAKTURA -----", "Numer: 12/2026", "Opis: Invoice", "Kopie: 2, podpis: 1",
                "Wystawca: Anna", "Wystawil: Anna",
                "Nabywca: Restauracja Pod Lwe", "Nabywca: m Sp. z o.o. Oddzia", "Nabywca: l 2",
                "Nabywca: 00-950, Warszawa, Prosta 1", "Nabywca: NIP : " + Nip, "Odebral: Restauracja Pod Lwe",
            }, _harness.Journal.Take(12));
            Assert.Equal("Forma platnosci: gotówka / Bank Card", _harness.Journal[13]);
            Assert.Contains("Tea 1.000 pcs x 15.00 = 15.00 A", _harness.Journal);
            // The expected due date is worked out from the clock when the assert runs: today plus
            // 14 days, in yyyy-MM-dd.
            Assert.Contains($"Оплата:: {DateTime.Now.AddDays(14):yyyy-MM-dd}", _harness.Journal.Single(x => x.StartsWith("Оплата")));
            Assert.Equal("12/2026", result.DocumentNumber);
        }

        [Fact]
        public void SendInvoice_IsAnInvoiceOnlyWhileKsefSendingIsOff()
        {
            var device = _harness.CreateComDevice();
            var cheque = Harness.Cheque(_order, 10, 0, Harness.Sale("Tea", 10, 1));
            cheque.EInvoiceType = EInvoiceType.Send;
            cheque.EInvoiceNumber = "13/2026";
            cheque.CustomerDetailsInfo = Customer();

            Do(device, cheque);
            _harness.Reconfigure(device, s => Harness.SendNipToKsef(s));
            Do(device, cheque);

            // Filtering on the ----- header lines leaves one header per document, in the order the
            // two calls printed them.
            Assert.Equal(new[] { "----- FAKTURA -----", "----- PARAGON FISKALNY -----" }, _harness.Journal.Where(x => x.StartsWith("-----")));
        }

        [Fact]
        public void Invoice_IsRefusedWithoutCustomerOrNumber_AndWithInvoiceModeOffOnlyMovesTheCash()
        {
            var device = _harness.CreateComDevice();
            var cheque = Harness.Cheque(_order, 10, 0, Harness.Sale("Tea", 10, 1));
            cheque.EInvoiceType = EInvoiceType.Print;

            // Replace drops carriage returns so the expected text, written with a bare \n, matches
            // either line break.
            Assert.Equal("Информация о клиенте неизвестна. \nНе удалось отправить документ НИП на кассу.",
                Assert.Throws<PaymentActionFailedException>(() => Do(device, cheque)).Message.Replace("\r", ""));
            cheque.CustomerDetailsInfo = Customer();
            Assert.Equal("Номер фактуры не задан", Assert.Throws<PaymentActionFailedException>(() => Do(device, cheque)).Message);
            Assert.Empty(_harness.Journal);

            cheque.EInvoiceNumber = "15/2026";
            // With InvoiceModeEnabled off, the invoice cheque prints no FAKTURA. Its 10.00 shows
            // as a KAUCJA POBRANA line, the drawer rises by 10 and income does not change.
            _harness.Reconfigure(device, s => s.Get<DeviceBooleanSetting>("InvoiceModeEnabled").Value = false);
            var before = device.DoBillCheque(new BillTask(), _harness.View);
            var result = Do(device, cheque);

            Assert.Contains("KAUCJA POBRANA Внесение средств 1 x 10.00 = 10.00", _harness.Journal);
            Assert.DoesNotContain("----- FAKTURA -----", _harness.Journal);
            Assert.Equal(before.CashSum + 10, result.CashSum);
            Assert.Equal(before.TotalIncomeSum, result.TotalIncomeSum);
        }

        [Fact]
        public void Refund_PrintsASlip_AndIsRefusedWhenTheDrawerLacksCash()
        {
            var device = _harness.CreateComDevice();
            // The drawer amount after the 50 goes in, read before the 12.00 refund below takes
            // cash out.
            var drawer = device.DoPayIn(new PayInTask { Sum = 50 }, null, _harness.View).CashSum.Value;
            var printed = _harness.Journal.Length;
            var refund = Harness.Cheque(_order, 12, 0, Harness.Sale("Beer", 6, 2));
            refund.IsRefund = true;

            Do(device, refund);

            Assert.Equal(new[]
            {
                "----- WYDRUK NIEFISKALNY -----", "Возвратить кассовый чек", "Beer 2  * 6 = 12",
                "СУММА ПЛУ: 12", "Средства -12", "----- KONIEC WYDRUKU -----",
            }, _harness.Journal.Skip(printed));

            // drawer + 1 is more than the drawer held even before the first refund, so this refund
            // cannot be covered.
            var tooLarge = Harness.Cheque(_order, drawer + 1, 0, Harness.Sale("Wine", drawer + 1, 1));
            tooLarge.IsRefund = true;
            var error = Assert.Throws<PaymentActionFailedException>(() => Do(device, tooLarge));
            Assert.Equal("В кассе недостаточно средств для внесения неиспользованной сдачи", error.Message);
            // Only the six slip lines of the first refund are in the journal; the refused refund
            // printed nothing.
            Assert.Equal(printed + 6, _harness.Journal.Length);
        }

        [Fact]
        public void FastReplacement_PutsCashInForASale_TakesItOutForARefund_AndPrintsNothingForCardOnly()
        {
            var device = _harness.CreateComDevice();
            var before = device.DoBillCheque(new BillTask(), _harness.View).CashSum;
            // Three fast replacements: 30 in cash for a sale, 30 in cash for a refund, and 30 by
            // card only.
            var sale = Harness.Cheque(_order, 30, 0, Harness.Sale("Tea", 30, 1));
            sale.IsPaymentTypeFastReplacement = true;
            var refund = Harness.Cheque(_order, 30, 0, Harness.Sale("Tea", 30, 1));
            refund.IsPaymentTypeFastReplacement = refund.IsRefund = true;
            var cardOnly = Harness.Cheque(_order, 0, 30, Harness.Sale("Tea", 30, 1));
            cardOnly.IsPaymentTypeFastReplacement = true;

            // The sale puts the 30 in cash into the drawer and the refund takes it out again, so
            // the drawer ends where it began.
            Assert.Equal(before + 30, Do(device, sale).CashSum);
            Assert.Equal(before, Do(device, refund).CashSum);
            var printed = _harness.Journal.Length;
            Do(device, cardOnly);

            Assert.Contains("KAUCJA POBRANA Внесение средств 1 x 30.00 = 30.00", _harness.Journal);
            Assert.Contains("KAUCJA ZWROCONA Выплата средств 1 x 30.00 = 30.00", _harness.Journal);
            // The card-only cheque moves no cash and adds no journal line.
            Assert.Equal(printed, _harness.Journal.Length);
        }

        [Fact]
        public void ContainerReturn_AsksForConfirmation_PrintsReturnLines_AndIsRefusedForARefund()
        {
            var device = _harness.CreateComDevice(s => s.Get<DeviceBooleanSetting>("ShowContainerMessage").Value = true);
            var before = device.DoBillCheque(new BillTask(), _harness.View).CashSum;
            // The negative price makes this a container return of two bottles. ResultSum -1 is 2 ×
            // -0.50.
            var containerReturn = Harness.Cheque(_order, 0, 0, Harness.Sale("Bottle", -0.50m, 2));
            containerReturn.ResultSum = -1;
            // One answer for each of the two calls below: Cancel for the first, OK for the second.
            _harness.View.OkCancelAnswers.Enqueue(false);
            _harness.View.OkCancelAnswers.Enqueue(true);

            Assert.Equal("Действие отменено пользователем", Assert.Throws<PaymentActionFailedException>(() => Do(device, containerReturn)).Message);
            Assert.Empty(_harness.Journal);
            var result = Do(device, containerReturn);

            Assert.Contains("KAUCJA ZWROCONA Bottle 2 x 0.50 = 1.00", _harness.Journal);
            Assert.Equal(before - 1, result.CashSum);
            containerReturn.IsRefund = true;
            Assert.Equal("Возвраты тары не поддерживаются", Assert.Throws<PaymentActionFailedException>(() => Do(device, containerReturn)).Message);
        }

        [Fact]
        public void RetriedCheque_IsNotPrintedAgainOnceItReachedThePrinter_ButIsAfterAFailedAttempt()
        {
            var device = _harness.CreateComDevice();
            var cheque = Harness.Cheque(_order, 10, 0, Harness.Sale("Tea", 10, 1));
            // Both calls share one context. The second call prints nothing and returns the same
            // income as the first.
            var context = new OperationDataContext();

            var first = Do(device, cheque, context);
            var retry = Do(device, cheque, context);

            Assert.Single(_harness.Journal, "SUMA PLN 10.00");
            Assert.Equal(first.TotalIncomeSum, retry.TotalIncomeSum);

            // A separate context for the attempt that fails while the printer is busy. The same
            // context is reused for the next call, which is expected to print.
            var failedContext = new OperationDataContext();
            Assert.Equal(0, ElzabDR.NonFiscalPrintoutBegin(99)); // the printer is busy with a printout
            Assert.Throws<PaymentActionFailedException>(() => Do(device, cheque, failedContext));
            var printed = Do(device, cheque, failedContext);

            // There is one SUMA line from the first cheque and one from the call after the
            // failure, and income rises by the tea's 10.
            Assert.Equal(2, _harness.Journal.Count(x => x == "SUMA PLN 10.00"));
            Assert.Equal(first.TotalIncomeSum + 10, printed.TotalIncomeSum);
        }

        [Fact]
        public void NipStoredForTheOrder_IsClearedOnceAnInvoiceRefundOrContainerChequeCloses()
        {
            var device = _harness.CreateComDevice(s => Harness.SendNipToKsef(s));
            // The pay-in gives the drawer cash for the refund of 5. The refund test shows a refund
            // the drawer cannot cover is refused.
            device.DoPayIn(new PayInTask { Sum = 10 }, null, _harness.View);
            var invoice = Harness.Cheque(_order, 5, 0, Harness.Sale("Tea", 5, 1));
            invoice.EInvoiceType = EInvoiceType.Print;
            invoice.EInvoiceNumber = "14/2026";
            invoice.CustomerDetailsInfo = Customer();
            var refund = Harness.Cheque(_order, 5, 0, Harness.Sale("Tea", 5, 1));
            refund.IsRefund = true;
            var containerReturn = Harness.Cheque(_order, 0, 0, Harness.Sale("Bottle", -0.50m, 1));
            containerReturn.ResultSum = -0.50m;

            foreach (var cheque in new[] { invoice, refund, containerReturn })
            {
                // The NIP is entered again before each cheque because closing the previous cheque
                // cleared it.
                _harness.EnterNip(_order, "1234567890");
                Assert.True(_harness.ShowsNip(_order));
                Do(device, cheque);
                Assert.False(_harness.ShowsNip(_order));
            }
        }
    }
}
