/*
 * One export history row: when an image was sent, its file name, and the organ, stain and model
 * used. All five are plain properties, so XmlSerializer writes them all.
 */
using System;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析サーバに送った解析の履歴の一行
    /// </summary>
    public class ExportHistoryData
    {
        public DateTime ExportDate { get; set; }

        public string ImageFileName { get; set; }

        public string OrganName { get; set; }

        public string StainName { get; set; }

        public string ModelName { get; set; }
    }
}
