/*
 * An image to analyze, given by its folder path, folder name and file name; plain data with no
 * logic.
 */
namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 解析する画像（フォルダのパスと名前、画像ファイル名）
    /// </summary>
    public class ImageTableData
    {
        public string DirectoryPath { get; set; }

        public string DirectoryName { get; set; }

        public string FileName { get; set; }
    }
}
