/*
 * One analysis server row: number, address, port, failure count, check state, error flag and text
 * brush. Check and Color raise PropertyChanged for binding; the other members are plain. Color is
 * not written to XML, so a loaded row shows the default black brush.
 */
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析サーバの一行。Error のサーバは選択を外して赤字で表示する
    /// </summary>
    public class AnalyzeServerData : INotifyPropertyChanged
    {
        private bool check;
        /// <summary>
        /// Also the value every deserialized row gets, since Color is not saved.
        /// </summary>
        private Brush color = Brushes.Black;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 接続に失敗した回数
        /// </summary>
        public int ngCnt;

        public AnalyzeServerData()
        {
        }

        public AnalyzeServerData(AnalyzeServerData source)
        {
            ngCnt = source.ngCnt;
            ServerNum = source.ServerNum;
            IpAddress = source.IpAddress;
            PortNum = source.PortNum;
            check = source.check;
            // The source and the copy share the same Brush instance.
            color = source.color;
            Error = source.Error;
        }

        public int ServerNum { get; set; }

        public string IpAddress { get; set; }

        public int PortNum { get; set; }

        public bool Check
        {
            get { return check; }
            set
            {
                check = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Check"));
            }
        }

        /// <summary>
        /// 文字色（保存しない）
        /// </summary>
        [XmlIgnore]
        public Brush Color
        {
            get { return color; }
            set
            {
                color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Color"));
            }
        }

        /// <summary>
        /// Setting this changes neither Check nor Color; those are set separately.
        /// </summary>
        public bool Error { get; set; }
    }
}
