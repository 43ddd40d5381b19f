/*
 * Wraps one open C1ZipFile archive and reads its entries by name or by extension. An entry can be
 * returned as XML deserialized to a type, as an XmlDocument, as text, as a raw stream or as a
 * frozen WPF image. ZipFileOpen must succeed before any lookup, because each lookup enumerates the
 * archive's entries. Name matching ignores case and returns the first entry found. Most readers
 * return null or an empty string when nothing matches.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using C1.C1Zip;

namespace ResourceManager
{
    /// <summary>
    /// ZIPファイル操作クラス
    /// </summary>
    public class ZipFileOperation
    {
        /// <summary>
        /// Null before ZipFileOpen and after Clear.
        /// </summary>
        private C1ZipFile _c1ZipFile;
        private MemoryStream _zipMemoryStream;
        /// <summary>
        /// Default encoding for the two deserializing methods.
        /// </summary>
        private const string XML_ENCODING = "UTF-8";

        /// <summary>
        /// ZIPファイルを開く
        /// </summary>
        /// <param name="openFileName">ZIPファイル名</param>
        /// <param name="zipPassword">パスワード</param>
        /// <returns>成功ならtrue</returns>
        public bool ZipFileOpen(string openFileName, string zipPassword)
        {
            bool isOpened = true;
            try
            {
                // With a null file name nothing is reopened. An archive opened earlier is kept and
                // the result is true; with none open, the result is false.
                if (openFileName != null)
                {
                    // Closes any archive already open, so one instance holds one archive at a
                    // time.
                    Clear();
                    if (this._c1ZipFile == null)
                    {
                        this._c1ZipFile = new C1ZipFile();
                    }
                    // The password is set before Open so that encrypted entries can be read later.
                    this._c1ZipFile.Password = zipPassword;
                    this._c1ZipFile.Open(openFileName);
                }

                if (this._c1ZipFile == null)
                {
                    isOpened = false;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, is reported only as false.
                isOpened = false;
            }
            return isOpened;
        }

        /// <summary>
        /// 保持しているZIP情報を破棄する
        /// </summary>
        private void Clear()
        {
            if (this._zipMemoryStream != null)
            {
                this._zipMemoryStream.Flush();
                this._zipMemoryStream.Dispose();
            }
            this._zipMemoryStream = null;

            // Close releases the archive. The field is then nulled so that ZipFileOpen creates a
            // new C1ZipFile.
            if (this._c1ZipFile != null)
            {
                this._c1ZipFile.Close();
                this._c1ZipFile = null;
            }
        }

        /// <summary>
        /// ファイル名が一致するエントリを取得する
        /// </summary>
        /// <param name="openFileName">ファイル名</param>
        /// <returns>エントリ（無ければnull）</returns>
        public C1ZipEntry GetMatchZipEntry(string openFileName)
        {
            // Requires an open archive, since _c1ZipFile is null otherwise.
            foreach (C1ZipEntry entry in this._c1ZipFile.Entries)
            {
                // Compares whole entry names, folder included, ignoring case:
                // settings/typefile.xml finds Settings/TypeFile.xml.
                if (string.Compare(entry.FileName, openFileName, true) == 0)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// 拡張子が一致するエントリを取得する
        /// </summary>
        /// <param name="extension">拡張子</param>
        /// <returns>エントリ（無ければnull）</returns>
        public C1ZipEntry GetMatchExtensionEntry(string extension)
        {
            foreach (C1ZipEntry entry in this._c1ZipFile.Entries)
            {
                // Path.GetExtension includes the dot, so the extension must be given as .xml. The
                // first entry with that extension is returned.
                if (string.Compare(Path.GetExtension(entry.FileName), extension, true) == 0)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// ZIPエントリのXMLをデシリアライズする
        /// </summary>
        /// <typeparam name="T">デシリアライズ先の型</typeparam>
        /// <param name="entry">ZIPエントリ</param>
        /// <param name="EncodingName">エンコード名</param>
        /// <returns>デシリアライズ結果（失敗時はnull）</returns>
        public static T LoadXmlFileZip<T>(C1ZipEntry entry, string EncodingName = XML_ENCODING) where T : class
        {
            // Returns null for a null entry, a stream that cannot be opened, an unknown encoding
            // name or XML that does not fit T. Every error ends in the catch.
            T result = default(T);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                if (entry != null)
                {
                    // Disposing the reader after deserializing also disposes the entry stream.
                    using (StreamReader reader = new StreamReader(entry.OpenReader(), Encoding.GetEncoding(EncodingName)))
                    {
                        result = (T)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                result = default(T);
            }
            return result;
        }

        /// <summary>
        /// 指定ファイル名のXMLをデシリアライズする
        /// </summary>
        /// <typeparam name="T">デシリアライズ先の型</typeparam>
        /// <param name="openFileName">ZIP内のファイル名</param>
        /// <param name="EncodingName">エンコード名</param>
        /// <returns>デシリアライズ結果（失敗時はnull）</returns>
        public T DeserializeZipFile_FileName<T>(string openFileName, string EncodingName = XML_ENCODING) where T : class
        {
            T result = default(T);
            // No match returns null without any attempt to deserialize.
            C1ZipEntry entry = GetMatchZipEntry(openFileName);
            if (entry != null)
            {
                result = LoadXmlFileZip<T>(entry, EncodingName);
            }
            return result;
        }

        /// <summary>
        /// 拡張子が部分一致するエントリを取得する（?は任意の1文字）
        /// </summary>
        /// <param name="extension">拡張子のパターン</param>
        /// <returns>エントリ（無ければnull）</returns>
        public C1ZipEntry GetPartialMatchExtensionEntry(string extension)
        {
            // Only ? is translated; the rest of the pattern is used as a regular expression, and
            // the match is not anchored. For example, ?ml becomes .ml, which matches .xml and also
            // .html.
            string pattern = extension.Replace("?", ".");
            foreach (C1ZipEntry entry in this._c1ZipFile.Entries)
            {
                string entryExtension = Path.GetExtension(entry.FileName);
                // Entries are tried in archive order. The first one whose extension contains a
                // match anywhere is returned.
                if (new Regex(pattern).IsMatch(entryExtension))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// 画像ファイルを読み込む
        /// </summary>
        /// <param name="openFileName">ZIP内のファイル名</param>
        /// <returns>画像（無ければnull）</returns>
        public BitmapImage OpenImageFile(string openFileName)
        {
            BitmapImage image = new BitmapImage();
            C1ZipEntry entry = GetMatchZipEntry(openFileName);
            if (entry == null)
            {
                return null;
            }

            Stream stream = entry.OpenReader();
            image.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
            // entry stream afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.None;
            image.StreamSource = stream;
            image.EndInit();
            // A frozen image is read-only and can be used from threads other than the one that
            // loaded it.
            if (image.CanFreeze)
            {
                image.Freeze();
            }
            return image;
        }

        /// <summary>
        /// テキストファイルを読み込む
        /// </summary>
        /// <param name="openFileName">ZIP内のファイル名</param>
        /// <returns>ファイル内容（無ければ空文字）</returns>
        public string OpenStringFile(string openFileName)
        {
            string text = "";
            C1ZipEntry entry = GetMatchZipEntry(openFileName);
            if (entry != null)
            {
                // Always decodes as UTF-8, regardless of the encoding parameter the XML methods
                // take.
                using (StreamReader reader = new StreamReader(entry.OpenReader(), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
            }
            // Returns an empty string both for a missing entry and for an empty file.
            return text;
        }

        /// <summary>
        /// ファイルのストリームを取得する
        /// </summary>
        /// <param name="openFileName">ZIP内のファイル名</param>
        /// <returns>ストリーム（無ければnull）</returns>
        public Stream GetFileStream(string openFileName)
        {
            // Null when the entry is missing or when opening it throws. The exception itself is
            // dropped.
            Stream stream = null;
            try
            {
                C1ZipEntry entry = GetMatchZipEntry(openFileName);
                if (entry != null)
                {
                    stream = entry.OpenReader();
                }
            }
            catch (Exception)
            {
            }
            return stream;
        }

        /// <summary>
        /// XMLファイルを読み込む
        /// </summary>
        /// <param name="fileName">ZIP内のファイル名</param>
        /// <returns>XMLドキュメント</returns>
        public XmlDocument GetFileData_XML(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // No match gives a null stream, and XmlDocument.Load throws on it, so callers such as
            // SetLanguage catch the exception.
            Stream stream = GetFileStream(fileName);
            document.Load(stream);
            return document;
        }
    }
}
