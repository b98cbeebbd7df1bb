/*
 * Looks up a cell by its English name and returns either its name in a chosen encoding or its
 * parsed color. Both methods accept a null list and a missing cell and fall back instead of
 * failing. The lookup uses the first row whose English name is exactly equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 英語名から細胞名リストの表記と色を引く
    /// </summary>
    public static class CellNameDataListHelper
    {
        /// <summary>
        /// 英語名の細胞を指定の表記で返す。Mixed はチェックされた表記を "/" でつなぐ。
        /// リストが無い、または名前が無いときは英語名のまま
        /// </summary>
        public static string CellNameInEncoding(CellNameDataList list, Annotation.CytoEncoding encoding, string english)
        {
            CellNameData cell = (list != null) ? list.Find(x => x.English == english) : null;
            if (cell == null)
            {
                // A name with no row in the list comes back as given.
                return english;
            }

            switch (encoding)
            {
                case Annotation.CytoEncoding.Japanese:
                    // The stored field is returned even when empty; there is no fallback to
                    // English.
                    return cell.Japanese;
                case Annotation.CytoEncoding.Abbreviation:
                    return cell.Abbreviation;
                case Annotation.CytoEncoding.Mixed:
                    List<string> names = new List<string>();
                    if (cell.CheckEn) names.Add(cell.English);
                    if (cell.CheckJp) names.Add(cell.Japanese);
                    if (cell.CheckAb) names.Add(cell.Abbreviation);
                    // Joins in the fixed order English, Japanese, abbreviation. With CheckEn and
                    // CheckAb set, "Neutrophil" and "Neu" give "Neutrophil/Neu"; with no flag set,
                    // the English name is returned.
                    return (names.Count > 0) ? string.Join("/", names) : english;
                default:
                    // English and any other value give the row's English name.
                    return cell.English;
            }
        }

        /// <summary>
        /// 英語名の細胞の色。細胞が無い、または色が読めないときは fallback
        /// </summary>
        public static Color CellColorInEnglish(CellNameDataList list, string english, Color fallback)
        {
            CellNameData cell = (list != null) ? list.Find(x => x.English == english) : null;
            if (cell == null || string.IsNullOrEmpty(cell.Color))
            {
                return fallback;
            }

            try
            {
                // ColorConverter takes color names and "#" hex strings; the boxed result is
                // unboxed to Color.
                return (Color)ColorConverter.ConvertFromString(cell.Color);
            }
            catch (FormatException)
            {
                // A FormatException from an unreadable string gives the fallback color.
                return fallback;
            }
        }
    }
}
