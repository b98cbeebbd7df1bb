/*
 * One pin on the image: its position, the judged cell name stored as the English name,
 * probability, color and last editor. DisplayJudgement translates between the stored English name
 * and the text the user sees, using the current organ's list and encoding from Globals.
 * IsEquivalentTo and Clone let history entries be compared and copied.
 */
using CytoDetectViewer.common;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 画像上の一つの細胞のアノテーション（ピン）。判定名は英語名で保持する
    /// </summary>
    public class Annotation : ICloneable
    {
        /// <summary>
        /// 細胞名の表示形式。Mixed は細胞名リストでチェックされた表記を並べる
        /// </summary>
        public enum CytoEncoding
        {
            Mixed,
            English,
            Japanese,
            Abbreviation
        }

        public int Number { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// 判定した細胞名（英語名）
        /// </summary>
        public string Judgement { get; set; }

        /// <summary>
        /// 現在の臓器と表示形式での判定名。設定時は表示名またはいずれかの表記が一致する細胞の英語名を、無ければ値をそのまま保持する
        /// </summary>
        [XmlIgnore]
        public string DisplayJudgement
        {
            get
            {
                // A judgement with no row in the current organ's list is shown as stored.
                return CellNameDataListHelper.CellNameInEncoding(
                    Globals.GetOrganToCellNameList(Globals.OrganName), Globals.CytoEncoding, Judgement);
            }
            set
            {
                CellNameDataList list = Globals.GetOrganToCellNameList(Globals.OrganName);
                // Matching any of the three spellings, or the current display text, lets the
                // setter accept what the getter shows. For example, in Mixed with English and
                // abbreviation checked, "Neutrophil/Neu" finds the Neutrophil row. The first
                // matching row wins.
                CellNameData cell = list.Find(x => x.English == value || x.Japanese == value || x.Abbreviation == value
                    || CellNameDataListHelper.CellNameInEncoding(list, Globals.CytoEncoding, x.English) == value);
                // Text that matches no row is kept as typed and later shown unchanged.
                Judgement = (cell != null) ? cell.English : value;
            }
        }

        public double Probability { get; set; }

        public Color PinColor { get; set; }

        /// <summary>
        /// 最後に編集した人
        /// </summary>
        public string LastPerson { get; set; }

        /// <summary>
        /// 一つ前の履歴から変更されたアノテーション
        /// </summary>
        [XmlIgnore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// 履歴の変更対象（位置、判定、確率）が同じなら true
        /// </summary>
        public bool IsEquivalentTo(Annotation other)
        {
            // Number, PinColor and LastPerson are not compared, so a change to only those counts
            // as equivalent. Probability is compared with exact equality.
            return other != null && X == other.X && Y == other.Y
                && Judgement == other.Judgement && Probability == other.Probability;
        }

        public object Clone()
        {
            // A shallow copy, but every member is a value type or an immutable string, so the
            // clone shares nothing that can change. IsDirty is copied too.
            return MemberwiseClone();
        }

        public static List<Annotation> CopyCollection(List<Annotation> annotations)
        {
            // Builds a new list of clones, so editing the result leaves the source entries
            // unchanged; a null list throws.
            return annotations.ConvertAll(x => (Annotation)x.Clone());
        }
    }
}
