/*
 * Edits one Annotation in a modal window. The caller sets Annotation and the read-only flags,
 * Window_Loaded fills the cell name choices for the current organ and binds the window to itself,
 * and the accept button pushes pending edits, validates them and sets PinColor from the organ's
 * list. The caller then reads the edited annotation and IsNewCytoName.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using System.Windows;
using System.Windows.Controls;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// PinEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PinEditDialog : Window
    {
        /// <summary>
        /// 編集するアノテーション。表示前に設定する
        /// </summary>
        public Annotation Annotation { get; set; }

        public bool IsProbabilityReadOnly { get; set; }

        public bool IsPersonReadOnly { get; set; }

        /// <summary>
        /// OK 時の細胞名が臓器の細胞名リストのどの表記にも無ければ true
        /// </summary>
        public bool IsNewCytoName { get; private set; }

        public PinEditDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プロパティは表示前に設定されるので、Loaded で一覧・読み取り専用・DataContext を反映する
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CellNameDataList list = Globals.GetOrganToCellNameList(Globals.OrganName);
            // Each choice is a cell's English name shown in the current Globals.CytoEncoding, so
            // the combo shows names in the same form the pins use.
            cellNameBox.ItemsSource = list.ConvertAll(cell =>
                CellNameDataListHelper.CellNameInEncoding(list, Globals.CytoEncoding, cell.English));
            probabilityBox.IsReadOnly = IsProbabilityReadOnly;
            personBox.IsReadOnly = IsPersonReadOnly;
            this.DataContext = this;
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            // Enter キー（IsDefault）ではフォーカスが移らず LostFocus が起きないので、入力中の値をここで反映する
            cellNameBox.GetBindingExpression(ComboBox.TextProperty).UpdateSource();
            probabilityBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            personBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Empty or whitespace-only names are refused and the dialog stays open; it closes only
            // after both checks pass.
            if (string.IsNullOrWhiteSpace(Annotation.Judgement))
            {
                MessageBox.Show(this, "細胞名を入力してください。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // This check runs after UpdateSource, so an error from the value just pushed is seen.
            if (Validation.GetHasError(probabilityBox))
            {
                MessageBox.Show(this, "確率には数値を入力してください。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // DisplayJudgement の設定でどの表記の既知の名前も英語名になっているので、英語名だけを調べる
            CellNameDataList list = Globals.GetOrganToCellNameList(Globals.OrganName);
            // A name not in the organ's list, such as a newly typed one, gives true, and the
            // caller decides what to do with it.
            IsNewCytoName = !list.Exists(x => x.English == Annotation.Judgement);
            // The current PinColor is passed in alongside the name, and the returned colour
            // replaces it.
            Annotation.PinColor = CellNameDataListHelper.CellColorInEnglish(list, Annotation.Judgement, Annotation.PinColor);
            // Reached only after validation, so a true dialog result means Annotation holds
            // accepted values.
            this.DialogResult = true;
        }
    }
}
