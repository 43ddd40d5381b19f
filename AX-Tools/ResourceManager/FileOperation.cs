/*
 * Reads and writes files: it turns XML into an object of a given class and back through
 * XmlSerializer, writes a list of text lines, and lists the files in a directory. Every method
 * catches all exceptions and reports failure as null, false or nothing, so callers must check
 * results rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace ResourceManager
{
    public static class FileOperation
    {
        private const string Delimiters = ",";

        /// <summary> XMLファイルを読み込みクラスへ変換する </summary>
        public static T LoadXmlFile<T>(String filePath, string EncodingName = "UTF-8") where T : class
        {
            T returnXml = default(T);

            try
            {
                var serializer = new XmlSerializer(typeof(T));

                using (var sr = new StreamReader(filePath, System.Text.Encoding.GetEncoding(EncodingName)))
                {
                    returnXml = (T)serializer.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, an unknown encoding name or XML that does
                // not fit T, yields null, because T is a reference type.
                returnXml = default(T);
            }

            return returnXml;
        }

        /// <summary> XMLファイルを読み込みクラスへ変換する(FileStream) </summary>
        public static T LoadXmlFile<T>(Stream stream, string EncodingName = "UTF-8") where T : class
        {
            T returnXml = default(T);

            try
            {
                var serializer = new XmlSerializer(typeof(T));

                // Disposing the StreamReader at the end of the using block also closes the
                // caller's stream by default.
                using (var sr = new StreamReader(stream, System.Text.Encoding.GetEncoding(EncodingName)))
                {
                    returnXml = (T)serializer.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                returnXml = default(T);
            }

            return returnXml;
        }

        /// <summary> XMLファイルを保存する </summary>
        public static void SaveFile<T>(string filePath, T data, string EncodingName = "UTF-8")
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));

                // Passing false for append overwrites an existing file. Exceptions are caught and
                // dropped, so the caller cannot tell whether the save took place.
                using (var sw = new StreamWriter(filePath, false, System.Text.Encoding.GetEncoding(EncodingName)))
                {
                    serializer.Serialize(sw, data); 
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    
        /// <summary>
        /// 指定したパスにあるファイルをセーブする
        /// </summary>
        /// <param name="filename">ファイルパス</param>
        /// <param name="dataList">書き込む行のリスト</param>
        /// <param name="EncodingName">エンコーディング名</param>
        /// <returns>成否</returns>
        public static bool SaveFile(string filename,List<string> dataList, string EncodingName = "Shift_JIS")
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                   // シリアライズ
                   using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.GetEncoding(EncodingName)))
                    {
                        // Every line, the last included, is followed by the writer's NewLine, so
                        // the file ends with a line break; an empty list gives an empty file.
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            sw.Write(dataList[i]);
                            sw.Write(sw.NewLine);
                        }
                        sw.Close();
                    }
                    
                }
                return true;
            }
            catch (Exception)
            {
                // A null list, an unknown encoding name or any I/O error all end here as false.
                return false;
            }
        }
     
        public static FileInfo[] GetDirectoryFiles(string path, string searchPattern = "*")
        {
            try
            {
                var d = new DirectoryInfo(path);
                // Returns only the files in the top directory that match the pattern, with "*"
                // matching all of them. A missing or inaccessible directory, or an invalid path,
                // returns null instead of throwing.
                return d.GetFiles(searchPattern);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
