/*
 * Window that displays a caller-supplied message in its comment element.
 */
using System.Windows;

namespace MonitorFFTControl.Dialogs;

public partial class ProgressWindow: Window
{
    public ProgressWindow(string message)
    {
        InitializeComponent();

        // Must follow InitializeComponent, which assigns the comment field.
        comment.Text = message;
    }
}
