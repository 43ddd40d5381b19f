namespace Operation1Library
{
    /// <summary>
    /// 運転パネルの操作（試運転設定）の結果
    /// </summary>
    public enum OPERATION_RESULT
    {
        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,

        /// <summary>
        /// 成功（SUCCESS の別名）
        /// </summary>
        OK = SUCCESS,

        /// <summary>
        /// 非常停止入力の一時無効化に失敗
        /// </summary>
        TEMP_EMERGENCY_STOP_ERR,

        /// <summary>
        /// アラームリセットに失敗
        /// </summary>
        ALARM_RESET_ERR,

        /// <summary>
        /// 運転モードの取得に失敗
        /// </summary>
        GET_RUM_MODE_ERR,

        /// <summary>
        /// サーボOFFに失敗
        /// </summary>
        SET_SERVO_OFF_ERR,

        /// <summary>
        /// サーボ使用有無（PRM52）の取得に失敗
        /// </summary>
        GET_SERVO_INFO_ERR,

        /// <summary>
        /// M1モードへの変更に失敗
        /// </summary>
        SET_M1_ERR,

        /// <summary>
        /// サーボオン入力の一時無効化に失敗
        /// </summary>
        SET_SERVO_INFO_ERR,

        /// <summary>
        /// 非常停止入力の恒久的無効化に失敗
        /// </summary>
        PERMANENT_EMERGENCY_STOP_ERR,

        /// <summary>
        /// サーボ使用無の設定に失敗
        /// </summary>
        SET_SERVO_UNUSED_ERR,
    }
}
