/*
 * A dialog window that, once its XAML layout is built, shows the message passed to the constructor
 * in its text element.
 */
using System;

using System.Windows;
using System.Windows.Controls;


namespace AxRchkControl.Dialogs
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow(String message)
        {
            InitializeComponent();

            comment.Text = message;
        }
    }
}
