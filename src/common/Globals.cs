/*
 * Process-wide state read by the model objects: cell name lists keyed by organ, the current organ,
 * and the display encoding. Annotation reads all three on every DisplayJudgement get and set, so
 * changing OrganName or CytoEncoding changes the displayed names without touching stored
 * judgements.
 */
using CytoDetectViewer.core.model;
using System;
using System.Collections.Generic;
using System.IO;

namespace CytoDetectViewer.common
{
    /// <summary>
    /// アプリケーション全体で共有する状態（細胞名リスト、表示中の臓器、表示言語）
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// 臓器ごとの細胞名ファイル（&lt;臓器名&gt;.txt）を置くフォルダ（実行ファイルと同じ場所の CellName）
        /// </summary>
        public static string AppCellNameFolder
        {
            // Built from the executable's folder, not the working directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CellName"); }
        }

        public static Dictionary<string, CellNameDataList> OrganToCellNameList { get; set; } =
            new Dictionary<string, CellNameDataList>();

        public static string OrganName { get; set; }

        public static Annotation.CytoEncoding CytoEncoding { get; set; }

        /// <summary>
        /// 臓器の細胞名リスト。未知の臓器には空のリストを作って登録し、以後同じリストを返す
        /// </summary>
        public static CellNameDataList GetOrganToCellNameList(string organ)
        {
            // A null organ maps to the empty-string key, because Dictionary rejects null keys.
            organ = organ ?? string.Empty;
            CellNameDataList list;
            if (!OrganToCellNameList.TryGetValue(organ, out list))
            {
                // The empty list is registered at once, so rows added to it later are seen by
                // every caller that asks for the same organ.
                list = new CellNameDataList();
                OrganToCellNameList.Add(organ, list);
            }
            return list;
        }
    }
}
