/*
 * Holds one invoice's twenty values (eighteen strings and two integers) as a record, with value
 * equality over them. The values cover the invoice itself, its issuer, its recipient and payment
 * terms.
 */
using System.Diagnostics.CodeAnalysis;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    [SuppressMessage("ReSharper", "NotAccessedPositionalProperty.Local")]
    internal sealed record Invoice(string InvoiceNumber, string Description, int Copies, int Signature, string Issuer1,
        string Issuer2, string Issuer3, string Issuer4, string Issuer5, string Issuer6, string IssuerAuthorizedPerson,
        string Recipient1, string Recipient2, string Recipient3, string Recipient4, string Recipient5,
        string Recipient6, string RecipientAuthorizedPerson, string PaymentDeadline, string PaymentForm)
    {
        /// <summary>
        /// Declaring a property with the parameter's name replaces the public init property a
        /// positional record would generate. The value is therefore readable only inside the
        /// assembly and settable only inside the record, and Deconstruct and equality use these
        /// properties.
        /// </summary>
        internal string InvoiceNumber { get; private set; } = InvoiceNumber;
        internal string Description { get; private set; } = Description;
        /// <summary>
        /// Stored as given, with no range check, so zero or negative counts pass through unchanged.
        /// </summary>
        internal int Copies { get; private set; } = Copies;
        internal int Signature { get; private set; } = Signature;
        internal string Issuer1 { get; private set; } = Issuer1;
        internal string Issuer2 { get; private set; } = Issuer2;
        internal string Issuer3 { get; private set; } = Issuer3;
        internal string Issuer4 { get; private set; } = Issuer4;
        internal string Issuer5 { get; private set; } = Issuer5;
        internal string Issuer6 { get; private set; } = Issuer6;
        internal string IssuerAuthorizedPerson { get; private set; } = IssuerAuthorizedPerson;
        internal string Recipient1 { get; private set; } = Recipient1;
        internal string Recipient2 { get; private set; } = Recipient2;
        internal string Recipient3 { get; private set; } = Recipient3;
        internal string Recipient4 { get; private set; } = Recipient4;
        internal string Recipient5 { get; private set; } = Recipient5;
        internal string Recipient6 { get; private set; } = Recipient6;
        internal string RecipientAuthorizedPerson { get; private set; } = RecipientAuthorizedPerson;
        internal string PaymentDeadline { get; private set; } = PaymentDeadline;
        internal string PaymentForm { get; private set; } = PaymentForm;
    }
}
