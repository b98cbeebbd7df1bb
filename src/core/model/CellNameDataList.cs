using System.Collections.Generic;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 一つの臓器の細胞名リスト
    /// </summary>
    public class CellNameDataList : List<CellNameData>
    {
    }
}
