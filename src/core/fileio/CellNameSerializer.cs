/*
 * Converts cell name lists to and from tab-separated Shift_JIS text, one file per organ.
 * LoadDirectory fills organToCellNameList from every .txt file in a folder. Save writes only
 * cellNameDataList, so a caller sets that field to one organ's list before saving it under that
 * organ's file name. The flag columns are written as "True"/"False" and read back with bool.Parse.
 */
using CytoDetectViewer.core.model;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CytoDetectViewer.core.fileio
{
    /// <summary>
    /// 臓器ごとの細胞名ファイル（&lt;臓器名&gt;.txt、Shift_JIS）を読み書きする。一行が一つの細胞で、タブ区切りの
    /// 英語名、和名、略称、キー表示、混在表示の英語・和名・略称のチェック、色
    /// </summary>
    public class CellNameSerializer
    {
        private static readonly Encoding FILE_ENCODING = Encoding.GetEncoding("Shift_JIS");

        public Dictionary<string, CellNameDataList> organToCellNameList = new Dictionary<string, CellNameDataList>();

        public CellNameDataList cellNameDataList = new CellNameDataList();

        /// <summary>
        /// フォルダのすべての .txt を、ファイル名を臓器名として読み込む
        /// </summary>
        public void LoadDirectory(string folder)
        {
            // A fresh dictionary on each call, so organs whose files are gone drop out and any
            // dictionary a caller already holds is left unchanged.
            organToCellNameList = new Dictionary<string, CellNameDataList>();
            foreach (string file in Directory.GetFiles(folder, "*.txt"))
            {
                // The file name without .txt becomes the key, so Lung.txt is stored under "Lung".
                organToCellNameList[Path.GetFileNameWithoutExtension(file)] = Load(file);
            }
        }

        private CellNameDataList Load(string filePath)
        {
            CellNameDataList list = new CellNameDataList();
            foreach (string line in File.ReadAllLines(filePath, FILE_ENCODING))
            {
                string[] items = line.Split('\t');
                // Lines with fewer than eight fields, blank lines included, are skipped; fields
                // after the eighth are ignored.
                if (items.Length < 8)
                {
                    continue;
                }
                // bool.Parse takes "True"/"true" and "False"/"false" and throws on anything else,
                // which stops the load of that file and of the whole folder.
                list.Add(new CellNameData()
                {
                    English = items[0],
                    Japanese = items[1],
                    Abbreviation = items[2],
                    NumericText = items[3],
                    CheckEn = bool.Parse(items[4]),
                    CheckJp = bool.Parse(items[5]),
                    CheckAb = bool.Parse(items[6]),
                    Color = items[7],
                });
            }
            return list;
        }

        /// <summary>
        /// cellNameDataList を一つの臓器のファイルとして書き出す
        /// </summary>
        public void Save(string filePath)
        {
            List<string> lines = new List<string>();
            foreach (CellNameData cell in cellNameDataList)
            {
                // string.Join formats the booleans as "True" or "False", which is what bool.Parse
                // reads back.
                lines.Add(string.Join("\t", cell.English, cell.Japanese, cell.Abbreviation, cell.NumericText,
                    cell.CheckEn, cell.CheckJp, cell.CheckAb, cell.Color));
            }
            // Overwrites the file; an empty list gives an empty file.
            File.WriteAllLines(filePath, lines, FILE_ENCODING);
        }
    }
}
