namespace AXInfoControl;

/// <summary>
/// Holds every value as display text; failed reads are stored as "N/A" by AxInfoControl rather than
/// as null.
/// </summary>
public class AXInfoValue
{
    /// <summary>
    /// モデル名 
    /// </summary>
    public string ModelName { get; set; }
    /// <summary>
    /// モータシリアル 
    /// </summary>
    public string MotorSerial { get; set; }
    /// <summary>
    /// ドライバシリアル 
    /// </summary>
    public string DriverSerialNo { get; set; }
    /// <summary>
    /// モータソフトバージョン 
    /// </summary>
    public string MotorSoftVer { get; set; }
    /// <summary>
    /// 電流オフセット（角度）
    /// </summary>
    public string CurOffset { get; set; }
    /// <summary>
    ///  原点オフセット（角度） 
    /// </summary>
    public string OriginOffset { get; set; }
    /// <summary>
    /// ドライバ種別 
    /// </summary>
    public string DriverType { get; set; }
    /// <summary>
    ///  ドライバシリアル
    /// </summary>
    public string DriverSerial { get; set; }
    /// <summary>
    /// ドライバソフトバージョン
    /// </summary>
    public string DriverSoftVer { get; set; }
    /// <summary>
    /// リゾルバソフトバージョン 
    /// </summary>
    public string ResolvSoftVer { get; set; }
    /// <summary>
    /// Nc用プログラム置場
    /// </summary>
    public string NcPrgDir { get; set; }
    /// <summary>
    /// ゲイン
    /// </summary>
    public string GainSW { get; set; }
    /// <summary>
    /// 警報ログ表示値 
    /// </summary>
    public string DispAlmInfoL22 { get; set; }
    /// <summary>
    /// 警報ログ  
    /// </summary>
    public string AlmInfoL22 { get; set; }
    /// <summary>
    /// 警報履歴 表示用
    /// </summary>
    public string DispAlmHis { get; set; }
    /// <summary>
    /// 警報履歴 
    /// </summary>
    public string AlmHis { get; set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AXInfoValue()
    {
        
    }

    /// <summary>
    /// コンストラクタ(初期値)
    /// </summary>
    /// <param name="initValue"></param>
    public AXInfoValue(string initValue)
    {
        ModelName = initValue;
        MotorSerial = initValue;
        DriverSerialNo = initValue;
        MotorSoftVer = initValue;
        CurOffset = initValue;
        OriginOffset = initValue;
        DriverType = initValue;
        DriverSerial = initValue;
        DriverSoftVer = initValue;
        ResolvSoftVer = initValue;
        NcPrgDir = initValue;
        GainSW = initValue;
        // Alarm fields start empty, not at the initial value, so the alarm boxes stay blank until
        // a successful read fills them.
        DispAlmInfoL22 = string.Empty;
        AlmInfoL22 = string.Empty;
        DispAlmHis = string.Empty;
        AlmHis = string.Empty;
    }
}
