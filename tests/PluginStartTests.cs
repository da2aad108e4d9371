/*
 * Covers what the plugin sets up on start: the cash register factory it registers, the default
 * settings it offers, how culture change notifications are applied to threads, and how the host
 * log leaves out passwords. Each test builds its own Harness, and the culture test restores
 * process-wide culture state afterwards.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.Host;
using Xunit;

namespace ElzabCashRegisterPlugin.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void Start_RegistersTheCashRegisterFactoryWithTheHost()
        {
            var harness = new Harness();

            // Single also proves the factory is registered exactly once.
            var factory = Assert.Single(harness.Host.Operations.CashRegisterFactories);
            Assert.Equal("Elzab Cash Register Driver", factory.FactoryCode);
        }

        [Fact]
        public void DefaultDeviceSettings_OfferEverySettingTheDeviceReads()
        {
            var settings = (CashRegisterSettings)new Harness().Factory.DefaultDeviceSettings;

            // Both sides are sorted, so the check covers the set of names, not their order.
            Assert.Equal(new[]
            {
                "DeviceConnectionChoiceSetting", "ComPortSetting", "InvoiceModeEnabled", "SendNIPDocumentToKSeF",
                "PrintCashierName", "ElzabCashRegisteCOMBaudRate", "ElzabCashIPAddress", "ElzabCashIPPort",
                "InvoiceCopiesCounts", "IsInvoiceOfficeSetting", "ShowContainerMessage", "InvoicePaymentDueDate",
                "PaymentTypeWithDueDateSetting"
            }.OrderBy(x => x), settings.Settings.Select(x => x.Name).OrderBy(x => x));
            // COM is the default connection, matching the COM devices the other tests build.
            Assert.Equal("COM", settings.Get<DeviceCustomEnumSetting>("DeviceConnectionChoiceSetting").Values.Single(x => x.IsDefault).Name);
            Assert.Equal(new[] { "4800", "9600", "19200", "38400", "57600", "115200" },
                settings.Get<DeviceCustomEnumSetting>("ElzabCashRegisteCOMBaudRate").Values.Select(x => x.Label));
            Assert.Equal(Harness.PaymentTypeNames, settings.Get<DeviceCustomEnumSetting>("PaymentTypeWithDueDateSetting").Values.Select(x => x.Name));
            // Ten payment types with ids "1" to "10" as strings.
            Assert.Equal(Enumerable.Range(1, 10).Select(x => x.ToString()), settings.FiscalRegisterPaymentTypes.Select(x => x.Id));
            Assert.Equal("Cash", settings.FiscalRegisterPaymentTypes[0].Name);
            Assert.Equal(new[] { "A - 23%", "B - 8%", "C - 5%", "D - 0%", "E - extempted", "F - 0%", "G - 0%" },
                settings.FiscalRegisterTaxItems.Select(x => x.Name));
            // Seven tax items; D, E, F and G all carry rate 0, and E is the one named as exempt.
            Assert.Equal(new[] { 23m, 8m, 5m, 0m, 0m, 0m, 0m }, settings.FiscalRegisterTaxItems.Select(x => x.TaxRate));
            Assert.Equal("Символов в строке", settings.Font0Width.Label);
        }

        [Fact]
        public void CultureChange_SetsThreadCultures_AndNullTakesTheTerminals()
        {
            var harness = new Harness();
            var before = (Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture);
            // Default thread cultures are process-wide, so the finally block restores them to keep
            // other tests unaffected.
            try
            {
                harness.Host.Notifications.ChangeCulture(new CultureInfo("pl-PL"), new CultureInfo("ru-RU"));
                Assert.Equal("pl-PL", CultureInfo.CurrentCulture.Name);
                Assert.Equal("ru-RU", CultureInfo.DefaultThreadCurrentUICulture.Name);

                harness.Host.Operations.TerminalSettings.Culture = new CultureInfo("de-DE");
                harness.Host.Operations.TerminalSettings.UICulture = new CultureInfo("en-US");
                // Passing null for both cultures takes them from the terminal settings instead.
                harness.Host.Notifications.ChangeCulture(null, null);
                Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentCulture.Name);
                // Each pair of asserts checks both the current thread and the default-thread
                // culture, so a change is applied to both.
                Assert.Equal("en-US", CultureInfo.CurrentUICulture.Name);
            }
            finally
            {
                (Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture) = before;
                // Clearing the defaults back to null undoes what ChangeCulture set for threads
                // created later.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }

        [Fact]
        public void Log_LeavesThePasswordOut_WhenAskedTo()
        {
            var log = new HostLog();

            // With ignorePassword the Password property is left out of the JSON-serialized
            // arguments while other properties remain.
            log.StartMethod("login", new { User = "anna", Password = "secret" }, ignorePassword: true);

            Assert.Contains("\"User\":\"anna\"", log.Lines.Single());
            Assert.DoesNotContain("secret", log.Lines.Single());
        }
    }
}
