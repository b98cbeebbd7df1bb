/*
 * Stores and restores objects of a type that XmlSerializer can handle as XML files, and compares
 * two such objects by serializing both to XML text. Loading and saving catch every exception, log
 * its message and return false instead of throwing, so callers must check the result.
 */
using CytoDetectViewer.common;
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CytoDetectViewer.core.fileio
{
    public class XmlFileUtility
    {
        public static bool LoadXmlFile<T>(string inputFilePath, out T o_data)
        {
            // Assigned first, so the out parameter holds default(T), such as null for a class,
            // whenever false is returned.
            o_data = default(T);

            try
            {
                // XML読み込みの設定
                XmlReaderSettings settingsReader = new XmlReaderSettings();

                // 設定を使ってXML読み込み
                using (XmlReader reader = XmlReader.Create(inputFilePath, settingsReader))
                {
                    // シリアライザの作成
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    // デシリアライズ（オブジェクトの復元）実行
                    o_data = (T)serializer.Deserialize(reader);

                    return true;
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x.Message);
                return false;
            }
        }

        /// <summary>
        /// XMLファイル保存
        /// </summary>
        public static bool SaveXmlFile<T>(string outputFilePath, T data)
        {
            // CreateDirectory builds any missing parent folders of the output path and does
            // nothing when they already exist.
            try
            {
                // 指定パスのディレクトリ作成
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputFilePath));

                // XML作成の設定
                XmlWriterSettings settingsWriter = new XmlWriterSettings();
                settingsWriter.NewLineHandling = NewLineHandling.Entitize;              // 改行コードはエンティティにして書き出し
                settingsWriter.Indent = true;                                           // インデント設定　
                settingsWriter.IndentChars = "  ";                                      // インデント文字（半角スペース2つ）
                // The declaration written to the file names Shift_JIS, and the reader in
                // LoadXmlFile takes its encoding from that declaration.
                settingsWriter.Encoding = Encoding.GetEncoding("Shift_JIS");
                
                // 設定を使ってXML書き込み
                using (XmlWriter writer = XmlWriter.Create(outputFilePath, settingsWriter))
                {
                    // シリアライザの作成
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    // シリアライズ（オブジェクトを書き込み）実行 → ファイルに設定情報が書き込まれる
                    serializer.Serialize(writer, data);

                    return true;
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x.Message);
                return false;
            }
        }


        public static bool EqualsObject<T>(T object1, T object2)
        {
            if (object1 == null)
            {
                // Two nulls count as equal and one null as unequal; in the next branch object1 is
                // known to be non-null, so it yields false.
                return (object2 == null);
            }
            else if (object2 == null)
            {
                return (object1 == null);
            }

            try
            {
                var sb1 = new StringBuilder();
                var sb2 = new StringBuilder();

                // XML作成の設定
                XmlWriterSettings settingsWriter = new XmlWriterSettings();

                // 設定を使ってXML書き込み
                using (XmlWriter writer1 = XmlWriter.Create(sb1, settingsWriter))
                {
                    using (XmlWriter writer2 = XmlWriter.Create(sb2, settingsWriter))
                    {
                        // シリアライザの作成
                        XmlSerializer serializer = new XmlSerializer(typeof(T));

                        // シリアライズ実行
                        serializer.Serialize(writer1, object1);
                        serializer.Serialize(writer2, object2);

                        // Two non-null objects count as equal only if their serialized texts have
                        // the same length and the StringBuilder Equals overload matches; different
                        // lengths, or a serialization exception logged below, yield false.
                        if (sb1.Length == sb2.Length)
                        {
                            return sb1.Equals(sb2);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x.Message);
            }

            return false;
        }
    }
}
