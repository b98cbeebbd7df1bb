/*
 * Holds one AnnotationHistory and moves it between memory and XML, either through a file via
 * XmlFileUtility or through a string via XmlSerializer, so clipboard text and files share one
 * format. Loads replace the held history only on success. The load and save methods report failure
 * by returning false.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using System;
using System.IO;
using System.Xml.Serialization;

namespace CytoDetectViewer.core.fileio
{
    /// <summary>
    /// アノテーションファイル（AnnotationHistory 全体の XML）とクリップボード用の同じ形式のテキストを読み書きする
    /// </summary>
    public class AnnotationSerializer
    {
        /// <summary>
        /// Starts as an empty history, so both save methods work before any load.
        /// </summary>
        public AnnotationHistory AnnotationHistory { get; set; } = new AnnotationHistory();

        public bool LoadFromFile(string filePath)
        {
            AnnotationHistory history;
            if (XmlFileUtility.LoadXmlFile(filePath, out history))
            {
                // Only a successful load replaces the history; on failure the previous one stays.
                AnnotationHistory = history;
                return true;
            }
            return false;
        }

        public bool SaveToFile(string filePath)
        {
            return XmlFileUtility.SaveXmlFile(filePath, AnnotationHistory);
        }

        public bool LoadFromText(string text)
        {
            try
            {
                using (StringReader reader = new StringReader(text))
                {
                    // Assigned only after deserialization finishes, so an exception leaves the
                    // previous history in place.
                    AnnotationHistory = (AnnotationHistory)new XmlSerializer(typeof(AnnotationHistory)).Deserialize(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                // The error is logged and turned into false, so callers see only the return value.
                Logger.Instance.Error(e.Message, e);
                return false;
            }
        }

        public bool SaveToText(out string text)
        {
            // An out parameter must be set on every path; after a failure the caller gets null.
            text = null;
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(typeof(AnnotationHistory)).Serialize(writer, AnnotationHistory);
                    // The text holds the whole XML document; with a StringWriter, XmlSerializer
                    // declares utf-16 in the XML header.
                    text = writer.ToString();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// 空のファイルを作る（保存済みの編集を示す "_new" ファイル）
        /// </summary>
        public void CreateFile(string filePath)
        {
            // Disposing at once closes the handle, so the file is not left locked; an existing
            // file is cut to zero length.
            File.Create(filePath).Dispose();
        }
    }
}
