namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析パラメータ（スクリプトのキーは "param" + No）
    /// </summary>
    public class ParameterData
    {
        public string No { get; set; }

        public double Value { get; set; }
    }
}
