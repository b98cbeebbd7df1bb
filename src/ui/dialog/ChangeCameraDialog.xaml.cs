/*
 * Edits a list of camera entries, working on new CameraInfoData objects built from the caller's
 * list. The grid is bound to newCameraList, which Add, Delete and GetResult all share. Checking a
 * row unchecks the other rows. Save refuses to close while any row reports validation errors, and
 * key filtering limits the resolution columns to digits and periods.
 */
using CytoDetectViewer.core.model;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// changeCameraDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ChangeCameraDialog : Window
    {
        private ObservableCollection<CameraInfoData> newCameraList =
            new ObservableCollection<CameraInfoData>();
        public ChangeCameraDialog(ObservableCollection<CameraInfoData> cameraList)
        {

            InitializeComponent();
            foreach (CameraInfoData cameraInfoData in cameraList)
            {
                this.newCameraList.Add(new CameraInfoData(cameraInfoData));
            }
            this.cameraTable.ItemsSource = newCameraList;
        }

        /// <summary>
        /// A checked box is made unclickable and skipped by Tab, so the user cannot uncheck it
        /// directly. Select_Unchecked frees it again when its row loses the check. Other rows are
        /// unchecked only when the grid has a selected row. With no selected row, nothing else is
        /// cleared.
        /// </summary>
        private void Select_Checked(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).IsHitTestVisible = false;
            ((CheckBox)sender).IsTabStop = false;

            if (cameraTable.SelectedItem != null)
            {
                foreach (CameraInfoData cameraInfoData in newCameraList)
                {
                    if (cameraTable.SelectedItem != cameraInfoData)
                    {
                        cameraInfoData.Check = false;
                    }
                }
            }
        }

        private void Select_Unchecked(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).IsHitTestVisible = true;
            ((CheckBox)sender).IsTabStop = true;
        }
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            this.newCameraList.Add(new CameraInfoData());
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected row, or the last row if none is selected. An empty list is left
            // unchanged.
            object obj = this.cameraTable.SelectedItem;
            if (obj != null)
            {
                this.newCameraList.Remove((CameraInfoData)obj);
            }
            else
            {
                if (this.newCameraList.Count > 0)
                {
                    this.newCameraList.Remove(newCameraList[newCameraList.Count - 1]);
                }
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it, so no Close
            // call follows.
            this.DialogResult = false;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first row with errors. One such row is enough to keep the dialog open
            // and show a message that the input will not be saved.
            bool hasErrors = false;
            foreach (CameraInfoData cameraInfoData in newCameraList)
            {
                if (cameraInfoData.HasErrors)
                {
                    hasErrors = cameraInfoData.HasErrors;
                    break;
                }
            }
            if (hasErrors)
            {
                MessageBox.Show("入力項目にエラーがあるため、入力データは保存されません",
                    "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            this.DialogResult = true;
        }


        public ObservableCollection<CameraInfoData> GetResult()
        {
            // Returns the edited collection itself, including added and removed rows.
            return newCameraList;
        }

        private void cameraTable_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The check-box column has no header, so its keys pass unchecked, as do all keys when
            // there is no current cell.
            if((cameraTable.CurrentColumn?.Header as string)?.StartsWith("解像度") == true)
            {
                if (!CytoDetectViewer.common.KeyInputCheck.CheckNumber(e))
                {
                    if (!CytoDetectViewer.common.KeyInputCheck.CheckPeriod(e))
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }


}
