/*
 * Code-behind for a report dialog: both date pickers start at the current date and time. Generate
 * stores the fiscal flag and the two dates in `Result` and closes the dialog with `DialogResult`
 * true. Cancel closes it with `Result` left null.
 */
using System;
using System.Windows;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Windows.View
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
			// A cleared picker yields `DateTime.MinValue`, and the two dates are not compared with
			// each other.
			var startDate = startDatePicker.SelectedDate.GetValueOrDefault();
			var endDate = endDatePicker.SelectedDate.GetValueOrDefault();

			var isFiscalReport = IsFiscal.IsChecked.GetValueOrDefault()
				? FISCAL_REPORT
				: NO_FISCAL_REPORT;

			// The first item is 1 for a fiscal report and 0 otherwise; the tuple is set before
			// `DialogResult`, so callers see it once the dialog returns.
			Result = new Tuple<int, DateTime, DateTime>(isFiscalReport, startDate, endDate);
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
