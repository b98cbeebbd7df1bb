/*
 * Writes one tab-separated line per CountData (name, count, ratio) to count.txt in the given
 * folder, overwriting any existing file. Lines follow the dictionary's enumeration order, and the
 * keys themselves are not written.
 */
using CytoDetectViewer.core.model;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CytoDetectViewer.core.fileio
{
    /// <summary>
    /// 細胞名ごとの個数と比率をカウントファイル（count.txt、Shift_JIS、タブ区切り）に書き出す
    /// </summary>
    public class CountInfoSerializer
    {
        public const string COUNT_FILE_NAME = "count.txt";

        public void Save(string folder, Dictionary<string, CountData> counts)
        {
            List<string> lines = new List<string>();
            foreach (CountData data in counts.Values)
            {
                // Ratio is already text, so its number format is set by whoever fills CountData.
                lines.Add(string.Join("\t", data.Name, data.Number, data.Ratio));
            }
            File.WriteAllLines(Path.Combine(folder, COUNT_FILE_NAME), lines, Encoding.GetEncoding("Shift_JIS"));
        }
    }
}
