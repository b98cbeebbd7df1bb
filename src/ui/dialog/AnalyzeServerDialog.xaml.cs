/*
 * Edits a list of analysis server rows in the IpTable grid and returns them on Save. Add and
 * Delete change the collection the constructor sets as ItemsSource. GetResult reads that
 * collection back from the grid, so every handler relies on ItemsSource staying that
 * ObservableCollection. Checking a row clears its error mark, and key handling limits what can be
 * typed in each column.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// AnalyzeServerDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AnalyzeServerDialog : Window
    {
        /// <summary>
        /// The rows are copies, so Cancel leaves the caller's list as it was. Rows flagged with an
        /// error start unchecked and drawn in red. The color reaches all three text columns
        /// through their Foreground bindings.
        /// </summary>
        public AnalyzeServerDialog(ObservableCollection<AnalyzeServerData> iniList)
        {
            InitializeComponent();
            ObservableCollection<AnalyzeServerData> resultList = new ObservableCollection<AnalyzeServerData>(iniList.Select(x => new AnalyzeServerData(x)));
            IpTable.ItemsSource = resultList;
            foreach (AnalyzeServerData serverData in resultList)
            {
                if (serverData.Error)
                {
                    serverData.Check = false;
                    serverData.Color = System.Windows.Media.Brushes.Red;
                }
            }
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            AnalyzeServerData analyzeServerData = new AnalyzeServerData();
            // The list is read back from the grid, so this cast holds only while ItemsSource is
            // the collection set in the constructor.
            ObservableCollection<AnalyzeServerData> list = (ObservableCollection<AnalyzeServerData>)IpTable.ItemsSource;
            // Finds the highest server number in use, and the new row gets one more. Example:
            // numbers 1 and 3 give 4, so gaps are not reused. An empty list, or numbers all at or
            // below 0, give 1.
            int serverNum = 0;
            foreach (AnalyzeServerData serverData in list)
            {
                if (serverNum < serverData.ServerNum)
                {
                    serverNum = serverData.ServerNum;
                }
            }
            if (serverNum < 1)
            {
                serverNum = 1;
            }
            else
            {
                serverNum++;
            }

            analyzeServerData.ServerNum = serverNum;
            list.Add(analyzeServerData);
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<AnalyzeServerData> list = (ObservableCollection<AnalyzeServerData>)IpTable.ItemsSource;
            // Removes the selected row. With no selection the last row is removed, and an empty
            // list is left as it is.
            object obj = IpTable.SelectedItem;
            if (obj != null)
            {
                list.Remove(((AnalyzeServerData)obj));
            }
            else
            {
                if (list.Count > 0)
                {
                    list.Remove(list[list.Count - 1]);
                }
            }
        }


        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ObservableCollection<AnalyzeServerData> GetResult()
        {
            // Adds the grid's own row objects, not new ones, so the caller receives the same
            // instances the grid edited.
            ObservableCollection<AnalyzeServerData> result =
                new ObservableCollection<AnalyzeServerData>();
            foreach (AnalyzeServerData analyzeServerData in (ObservableCollection<AnalyzeServerData>)IpTable.ItemsSource)
            {
                if (!string.IsNullOrEmpty(analyzeServerData.ServerNum.ToString()))
                {
                    result.Add(analyzeServerData);
                }
            }

            return result;
        }

        private void Select_Checked(object sender, RoutedEventArgs e)
        {
            // Checking a row again undoes what the constructor set for a row with an error: the
            // Error flag, ngCnt and the red text color.
            AnalyzeServerData analyzeServerData = (AnalyzeServerData)((CheckBox)sender).DataContext;
            analyzeServerData.Error = false;
            analyzeServerData.ngCnt = 0;
            analyzeServerData.Color = System.Windows.Media.Brushes.Black;


        }

        private void Select_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Columns are told apart by their header text, so these strings must match the headers in
        /// the XAML. Port and server number accept digits only. The IP address column also accepts
        /// periods. With no current cell no key is filtered.
        /// </summary>
        private void IpTable_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((string)IpTable.CurrentColumn?.Header == "サーバ番号" || (string)IpTable.CurrentColumn?.Header == "ポート番号")
            {
                if (!KeyInputCheck.CheckNumber(e))
                {
                    e.Handled = true;
                    return;
                }
            }
            else if ((string)IpTable.CurrentColumn?.Header == "IPアドレス")
            {
                if (!KeyInputCheck.CheckNumber(e) && !KeyInputCheck.CheckPeriod(e))
                {
                    e.Handled = true;
                    return;
                }
            }


        }

    }

}
