/*
 * Analysis settings held as text, plus a fixed, ordered set of parameter slots. The constructor
 * always creates the same 11 ParameterData entries, so a reader can fill them by position.
 */
using System.Collections.Generic;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// script.sh から読み込んだ解析設定
    /// </summary>
    public class ScriptData
    {
        public string StainName { get; set; }

        public string OrganName { get; set; }

        public string HistSize { get; set; }

        public string HistInterval { get; set; }

        public string ModelName { get; set; }

        public string HPModelName { get; set; }

        public int TrimmingSelectIndex { get; set; }

        public string GridInterval { get; set; }

        public string ParamCutoff { get; set; }

        public List<ParameterData> ParameterList { get; set; } = new List<ParameterData>();

        /// <summary>
        /// 既定のパラメータ（No 1,2,3,5,6,7,B,C,D,E,F の 11 個）を用意する。ScriptSerializer.Load はこの順に値を入れる
        /// </summary>
        public ScriptData()
        {
            // The numbering skips 4, 8, 9 and A. Changing this array changes which slot each value
            // read by position lands in.
            foreach (string no in new[] { "1", "2", "3", "5", "6", "7", "B", "C", "D", "E", "F" })
            {
                ParameterList.Add(new ParameterData() { No = no });
            }
        }
    }
}
