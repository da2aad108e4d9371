// Stand-in of the host program's data types (the real host cannot be had here): only the members the
// plug-in reads or sets, in the namespaces its usings name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.Data.Common
{
    /// <summary>A value the host keeps with an order under a key.</summary>
    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }

    public interface ICafeSession
    {
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }
        public CultureInfo UICulture { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        string Code { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        string Name { get; }
    }

    /// <summary>The buyer's details as the cheque carries them.</summary>
    public class OrganizationDetailsInfo
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string FullAddressIndex { get; set; }
        public string FullAddressCountry { get; set; }
        public string FullAddressCity { get; set; }
        public string FullAddressStreet { get; set; }
        public string FullAddressHouse { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        IUser Cashier { get; }
        IEnumerable<IPayment> Payments { get; }
    }

    public interface IPayment
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsPrepay { get; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public enum ProductType
    {
        Dish,
        Good,
        Service,
        Modifier
    }

    public interface IProduct
    {
        ProductType Type { get; }
        IMeasuringUnit MeasuringUnit { get; }
        IEnumerable<IProductTag> ProductTags { get; }
    }

    public interface IMeasuringUnit
    {
        string Name { get; }
    }

    public interface IProductTag
    {
        IProductTagGroup Group { get; }
        string Value { get; }
    }

    public interface IProductTagGroup
    {
        string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Brarovo.Front.Api.Data.View
{
    public class InputDialogResult
    {
    }

    public class StringInputDialogResult : InputDialogResult
    {
        public StringInputDialogResult(string result) => Result = result;

        public string Result { get; }
    }
}

namespace Brarovo.Front.Api.Data.Print
{
    public class Document
    {
        /// <summary>The document's markup; each child element is one printed line.</summary>
        public XElement Markup { get; set; } = new XElement("doc");
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        NotConfigured,
        Configuring,
        Working,
        ConnectionFailed
    }

    public class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public class DeviceSettings
    {
        public Guid DeviceId { get; set; }
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public string FriendlyName { get; set; }
        public List<DeviceSetting> Settings { get; set; } = new List<DeviceSetting>();
    }

    public class CashRegisterSettings : DeviceSettings
    {
        public DeviceNumberSetting Font0Width { get; set; }
        public DeviceCustomEnumSetting OfdProtocolVersion { get; set; }
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; }
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; }
    }

    public abstract class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public enum DeviceNumberSettingKind
    {
        Base,
        Decimal
    }

    public class DeviceNumberSetting : DeviceSetting
    {
        public decimal? Value { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
    }

    public class DeviceBooleanSetting : DeviceSetting
    {
        public bool Value { get; set; }
    }

    public class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
        public int MaxLength { get; set; }
    }

    /// <summary>A choice among values; the chosen ones are marked IsDefault.</summary>
    public class DeviceCustomEnumSetting : DeviceSetting
    {
        public bool IsList { get; set; }
        public List<DeviceCustomEnumSettingValue> Values { get; set; } = new List<DeviceCustomEnumSettingValue>();
    }

    public class DeviceCustomEnumSettingValue
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool IsDefault { get; set; }
    }

    public class FiscalRegisterPaymentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string id, bool enabled, bool isDefault, decimal taxRate, string name)
        {
            Id = id;
            Enabled = enabled;
            IsDefault = isDefault;
            TaxRate = taxRate;
            Name = name;
        }

        public string Id { get; }
        public bool Enabled { get; }
        public bool IsDefault { get; }
        public decimal TaxRate { get; }
        public string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class CashRegisterResult
    {
        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber, string serialNumber,
            string documentNumber, string fiscalDocumentNumber, string fiscalSign, string dateTime)
        {
            CashSum = cashSum;
            TotalIncomeSum = totalIncomeSum;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            DocumentNumber = documentNumber;
            FiscalDocumentNumber = fiscalDocumentNumber;
            FiscalSign = fiscalSign;
            DateTime = dateTime;
        }

        public decimal? CashSum { get; }
        public decimal? TotalIncomeSum { get; }
        public int? SessionNumber { get; }
        public string SerialNumber { get; }
        public string DocumentNumber { get; set; }
        public string FiscalDocumentNumber { get; }
        public string FiscalSign { get; }
        public string DateTime { get; }
    }

    public class DirectIoResult
    {
        public DirectIoResult(Document document, Dictionary<string, string> resultData)
        {
            Document = document;
            ResultData = resultData;
        }

        public Document Document { get; }
        public Dictionary<string, string> ResultData { get; set; }
    }

    public class SupportedCommand
    {
        public SupportedCommand(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; }
        public string Name { get; }
    }

    public class QueryInfoResult
    {
        public List<SupportedCommand> SupportedCommands { get; set; }
        public bool CapQueryElectronicJournalByLastSession { get; set; }
    }

    public class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool IsRegisterStatusSupported { get; set; }
        public bool SupportsPayInAfterSessionClose { get; set; }
        public bool PrintNonFiscalPrepayCheque { get; set; }
        public bool PrintDetailedChequeWithPrepay { get; set; }
        public bool IsCustomDuplicateCheckSupported { get; set; }
        public bool IsBuyChequeSupported { get; set; }
    }

    public class CashRegisterStatus
    {
        public int ErrorCode { get; set; }
        public int SessionStatus { get; set; }
        public string StatusBarInfo { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public enum EInvoiceType
    {
        None,
        Print,
        Send,
        Invoice,
        Customer1
    }

    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Vat { get; set; }
        public string TaxId { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal IncreaseSum { get; set; }
    }

    public class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
    }

    public class ChequeTask
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public Guid CashierId { get; set; }
        public string CashierName { get; set; }
        public bool IsRefund { get; set; }
        public bool IsPaymentTypeFastReplacement { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public IReadOnlyList<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public IReadOnlyList<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        /// <summary>The cash part of the payment.</summary>
        public decimal CashPayment => CashPayments.Sum(p => p.Sum);
        public decimal ResultSum { get; set; }
        public decimal PrepaymentSum { get; set; }
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public EInvoiceType EInvoiceType { get; set; }
        public string EInvoiceNumber { get; set; }
        public OrganizationDetailsInfo CustomerDetailsInfo { get; set; }
    }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public class DirectIoTask
    {
        public string CommandCode { get; set; }
    }

    public class PrintTextTask
    {
        public Document Document { get; set; } = new Document();
    }

    public class OpenSessionTask { }
    public class XReportTask { }
    public class ZReportTask { }
    public class BillTask { }
    public class GetCashRegisterStatusTask { }
    public class CustomerDisplayTextTask { }
}
