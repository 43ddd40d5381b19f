using System.Windows.Controls;

namespace AX_Tools.Views
{
    /// <summary>
    /// AdjustmentControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AdjustmentControl : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AdjustmentControl()
        {
            InitializeComponent();
        }
    }
}
