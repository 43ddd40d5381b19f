namespace CompareAllControl
{
    /// <summary>
    /// 上書きコピーの方向
    /// </summary>
    public enum copyDirection
    {
        /// <summary>
        /// ドライバから取得した時の値を編集画面に上書きコピー
        /// </summary>
        EditDataFromDriver,
        /// <summary>
        /// 編集画面の値をドライバに上書きコピー
        /// </summary>
        DriverFromEditData,
    }

    /// <summary>
    /// パラメータ・プログラム・ポイントテーブルの切替
    /// </summary>
    public enum copyTarget
    {
        Param,
        Program,
        PointTable,
    }

    /// <summary>
    /// ポイントテーブルのFLexGridのIndex
    /// </summary>
    public enum pointGridIndex
    {
        /// <summary>
        /// The member order gives the column indexes of the point-table grid. Reordering it moves
        /// which column the merge manager treats as IsCopy, which is currently index 6.
        /// </summary>
        Store,
        Command,
        Value1,
        Unit1,
        Value2,
        Unit2,
        IsCopy
    }
}
