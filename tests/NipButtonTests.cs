/*
 * Checks the payment-screen NIP button that the plugin adds while sending NIP documents to KSeF is
 * enabled: whether it is present, how entering a NIP presses or rejects it, and how its pressed
 * state follows the order being edited.
 */
using Brarovo.Front.Api.Host;
using Xunit;

namespace ElzabCashRegisterPlugin.Tests
{
    public class NipButtonTests
    {
        private readonly Harness _harness = new Harness();

        [Fact]
        public void NipButton_IsOnThePaymentScreenOnlyWhileKsefSendingIsOn()
        {
            var device = _harness.CreateComDevice();
            Assert.Empty(_harness.Host.Operations.PaymentScreenButtons);

            // Reconfiguring a running device with sending switched on adds the button, initially
            // unpressed.
            _harness.Reconfigure(device, s => Harness.SendNipToKsef(s));
            Assert.Equal("Документ NIP", _harness.NipButton.Caption);
            Assert.False(_harness.NipButton.IsPressed);

            _harness.Reconfigure(device, s => Harness.SendNipToKsef(s, false));
            Assert.Empty(_harness.Host.Operations.PaymentScreenButtons);
            // Once sending is off, showing an order's edit screen does not bring the button back.
            _harness.Host.Notifications.ShowOrderEditScreen(_harness.AddOrder());
            Assert.Empty(_harness.Host.Operations.PaymentScreenButtons);
        }

        [Fact]
        public void PressingTheButton_StoresAValidNip_RejectsOthers_AndASecondPressClearsIt()
        {
            _harness.CreateComDevice(s => Harness.SendNipToKsef(s));
            var order = _harness.AddOrder();

            _harness.EnterNip(order, "123456789");
            _harness.EnterNip(order, "12345abcde");
            _harness.EnterNip(order, null);
            // Nine digits and a letter mix each raise a popup, with separate messages for length
            // and content; the null entry raises none, so only two popups are expected.
            Assert.Equal(new[] { "Длина NIP должна составлять 10 цифр", "Введённый NIP должен состоять из 10 цифр" }, _harness.View.ErrorPopups);
            Assert.False(_harness.NipButton.IsPressed);
            Assert.False(_harness.ShowsNip(order));

            _harness.EnterNip(order, "1234567890");
            Assert.True(_harness.NipButton.IsPressed);
            Assert.True(_harness.ShowsNip(order));

            // Pressing again while a NIP is stored clears it instead of asking for a new one.
            _harness.Host.Operations.Press(_harness.NipButton, order, _harness.View);
            Assert.False(_harness.NipButton.IsPressed);
            Assert.False(_harness.ShowsNip(order));
        }

        [Fact]
        public void OrderEditScreen_SetsTheButtonFromTheNipStoredForThatOrder()
        {
            _harness.CreateComDevice(s => Harness.SendNipToKsef(s));
            var withNip = _harness.AddOrder();
            var withoutNip = _harness.AddOrder();
            _harness.EnterNip(withNip, "1234567890");

            // Button state is per order: showing an edit screen sets IsPressed from whether that
            // order has a NIP stored.
            _harness.Host.Notifications.ShowOrderEditScreen(withoutNip);
            Assert.False(_harness.NipButton.IsPressed);

            _harness.Host.Notifications.ShowOrderEditScreen(withNip);
            Assert.True(_harness.NipButton.IsPressed);
        }
    }
}
