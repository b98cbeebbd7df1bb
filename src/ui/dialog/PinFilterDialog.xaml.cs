/*
 * Shows a PinFilter's items as a checklist and relays each item's PropertyChanged as a change of
 * Filter, so a listener can refilter while the dialog is open. Filter is set before showing, and
 * Window_Closed unhooks the items again.
 */
using System.ComponentModel;
using System.Windows;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// PinFilterDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PinFilterDialog : Window, INotifyPropertyChanged
    {
        private PinFilter filter;

        /// <summary>
        /// チェックが変わるたびに発生する（開いている間に表示を更新するため）
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public PinFilterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 編集するフィルタ。設定時に項目を一覧に表示し、項目の変更を購読する
        /// </summary>
        public PinFilter Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                // Items are hooked as they stand at assignment, so items added to the list later
                // are not hooked; assigning null throws here.
                foreach (CheckedListItem<string> item in filter.Items)
                {
                    item.PropertyChanged += item_PropertyChanged;
                }
                itemList.ItemsSource = filter.Items;
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The reported property name is always Filter, whichever item or item property
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Filter"));
        }

        /// <summary>
        /// フィルタは閉じた後も使われるので、購読を外す
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            if (filter != null)
            {
                foreach (CheckedListItem<string> item in filter.Items)
                {
                    item.PropertyChanged -= item_PropertyChanged;
                }
            }
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window; the check states already live on the filter's items, so nothing
            // is copied back.
            this.DialogResult = true;
        }
    }
}
