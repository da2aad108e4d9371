/*
 * Dialog for report parameters. Both date pickers open on today's date. Generate packs the fiscal
 * flag and the two dates into Result and closes the dialog with a true DialogResult. Cancel closes
 * it with Result left null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.ElzabCashRegisters.Windows.View
{
    public partial class WindowUsers
    {
        private const int FISCAL_REPORT = 1;

        private const int NO_FISCAL_REPORT = 0;

        public WindowUsers()
        {
            InitializeComponent();

            startDatePicker.SelectedDate = DateTime.Now;
            endDatePicker.SelectedDate = DateTime.Now;
        }

        public Tuple<int, DateTime, DateTime> Result { get; private set; }

        private void GenerateReportButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty picker gives default(DateTime); nothing here requires the start date to
            // come before the end date.
            var fromDate = startDatePicker.SelectedDate.GetValueOrDefault();
            var toDate = endDatePicker.SelectedDate.GetValueOrDefault();
            var fiscal = IsFiscal.IsChecked.GetValueOrDefault() ? FISCAL_REPORT : NO_FISCAL_REPORT;

            Result = Tuple.Create(fiscal, fromDate, toDate);

            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // then returns true.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
