/*
 * A dialog whose Editor property is the binding source: on Load the dialog becomes its own
 * DataContext, and Accept sets DialogResult to true. EnumBooleanConverter lets a bool binding
 * stand for one enum member, named by the converter parameter.
 */
using System.Windows;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// CytoEditorDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CytoEditorDialog : Window
    {
        public string Editor { get; set; }

        public CytoEditorDialog()
        {
            InitializeComponent();
        }

        private void InitializeDialog()
        {
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeDialog();
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }

    public class EnumBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // If the value is not a defined member, or the parameter is not a string, the result
            // is UnsetValue rather than false. Example: with parameter "A", a value of A gives
            // true and any other defined member gives false.
            if (System.Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            object parameterValue = System.Enum.Parse(value.GetType(), parameterString);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, System.Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            // A false value writes nothing back, so only a control turning true sets the source,
            // to the member named by the parameter. Enum.Parse throws if the parameter names no
            // member.
            if (parameterString == null || value.Equals(false))
                return DependencyProperty.UnsetValue;

            return System.Enum.Parse(targetType, parameterString);
        }
    }
}
