/*
 * Dialog for creating a program. The user picks a program type from a combo box whose items carry
 * the type key in Tag, plus an optional sample block set, a number prefilled with the first free
 * number, and a note. On OK it runs the shared range, overwrite and excess-block checks. It then
 * builds the editor control for the chosen type and exposes it with the type key, number and note,
 * closing with a true result. The sample list is enabled only while the visual-sample type is
 * selected.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VisualProgramControl.Dialogs
{
    /// <summary>
    /// プログラムの新規作成ダイアログ
    /// </summary>
    public partial class ProgramNewDialog : Window
    {
        private readonly Program _program;
        private readonly object _selectPrg;
        private readonly List<int> _usedPrgNumbers;
        private readonly bool _isOver;

        /// <summary>注釈</summary>
        public string InputNote { get; private set; }
        /// <summary>作成したプログラム</summary>
        public Control Program { get; private set; }
        /// <summary>プログラムの種類（ConstDefinition の visualProgram など）</summary>
        public string SelectPrgName { get; private set; }
        /// <summary>プログラム番号</summary>
        public int SelectPrgNumber { get; private set; }

        /// <param name="selectPrg">選択中のプログラム番号</param>
        /// <param name="program">プログラム一覧</param>
        /// <param name="isOver">選択中のビジュアルプログラムにブロック番号90超があるか</param>
        public ProgramNewDialog(object selectPrg, Program program, bool isOver)
        {
            InitializeComponent();

            _program = program;
            _usedPrgNumbers = ProgramDialogHelper.GetUsedPrgNumbers(program);
            _selectPrg = selectPrg;
            _isOver = isOver;

            var resource = program.Resource;
            AddPrgType(resource.getLanguage("RES_ID_PROGRAM_VISUALPROGRAM"), ConstDefinition.VISUAL_PROGRAM);
            AddPrgType(resource.getLanguage("RES_ID_PROGRAM_VISUALPROGRAM_SAMPLE"), ConstDefinition.VISUAL_PROGRAM_SAMPLE);
            AddPrgType(resource.getLanguage("RES_ID_PROGRAM_TABLEPROGRAM"), ConstDefinition.TABLE_PROGRAM);
            AddPrgType(resource.getLanguage("RES_ID_PROGRAM_SPLITPROGRAM"), ConstDefinition.SPLIT_PROGRAM);
            AddPrgType(resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"), ConstDefinition.NC_PROGRAM);
            // Defaults to the first added type, the plain visual program.
            cmbPrgType.SelectedIndex = 0;

            // A missing sample definition leaves the list empty, so choosing the sample type then
            // produces a visual program with no sample blocks.
            foreach (var sample in program.XmlVisualSampleProgram?.SampleBlocks ?? Enumerable.Empty<XML.XmlSampleBlocks>())
            {
                cmbSample.Items.Add(resource.getLanguage(sample.Name));
            }
            // Index -1 means no sample is selected, which BtnOK_Click checks before indexing
            // SampleBlocks.
            cmbSample.SelectedIndex = cmbSample.Items.Count > 0 ? 0 : -1;

            txtPrgNumber.Text = ProgramDialogHelper.GetFreePrgNumber(_usedPrgNumbers).ToString();
        }

        private void AddPrgType(string name, string prgMode)
        {
            cmbPrgType.Items.Add(new ComboBoxItem { Content = name, Tag = prgMode });
        }

        private string GetPrgMode()
        {
            // Returns the Tag key of the selected item, or null when nothing is selected; null
            // then falls to the default branch in BtnOK_Click.
            return (cmbPrgType.SelectedItem as ComboBoxItem)?.Tag as string;
        }

        private void CmbPrgType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbSample.IsEnabled = GetPrgMode() == ConstDefinition.VISUAL_PROGRAM_SAMPLE;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!ProgramDialogHelper.TryGetPrgNumber(_program, txtPrgNumber.Text, out int number)) return;
            if (!ProgramDialogHelper.ConfirmOverwrite(_program, _usedPrgNumbers, number)) return;
            if (!ProgramDialogHelper.ConfirmDeleteExcess(_program, _selectPrg, _isOver)) return;

            var resource = _program.Resource;
            var driverInfo = _program.SelectDriverInfo;
            string prgMode = GetPrgMode();
            switch (prgMode)
            {
                case ConstDefinition.VISUAL_PROGRAM_SAMPLE:
                    var visual = new VisualProgram(resource, driverInfo);
                    // The combo box index maps directly onto SampleBlocks because the items were
                    // added in the same order.
                    if (0 <= cmbSample.SelectedIndex)
                    {
                        visual.SetSampleBlock(_program.XmlVisualSampleProgram.SampleBlocks[cmbSample.SelectedIndex]);
                    }
                    Program = visual;
                    break;
                case ConstDefinition.TABLE_PROGRAM:
                    Program = new TableProgramControl(resource, driverInfo);
                    break;
                case ConstDefinition.SPLIT_PROGRAM:
                    Program = new SegmentProgramControl(resource, driverInfo);
                    break;
                case ConstDefinition.NC_PROGRAM:
                    // The NC program editor is built from the resource alone, without the driver
                    // info.
                    Program = new NCProgramControl(resource);
                    break;
                // Covers VISUAL_PROGRAM, which has no case of its own, and any other key including
                // null.
                default:
                    Program = new VisualProgram(resource, driverInfo);
                    break;
            }

            InputNote = txtNote.Text;
            SelectPrgName = prgMode;
            SelectPrgNumber = number;
            DialogResult = true;
        }
    }
}
