/*
 * Asks the user for consent with three buttons, each of which stores one answer code and closes
 * the window with DialogResult true. The caller reads the code with GetResult after ShowDialog
 * returns.
 */
using System.Windows;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// AgreeUseInfoDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AgreeUseInfoDialog : Window
    {
        /// <summary>同意しない</summary>
        public const int NON_AGREE = 0;
        /// <summary>今後すべて同意する</summary>
        public const int AGREE_ALL = 1;
        /// <summary>今回のみ同意する</summary>
        public const int AGREE_IND = 2;

        private int result = NON_AGREE;

        public AgreeUseInfoDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選ばれた回答。選ばずに閉じたときは NON_AGREE
        /// </summary>
        public int GetResult()
        {
            return result;
        }

        private void Choose(int answer)
        {
            result = answer;
            // Setting DialogResult closes the modal window, so even refusal makes ShowDialog
            // return true; callers must check GetResult rather than the dialog result.
            this.DialogResult = true;
        }

        private void agreeAllButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(AGREE_ALL);
        }

        private void agreeIndButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(AGREE_IND);
        }

        private void nonAgreeButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(NON_AGREE);
        }
    }
}
