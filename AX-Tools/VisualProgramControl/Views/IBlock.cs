using System.Collections.Generic;
using System.Windows;

namespace VisualProgramControl.Views
{
    /// <summary>
    /// ブロック（単一・合成）の共通情報
    /// </summary>
    public interface IBlock
    {
        /// <summary>分類</summary>
        DisplayMode ClassificationName { get; set; }

        /// <summary>ブロックの名前（設定値の間に表示する文字列）</summary>
        List<string> BlockNameList { get; set; }

        /// <summary>説明文</summary>
        string Description { get; set; }

        /// <summary>説明図の画像</summary>
        string DescriptionImage { get; set; }
    }

    /// <summary>
    /// ブロック内のボタンが押された時のイベント
    /// </summary>
    public delegate void ClickEventHandler(object sender, RoutedEventArgs e);
}
