/*
 * A list of AnalyzeModel rows with three lookups that narrow it by organ and stain. Each lookup
 * returns the list's own row objects in list order, not copies. Where an organ or stain repeats,
 * the earliest row stands for the group.
 */
using System.Collections.Generic;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析モデルの一覧。検索はリスト自身の行を返すので、行への変更はリストに残る
    /// </summary>
    public class AnalyzeModelList : List<AnalyzeModel>
    {
        /// <summary>
        /// 臓器ごとに最初の一行
        /// </summary>
        public List<AnalyzeModel> GetOnlyOrganList()
        {
            List<AnalyzeModel> result = new List<AnalyzeModel>();
            foreach (AnalyzeModel model in this)
            {
                // Rows (Lung,A), (Lung,B), (Liver,A) give the first Lung row and the Liver row.
                if (!result.Exists(x => x.OrganName == model.OrganName))
                {
                    result.Add(model);
                }
            }
            return result;
        }

        /// <summary>
        /// 臓器の染色ごとに最初の一行
        /// </summary>
        public List<AnalyzeModel> GetSameStainAnalyzeModel(string organName)
        {
            List<AnalyzeModel> result = new List<AnalyzeModel>();
            foreach (AnalyzeModel model in this)
            {
                // With organName "Lung", rows (Lung,A), (Lung,A), (Lung,B) give the first (Lung,A)
                // row and the (Lung,B) row.
                if (model.OrganName == organName && !result.Exists(x => x.StainName == model.StainName))
                {
                    result.Add(model);
                }
            }
            return result;
        }

        /// <summary>
        /// 臓器と染色が一致するすべての行
        /// </summary>
        public List<AnalyzeModel> GetAnalyzeModelInOrganAndStain(string organName, string stainName)
        {
            // Empty when nothing matches. A null name matches only rows whose name is also null.
            return FindAll(x => x.OrganName == organName && x.StainName == stainName);
        }
    }
}
