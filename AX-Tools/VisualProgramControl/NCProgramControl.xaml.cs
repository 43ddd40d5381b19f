using ResourceManager;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisualProgramControl
{
    /// <summary>
    /// NCProgramControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NCProgramControl : UserControl
    {
        private ResourceManager.ResourceManager _resource;
        private readonly string AppName;

        /// <summary>
        /// Each allowed item is a single character. Every use matches it case-insensitively.
        /// </summary>
        private readonly string Pattern = "[AFGJLMNPS]|[0-9]|[.]|[;]|[-]";
        private readonly char CR = '\r';
        private readonly char LF = '\n';
        private readonly string CRLF = "\r\n";

        public NCProgramControl(ResourceManager.ResourceManager resource, string ncCode = null)
        {
            InitializeComponent();

            _resource = resource;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            NcTextBox.Text = ncCode;
        }

        private void NcTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is refused once LineCount reaches NC_MAX_LINE.
            if (e.Key != Key.Return || ConstDefinition.NC_MAX_LINE > NcTextBox.LineCount)
            {
                return;
            }
            ShowMessage("RES_ID_NCPROGRAM_MAX_EXCESS_MESSAGE_1");
            e.Handled = true;
        }

        private void NcTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                // Get current caret position
                var selectionIndex = NcTextBox.SelectionStart;
                var selectionLength = NcTextBox.SelectionLength;
                var text = e.DataObject.GetData(typeof(string)) as string;
                // Line breaks in the pasted text are dropped. They are rebuilt after every ';'
                // below.
                text = Regex.Replace(text, $"{CR}|{LF}", string.Empty);

                // Check if the string includes characters that are not usable
                if (Regex.Replace(text, Pattern, string.Empty, RegexOptions.IgnoreCase).Length > 0)
                {
                    return;
                }

                // Get coordinates
                var (line, length) = GetCurrentPosition(NcTextBox.Text, selectionIndex);

                // If there is ";" before the caret in current line, do not paste
                if (ExitSemicolon(line, length))
                {
                    return;
                }

                // Example: "n1g10;n2g92.1a" becomes "N1G10;\r\nN2G92.1A".
                var insertValue = text.ToUpper().Replace(";", ";" + CRLF);

                // Insert the copied string at the caret position
                NcTextBox.Text = NcTextBox.Text.Substring(0, selectionIndex) +
                                 insertValue +
                                 NcTextBox.Text.Substring(selectionIndex + selectionLength);

                // Move caret to the position where text is inserted
                NcTextBox.CaretIndex = selectionIndex + insertValue.Length;

                // If it exceeds the maximum row count, the excess row will be deleted
                if (ConstDefinition.NC_MAX_LINE >= NcTextBox.LineCount)
                {
                    return;
                }

                // This is the total length of the lines past the limit, including their line
                // breaks. That many characters are cut from the end.
                var excessLength = GetExcessLength();
                if (excessLength == 0)
                {
                    return;
                }

                // The message is queued so it appears after this handler returns, not in the
                // middle of the paste.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    ShowMessage("RES_ID_NCPROGRAM_MAX_EXCESS_MESSAGE_2");
                }));

                NcTextBox.Text = NcTextBox.Text.Remove(NcTextBox.Text.Length - excessLength);
                NcTextBox.CaretIndex = NcTextBox.Text.Length;
            }
            finally
            {
                // The default paste is always cancelled. Text only enters through the assignment
                // above, so each early return pastes nothing.
                e.CancelCommand();
            }
        }

        private void NcTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var (line, length) = GetCurrentPosition(NcTextBox.Text, NcTextBox.SelectionStart);
            var flagSemicolon = ExitSemicolon(line, length);
            var hasUsableChar = Regex.IsMatch(e.Text, Pattern, RegexOptions.IgnoreCase);

            // Input is rejected when it has no allowed character or the caret is after a ';' on
            // its line.
            e.Handled = !hasUsableChar || flagSemicolon;

            if (e.Handled)
            {
                return;
            }

            var lineCount = NcTextBox.LineCount;
            // If a semicolon is entered, a return code will be inserted after it
            if (e.Text == ";")
            {
                // A ';' gets a line break from TextChanged, which adds a line.
                lineCount++;
            }

            // If the last row has a return code, subtract one
            if (Regex.IsMatch(NcTextBox.Text, $"[{CR}|{LF}]$"))
            {
                lineCount--;
            }

            var removeTextLineVal = Regex
                .Replace(NcTextBox.GetLineText(line).Substring(length), $"{CR}|{LF}", string.Empty).Length;
            // Typing at the end of the last allowed line is accepted even when the count check
            // below would refuse it.
            if (line + 1 == ConstDefinition.NC_MAX_LINE && removeTextLineVal == 0)
            {
                return;
            }

            // Inputs beyond the final row are not accepted
            e.Handled = (ConstDefinition.NC_MAX_LINE < line + 1) || (ConstDefinition.NC_MAX_LINE < lineCount);

            if (e.Handled)
            {
                ShowMessage("RES_ID_NCPROGRAM_MAX_EXCESS_MESSAGE_1");
            }
        }

        private void NcTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.Changes.Count < 1)
            {
                return;
            }

            var firstChanged = new TextChange[1];
            e.Changes.CopyTo(firstChanged, 0);

            // Assigning Text below replaces the whole text, so the nested TextChanged has a
            // removed length and stops here. This check also skips replacing a selection.
            if (0 < firstChanged[0].RemovedLength)
            {
                return;
            }

            var offset = firstChanged[0].Offset;
            var nextWord = NcTextBox.Text;
            var semicolonAfterText = nextWord.Substring(offset);

            // If it is not a semicolon at the beginning, nothing to do
            if (!semicolonAfterText.StartsWith(";"))
            {
                return;
            }

            // If there is no return code after the semicolon, a return code is added
            if (!Regex.IsMatch(semicolonAfterText.Substring(1), $"^[{CR}|{LF}]"))
            {
                NcTextBox.Text = nextWord.Insert(offset + 1, CRLF);
            }

            // Move the caret one line
            NcTextBox.CaretIndex = offset + 1 + CRLF.Length;
        }

        /// <summary>
        /// Returns the row and column of selectPos, counting LF only. Example: "N1;\r\nN2" with
        /// selectPos 6 gives (1, 1).
        /// </summary>
        private (int, int) GetCurrentPosition(string str, int selectPos)
        {
            // Find the number of rows and subtract the current position to obtain the column
            var line = 0;
            var pos = 0;
            // Return code
            var lfPos = 0;

            while ((lfPos = str.IndexOf(LF, pos)) < selectPos && (lfPos > -1))
            {
                pos = lfPos + 1;
                line++;
            }

            var length = selectPos - pos;

            return (line, length);
        }

        private bool ExitSemicolon(int row, int col)
        {
            // True when the row already has a ';' before col, which closes the statement on that
            // row.
            return NcTextBox.GetLineText(row).Substring(0, col).Contains(";");
        }

        private int GetExcessLength()
        {
            var excessLength = 0;
            for (var i = ConstDefinition.NC_MAX_LINE; i < NcTextBox.LineCount; i++)
            {
                excessLength += NcTextBox.GetLineText(i).Length;
            }

            return excessLength;
        }

        private void ShowMessage(string msg)
        {
            MessageBox.Show(_resource.getLanguage(msg), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public string CopyNcCode()
        {
            return NcTextBox.Text;
        }
    }
}
