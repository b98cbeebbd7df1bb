/*
 * One organ–stain row with three selection flags. The flags raise PropertyChanged so bound check
 * boxes update; the two names are plain auto-properties and raise nothing. The copy constructor
 * copies all five values into a new object with no subscribers, so editing the copy leaves the
 * source untouched.
 */
using System.ComponentModel;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析モデルの一行（臓器と染色）と、臓器・染色・モデルそれぞれの選択
    /// </summary>
    public class AnalyzeModel : INotifyPropertyChanged
    {
        private bool organCheck;
        private bool stainCheck;
        private bool ideCheck;

        public event PropertyChangedEventHandler PropertyChanged;

        public AnalyzeModel()
        {
        }

        public AnalyzeModel(AnalyzeModel source)
        {
            OrganName = source.OrganName;
            StainName = source.StainName;
            // Copies the backing fields directly, so building the copy raises no PropertyChanged.
            organCheck = source.organCheck;
            stainCheck = source.stainCheck;
            ideCheck = source.ideCheck;
        }

        public string OrganName { get; set; }

        public string StainName { get; set; }

        public bool OrganCheck
        {
            get { return organCheck; }
            set
            {
                organCheck = value;
                // Raised on every set, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrganCheck"));
            }
        }

        public bool StainCheck
        {
            get { return stainCheck; }
            set
            {
                stainCheck = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StainCheck"));
            }
        }

        public bool IdeCheck
        {
            get { return ideCheck; }
            set
            {
                ideCheck = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IdeCheck"));
            }
        }
    }
}
