using System.Collections.Generic;

namespace ResourceManager.XML.Constant
{
    /// <summary>
    /// ファイル形式バージョンの定義（拡張子毎）
    /// </summary>
    /// <remarks>
    /// 保存するファイルにはこのバージョンを書き、読込時はこのバージョンの整数部までのファイルを受け付ける。
    /// 各バージョンは読込処理が判定している最新の形式に合わせている。
    /// </remarks>
    public class FileVersionManager
    {
        /// <summary>
        /// 拡張子毎のファイル形式バージョン（"Ver " を除いた数値の文字列）
        /// </summary>
        private static readonly Dictionary<string, string> DefinedVer = new Dictionary<string, string>
        {
            // 全て保存（ヘッダのみ、各データは下記のバージョン）
            { ".axa", "1.00" },
            // 全て保存（AXD）
            { ".axar", "1.00" },
            // プログラム・パラメータ・ポイントテーブル（1.5: パラメータ 120 項目）
            { ".axw", "1.50" },
            // 速度モニタ（1.8: AXD のドライバ情報、2.0: AXD のゲイン設定に PRM123）
            { ".axs", "2.00" },
            // FFTモニタ
            { ".axf", "1.00" },
            // I/Oモニタ（1.2: AXD の入出力信号）
            { ".axi", "1.20" },
            // 剛性判別
            { ".axr", "1.00" },
        };

        /// <summary>
        /// 拡張子毎のファイル形式バージョンを取得する
        /// </summary>
        /// <returns>拡張子をキーとしたバージョン文字列の辞書（呼び出し毎に新しい辞書）</returns>
        public Dictionary<string, string> GetDefinedVerDictionary()
        {
            // Returns a copy so callers may edit the result without changing the shared table;
            // every call allocates a new dictionary.
            return new Dictionary<string, string>(DefinedVer);
        }
    }
}
