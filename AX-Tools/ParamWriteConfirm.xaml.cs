/*
 * Confirmation dialog listing parameters to be written, one grid row per entry in
 * XmlParamInfo.Parameters, showing its number, localized name and an ON/OFF store flag. A row
 * stays visible only if Write is set and its name resolves to non-empty text. OK sets DialogResult
 * to true; Cancel just closes.
 */
using C1.WPF.FlexGrid;
using ResourceManager.XML;
using System.Windows;
using System.Windows.Controls;

namespace AX_Tools
{
    /// <summary>
    /// ParamWriteConfirm.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamWriteConfirm : Window
    {
        private ResourceManager.ResourceManager _resource;
        private string AppName;
        private readonly string TopLeftCell = "No.";
        private readonly string ON = "ON";
        private readonly string OFF = "OFF";

        /// <summary>
        /// Grid column indices: the localized name and the ON/OFF store flag.
        /// </summary>
        private enum gridIndex
        {
            Name = 0, Store = 1

        }
        /// <summary>
        /// Private so callers must use the constructor that fills the grid; that one chains here to
        /// load the XAML first.
        /// </summary>
        private ParamWriteConfirm()
        {
            InitializeComponent();
        }

        //Xmlファイルから取得してきた書き込みパラメータを、表示するグリッドに反映する
        public ParamWriteConfirm(ResourceManager.ResourceManager resource, XmlParamInfo paramData) :this()
        {
            this._resource = resource;
            this.AppName = _resource.getLanguage("RES_ID_APPNAME");
            this.headerName.Header = _resource.getLanguage("RES_ID_ITEM_NAME");
            this.headerChange.Header = _resource.getLanguage("RES_ID_STORE");

            this.grid.TopLeftCells[0, 0] = TopLeftCell;

            //パラメータごとに行を作る
            for (int i = 0; i < paramData.Parameters.Count; i++)
            {
                //this.grid.Rows.Count は現在行数を表す
                this.grid.Rows.Add(new Row());
                // Rows are addressed by i, which matches the row just added only while the grid
                // starts with no rows.
                this.grid.RowHeaders[i, (int)gridIndex.Name] = paramData.Parameters[i].ParameterNo;
                this.grid[i, (int)gridIndex.Name] = _resource.getLanguageNoValueBlank(paramData.Parameters[i].Name);
                // TempIsCheck alone decides whether the store column shows ON or OFF.
                if (paramData.Parameters[i].TempIsCheck)
                {
                    this.grid[i, (int)gridIndex.Store] = ON;
                }
                else
                {
                    this.grid[i, (int)gridIndex.Store] = OFF;
                }
                this.grid.Rows[i].Visible = paramData.Parameters[i].Write;

                //名称が取得できないパラメータは表示させない
                if (string.IsNullOrEmpty(this.grid[i, (int)gridIndex.Name] as string) == true)
                {
                    // Applied after Write, so a blank name hides the row even when Write is true.
                    this.grid.Rows[i].Visible = false;
                }
            }

            //列幅をソフトに合わせて調整
            double width = this.grid.RowHeaders.AutoSizeColumn(0, 5, true);
            this.grid.RowHeaders.Columns[0].Width = new GridLength(width);
            this.grid.AutoSizeRows(0, this.grid.Rows.Count - 1, 0, true);

            //グリッドのセルの色を制御する
            this.grid.CellFactory = new CellColorFactory();
        }

        /// <summary>
        /// キャンセルボタンをクリックしたときに起動します。
        /// ダイアログを閉じます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OKボタンをクリックしたときに起動します。
        /// ダイアログの結果をOKにして閉じます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true; Cancel's plain Close makes it return false.
            this.DialogResult = true;
        }
    }
}
