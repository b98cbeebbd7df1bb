using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// ExportHistoryDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportHistoryDialog : Window
    {
        /// <summary>
        /// Newest first, assuming exportDataList is kept oldest first. The list is taken once, so
        /// the display count slices a fixed snapshot.
        /// </summary>
        List<ExportHistoryData> reverseList;
        public ExportHistoryDialog(ObservableCollection<ExportHistoryData> exportDataList)
        {

            InitializeComponent();
            IEnumerable<ExportHistoryData> newestFirst = exportDataList.Reverse();
            this.reverseList = newestFirst.ToList();
            this.ExportTable.ItemsSource = newestFirst;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the first displayNum rows, which are the newest ones. Example: with 10 entries,
        /// typing 3 shows the 3 newest, and a count at or above 10 shows all. Empty text or a
        /// negative number throws, and the error is only logged.
        /// </summary>
        private void DisplayNumText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int displayNum = int.Parse(DisplayNumText.Text);
                this.ExportTable.ItemsSource = reverseList.GetRange(0, Math.Min(displayNum, reverseList.Count));
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc.Message, exc);
            }
        }

        /// <summary>
        /// Digits only.
        /// </summary>
        private void DisplayNumText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!KeyInputCheck.CheckNumber(e))
            {
                e.Handled = true;
            }
        }
    }
}
