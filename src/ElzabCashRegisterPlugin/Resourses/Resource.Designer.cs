namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и тому подобного.
    /// </summary>
    // Этот класс был автоматически создан при помощи StronglyTypedResourceBuilder
    // класс с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Возврат кэшируемого экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость передачи.
        /// </summary>
        internal static string BaudRate {
            get {
                return ResourceManager.GetString("BaudRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сформировать Z отчет.
        /// </summary>
        internal static string ButtonGenerateReport {
            get {
                return ResourceManager.GetString("ButtonGenerateReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действие отменено пользователем.
        /// </summary>
        internal static string CanceledByUser {
            get {
                return ResourceManager.GetString("CanceledByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внесение средств.
        /// </summary>
        internal static string CashDeposit {
            get {
                return ResourceManager.GetString("CashDeposit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выплата средств.
        /// </summary>
        internal static string CashWithdrawal {
            get {
                return ResourceManager.GetString("CashWithdrawal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда не выполнена.
        /// </summary>
        internal static string CommandNotExecutedString {
            get {
                return ResourceManager.GetString("CommandNotExecutedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда выполнена успешно.
        /// </summary>
        internal static string CommandSuccessfulString {
            get {
                return ResourceManager.GetString("CommandSuccessfulString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда не выполнена.
        /// </summary>
        internal static string CommandUnSuccessfulString {
            get {
                return ResourceManager.GetString("CommandUnSuccessfulString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер порта COM.
        /// </summary>
        internal static string COMPortNumberString {
            get {
                return ResourceManager.GetString("COMPortNumberString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип подключения.
        /// </summary>
        internal static string ConnectionTypeString {
            get {
                return ResourceManager.GetString("ConnectionTypeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тара.
        /// </summary>
        internal static string Container {
            get {
                return ResourceManager.GetString("Container", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возвраты тары не поддерживаются.
        /// </summary>
        internal static string ContainerReturnsNotSupported {
            get {
                return ResourceManager.GetString("ContainerReturnsNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройство не запущено.
        /// </summary>
        internal static string DeviceNotStartedString {
            get {
                return ResourceManager.GetString("DeviceNotStartedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите NIP, 10 цифр.
        /// </summary>
        internal static string EnterNIP {
            get {
                return ResourceManager.GetString("EnterNIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Функциональное состояние Фиск. устр.:.
        /// </summary>
        internal static string ErrorFunctionality {
            get {
                return ResourceManager.GetString("ErrorFunctionality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Средства.
        /// </summary>
        internal static string Funds {
            get {
                return ResourceManager.GetString("Funds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введённый NIP должен состоять из 10 цифр.
        /// </summary>
        internal static string InvalidNIPDigits {
            get {
                return ResourceManager.GetString("InvalidNIPDigits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Длина NIP должна составлять 10 цифр.
        /// </summary>
        internal static string InvalidNIPLength {
            get {
                return ResourceManager.GetString("InvalidNIPLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фактура.
        /// </summary>
        internal static string Invoice {
            get {
                return ResourceManager.GetString("Invoice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество копий фактуры:.
        /// </summary>
        internal static string InvoiceCopiesCountText {
            get {
                return ResourceManager.GetString("InvoiceCopiesCountText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим печати факутры включен.
        /// </summary>
        internal static string InvoiceModeEnabled {
            get {
                return ResourceManager.GetString("InvoiceModeEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер фактуры не задан.
        /// </summary>
        internal static string InvoiceNumberIsNotSpecified {
            get {
                return ResourceManager.GetString("InvoiceNumberIsNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отделение «Фактура»:.
        /// </summary>
        internal static string InvoiceOfficeSetting {
            get {
                return ResourceManager.GetString("InvoiceOfficeSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Срок оплаты.
        /// </summary>
        internal static string InvoicePaymentDueDate {
            get {
                return ResourceManager.GetString("InvoicePaymentDueDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP адрес.
        /// </summary>
        internal static string IPAddressString {
            get {
                return ResourceManager.GetString("IPAddressString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP порт.
        /// </summary>
        internal static string IPPortString {
            get {
                return ResourceManager.GetString("IPPortString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ NIP.
        /// </summary>
        internal static string NIPDocument {
            get {
                return ResourceManager.GetString("NIPDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В кассе недостаточно средств для внесения неиспользованной сдачи.
        /// </summary>
        internal static string NotEnoughCash {
            get {
                return ResourceManager.GetString("NotEnoughCash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка открытия порта.
        /// </summary>
        internal static string OpenPortErrorString {
            get {
                return ResourceManager.GetString("OpenPortErrorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата:.
        /// </summary>
        internal static string PayBy {
            get {
                return ResourceManager.GetString("PayBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Напечатать кассовый чек.
        /// </summary>
        internal static string PaymentTypeWithDueDateSetting {
            get {
                return ResourceManager.GetString("PaymentTypeWithDueDateSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить плагин.
        /// </summary>
        internal static string PluginFailedToStart {
            get {
                return ResourceManager.GetString("PluginFailedToStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Плагин успешно запустился.
        /// </summary>
        internal static string PluginStartedSuccessfully {
            get {
                return ResourceManager.GetString("PluginStartedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предоплата.
        /// </summary>
        internal static string PrePayment {
            get {
                return ResourceManager.GetString("PrePayment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать в накладной имя кассира.
        /// </summary>
        internal static string PrintCashierName {
            get {
                return ResourceManager.GetString("PrintCashierName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать диагностическую информацию.
        /// </summary>
        internal static string PrintDiagnosticInformation {
            get {
                return ResourceManager.GetString("PrintDiagnosticInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Напечатать дубликат чека.
        /// </summary>
        internal static string PrintDuplicateReceipt {
            get {
                return ResourceManager.GetString("PrintDuplicateReceipt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать последний чек.
        /// </summary>
        internal static string PrintLastReceiptString {
            get {
                return ResourceManager.GetString("PrintLastReceiptString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать отчет по датам.
        /// </summary>
        internal static string PrintReportByDate {
            get {
                return ResourceManager.GetString("PrintReportByDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чек по NIP:.
        /// </summary>
        internal static string ReceiptWithNIP {
            get {
                return ResourceManager.GetString("ReceiptWithNIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возвратить кассовый чек.
        /// </summary>
        internal static string RefundCheque {
            get {
                return ResourceManager.GetString("RefundCheque", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возвращает ошибку.
        /// </summary>
        internal static string ReturnErrorString {
            get {
                return ResourceManager.GetString("ReturnErrorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нужно выбрать один NIP.
        /// </summary>
        internal static string SelectOneNIP {
            get {
                return ResourceManager.GetString("SelectOneNIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправить документ NIP на ксеф.
        /// </summary>
        internal static string SendNIPDocumentToKSeF {
            get {
                return ResourceManager.GetString("SendNIPDocumentToKSeF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ввести подтверждениe  операции для &apos;Тара&apos;.
        /// </summary>
        internal static string ShowContainerMessage {
            get {
                return ResourceManager.GetString("ShowContainerMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на СУММА ПЛУ:.
        /// </summary>
        internal static string SUMAPLU {
            get {
                return ResourceManager.GetString("SUMAPLU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория налога.
        /// </summary>
        internal static string TaxCategoryString {
            get {
                return ResourceManager.GetString("TaxCategoryString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пробная версия плагина активна до.
        /// </summary>
        internal static string TrialVersionActiveUntil {
            get {
                return ResourceManager.GetString("TrialVersionActiveUntil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Срок действия пробной версии плагина истек.
        /// </summary>
        internal static string TrialVersionHasExpired {
            get {
                return ResourceManager.GetString("TrialVersionHasExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация о клиенте неизвестна. 
        ///Не удалось отправить документ НИП на кассу..
        /// </summary>
        internal static string UnknownInformationAboutClient {
            get {
                return ResourceManager.GetString("UnknownInformationAboutClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная ставка налога.
        /// </summary>
        internal static string UnknownTaxRateString {
            get {
                return ResourceManager.GetString("UnknownTaxRateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для начала печати дневного отчета необходимо закрыть сессию.
        /// </summary>
        internal static string YouNeedClosedSessionString {
            get {
                return ResourceManager.GetString("YouNeedClosedSessionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтверждение операции для &apos;Тара&apos;.
        /// </summary>
        internal static string ConfirmContainerOperation {
            get {
                return ResourceManager.GetString("ConfirmContainerOperation", resourceCulture);
            }
        }
    }
}
