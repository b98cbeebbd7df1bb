/*
 * One cell name row as held in an organ's tab-separated file: three spellings, a pad key label,
 * three flags that pick the spellings shown in Mixed display, and a color string that
 * CellNameDataListHelper.CellColorInEnglish parses.
 */
namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 細胞名リストの一行（英語名、和名、略称、パッドのキー表示、混在表示で使う表記、ピンの色）
    /// </summary>
    public class CellNameData
    {
        public string English { get; set; }

        public string Japanese { get; set; }

        public string Abbreviation { get; set; }

        /// <summary>
        /// パッドのキーボタンの表示（"1" など）
        /// </summary>
        public string NumericText { get; set; }

        /// <summary>
        /// Read only for Mixed display; if all three flags are false, Mixed shows the English name.
        /// </summary>
        public bool CheckEn { get; set; }

        public bool CheckJp { get; set; }

        public bool CheckAb { get; set; }

        /// <summary>
        /// ピンの色（"Red"、"#FF00FF00" など）
        /// </summary>
        public string Color { get; set; }
    }
}
