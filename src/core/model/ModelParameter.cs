/*
 * A plain settings object gathered for one analysis request: model names, histogram and grid
 * values as text, selection indexes, marking and exclusion cell lists, and free parameters.
 * Several numeric settings are strings, so whoever fills or reads them does the checking.
 * ParameterList starts empty, while MarkingList and ExcludeList stay null until assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析サーバに送る解析モデルの設定
    /// </summary>
    public class ModelParameter
    {
        public string ModelName { get; set; }

        public string HPModelName { get; set; }

        public string MeanImageFileName { get; set; }

        public string HistSize { get; set; }

        public string HistInterval { get; set; }

        public int TrimmingSelectIndex { get; set; }

        public string GridInterval { get; set; }

        public int TargetCorrectionIndex { get; set; }

        /// <summary>
        /// 異常判定の対象とする細胞
        /// </summary>
        public ObservableCollection<CheckCellData> MarkingList { get; set; }

        /// <summary>
        /// 除外する細胞
        /// </summary>
        public ObservableCollection<CheckCellData> ExcludeList { get; set; }

        /// <summary>
        /// 標本サイズ（WSI の表示モード）
        /// </summary>
        public string Wsi { get; set; }

        public string ParamCutoff { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add to it without creating one.
        /// </summary>
        public List<ParameterData> ParameterList { get; set; } = new List<ParameterData>();

        public string PortalFileName { get; set; }
    }
}
