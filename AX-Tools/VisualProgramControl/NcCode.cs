namespace VisualProgramControl
{
    /// <summary>
    /// 割出しプログラム（SegmentProgramControl）のNCコード
    /// </summary>
    /// <remarks>
    /// N1～N17の固定の行番号を持つ。値を伴うコードは値の直前まで（値と";"は変換時に付く）。
    /// N16_x、N17は";"まで含む。
    /// </remarks>
    public static class NcCode
    {
        /// <summary>原点シフト量の単位：角度</summary>
        public const string N1_1 = "N1G10";
        /// <summary>原点シフト量の単位：パルス</summary>
        public const string N1_2 = "N1G12";
        /// <summary>原点シフト量（1回転内座標系設定）</summary>
        public const string N2 = "N2G92.1A";
        /// <summary>等分割数</summary>
        public const string N3 = "N3G101A";
        /// <summary>ブレーキ解除（原点復帰前）</summary>
        public const string N4 = "N4M69";
        /// <summary>原点復帰速度</summary>
        public const string N5_1 = "N5G105F";
        /// <summary>原点位置決め：速度指定（rpm）</summary>
        public const string N5_2 = "N5G105";
        /// <summary>原点位置決め：時間指定（sec）</summary>
        public const string N5_3 = "N5G104";
        /// <summary>原点復帰（方向 P1～）</summary>
        public const string N6_1 = "N6G28P";
        /// <summary>原点位置決め：CW</summary>
        public const string N6_2 = "N6G90.2A0F";
        /// <summary>原点位置決め：CCW</summary>
        public const string N6_3 = "N6G90.3A0F";
        /// <summary>原点位置決め：近回り</summary>
        public const string N6_4 = "N6G90.1A0F";
        /// <summary>原点復帰後の座標系設定</summary>
        public const string N7_1 = "N7G92A0";
        /// <summary>原点位置決め後の割出し位置出力</summary>
        public const string N7_2 = "N7M70";
        /// <summary>ブレーキ作動（原点復帰後）</summary>
        public const string N8 = "N8M68";
        /// <summary>割出し単位</summary>
        public const string N9 = "N9G11";
        /// <summary>ブレーキ解除</summary>
        public const string N10 = "N10M69";
        /// <summary>1割出し：CW（移動時間）</summary>
        public const string N11_1 = "N11G91A1F";
        /// <summary>1割出し：CCW（移動時間）</summary>
        public const string N11_2 = "N11G91A-1F";
        /// <summary>ブレーキ遅延タイマ</summary>
        public const string N12 = "N12G4P";
        /// <summary>ブレーキ作動</summary>
        public const string N13 = "N13M68";
        /// <summary>Mコード出力（後にM2xが続く）</summary>
        public const string N14_1 = "N14";
        /// <summary>割出し位置出力</summary>
        public const string N14_2 = "N14M70";
        /// <summary>割出し後停止（起動待ち）</summary>
        public const string N15_1 = "N15M0";
        /// <summary>割出し後ドウェル</summary>
        public const string N15_2 = "N15G4P";
        /// <summary>繰返し（ブレーキあり：N10へ）</summary>
        public const string N16_1 = "N16J10;";
        /// <summary>繰返し（ブレーキなし：N11へ）</summary>
        public const string N16_2 = "N16J11;";
        /// <summary>プログラム終了</summary>
        public const string N17 = "N17M30;";
        /// <summary>Mコード出力の前置（M20～M27）</summary>
        public const string MCode = "M2";
        /// <summary>プログラム停止</summary>
        public const string M0 = "M0";
    }
}
