/*
 * Loads and saves settings objects as XML at a per-user path under LocalApplicationData, leaving
 * the serialization itself to FileOperation.
 */
using System;
using System.IO;
using ResourceManager;

namespace AX_Tools.Models
{
    /// <summary>
    /// ユーザー設定ファイルの読み書き
    /// </summary>
    public static class XMLSerializer
    {
        /// <summary>ユーザー設定ファイルのパス</summary>
        public static string SettingsFilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AX-Tools", "user_setting.xml");

        /// <summary>
        /// ユーザー設定を読み込む。ファイルが無い場合はnull
        /// </summary>
        public static T LoadSettings<T>() where T : class
        {
            // A missing file yields null rather than an exception, so callers must handle null.
            if (!File.Exists(SettingsFilePath))
            {
                return null;
            }
            return FileOperation.LoadXmlFile<T>(SettingsFilePath);
        }

        /// <summary>
        /// ユーザー設定を保存する
        /// </summary>
        public static void SaveSettings<T>(T settings)
        {
            // Creates the AX-Tools folder on the first save; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            FileOperation.SaveFile(SettingsFilePath, settings);
        }
    }
}
