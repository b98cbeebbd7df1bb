/*
 * One camera resolution row edited as text. Setting Resolution parses the text, sets or clears the
 * error message, and raises PropertyChanged then ErrorsChanged, so WPF bindings that use
 * INotifyDataErrorInfo can show the message beside the field. HasErrors and GetErrors report only
 * this one property.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// カメラ（光学系）の解像度の一行。解像度は正の数でなければエラー
    /// </summary>
    public class CameraInfoData : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private const string RESOLUTION_ERROR = "解像度には正の数を入力してください";

        private bool check;
        private string resolution;
        private string resolutionError;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public CameraInfoData()
        {
            // Goes through the setter, so a new row starts with the error set, because an empty
            // string does not parse.
            Resolution = string.Empty;
        }

        public CameraInfoData(CameraInfoData source)
        {
            check = source.check;
            // Goes through the setter, so the copy re-validates and its error state follows its
            // text.
            Resolution = source.resolution;
        }

        public bool Check
        {
            get { return check; }
            set
            {
                check = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Check"));
            }
        }

        public string Resolution
        {
            get { return resolution; }
            set
            {
                resolution = value;
                double number;
                // Parses with the current culture, so the decimal separator follows the user's
                // settings. "0", "-1", "abc" and null are rejected; "0.5" is accepted where the
                // separator is a period.
                bool valid = double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number) && number > 0;
                resolutionError = valid ? null : RESOLUTION_ERROR;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Resolution"));
                // Raised on every set, even when the error state does not change.
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("Resolution"));
            }
        }

        public bool HasErrors
        {
            get { return resolutionError != null; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name asks for the whole object's errors, which here means the
            // resolution error.
            if (resolutionError != null && (string.IsNullOrEmpty(propertyName) || propertyName == "Resolution"))
            {
                return new[] { resolutionError };
            }
            // Null means the property has no errors.
            return null;
        }
    }
}
