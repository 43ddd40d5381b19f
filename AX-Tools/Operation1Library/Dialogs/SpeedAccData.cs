namespace Operation1Library.Dialogs
{
    /// <summary>
    /// 運転パネルから動かすときの速度(PRM14)と加減速時間(PRM15)
    /// </summary>
    public class SpeedAccData
    {
        /// <summary>
        /// 速度
        /// </summary>
        public string Speed { get; set; }

        /// <summary>
        /// 加減速時間
        /// </summary>
        public string AccTime { get; set; }
    }
}
