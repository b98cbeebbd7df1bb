/*
 * A line of the count file, written by CountInfoSerializer as Name, Number, Ratio in that order.
 */
namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// カウントファイルの一行（細胞名、個数、比率）
    /// </summary>
    public class CountData
    {
        public string Name { get; set; }

        public int Number { get; set; }

        public string Ratio { get; set; }
    }
}
