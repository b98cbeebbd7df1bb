/*
 * Key filters for numeric text boxes, called from key event handlers. They look only at e.Key and
 * leave setting e.Handled to the caller.
 */
using System.Windows.Input;

namespace CytoDetectViewer.common
{
    /// <summary>
    /// 入力欄で受け付けるキーの判定
    /// </summary>
    public static class KeyInputCheck
    {
        /// <summary>
        /// 数字キー（メイン行とテンキー）と、入力に必要な編集キーなら true
        /// </summary>
        public static bool CheckNumber(KeyEventArgs e)
        {
            Key key = e.Key;
            // The range tests rely on D0–D9 and NumPad0–NumPad9 being consecutive Key values.
            // Modifier keys are not examined.
            return (Key.D0 <= key && key <= Key.D9) || (Key.NumPad0 <= key && key <= Key.NumPad9)
                || key == Key.Back || key == Key.Delete || key == Key.Tab || key == Key.Enter
                || key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down;
        }

        /// <summary>
        /// ピリオドキー（メイン行とテンキー）なら true
        /// </summary>
        public static bool CheckPeriod(KeyEventArgs e)
        {
            // OemPeriod is the main-row period key and Decimal is the keypad one.
            return e.Key == Key.OemPeriod || e.Key == Key.Decimal;
        }
    }
}
