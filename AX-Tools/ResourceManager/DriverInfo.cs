namespace ResourceManager
{
    /// <summary>
    /// ドライバー情報クラス
    /// </summary>
    public class DriverInfo
    {
        /// <summary>
        /// 内部保持用 ドライバータイプ
        /// </summary>
        private string _driverType;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="driverType">ドライバータイプ初期値</param>
        public DriverInfo(string driverType)
        {
            // The value is stored as given, including null; nothing here checks it.
            _driverType = driverType;
        }

        /// <summary>
        /// ドライバータイプ プロパティ
        /// </summary>
        public string DriverType { get { return _driverType; } }

        /// <summary>
        /// ドライバータイプを変更します。
        /// </summary>
        /// <param name="newDriverType">新しいドライバータイプ</param>
        public void UpdateDriverType(string newDriverType)
        {
            // DriverType always returns the value most recently set here or by the constructor.
            _driverType = newDriverType;
        }
    }
}
