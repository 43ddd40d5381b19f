/*
 * Window shown during startup; its constructor only loads the XAML-defined content.
 */
using System.Windows;

namespace AX_Tools.Views
{
    /// <summary>
    /// 起動中に表示するスプラッシュ画面
    /// </summary>
    public partial class Splashy : Window
    {
        public Splashy()
        {
            InitializeComponent();
        }
    }
}
