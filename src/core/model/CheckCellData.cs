/*
 * A cell name with its check state, as held in ModelParameter's marking and exclusion lists.
 */
namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析の対象または除外として選べる細胞名
    /// </summary>
    public class CheckCellData
    {
        public bool Check { get; set; }

        public string CellName { get; set; }
    }
}
