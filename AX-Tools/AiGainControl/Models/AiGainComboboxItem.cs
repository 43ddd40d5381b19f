/*
 * Pairs a display caption with an integer value for one combo box entry; the parameterless
 * constructor leaves Caption null and Value 0.
 */
namespace AiGainControl.Models
{
    /// <summary>
    ///  コンボボックスの値リスト
    /// </summary>
    public class AIGainComboBoxItem
    {
        public string Caption { get; private set; }
        public int Value { get; private set; }

        public AIGainComboBoxItem() { }

        public AIGainComboBoxItem(string caption, int value)
        {
            Caption = caption;
            Value = value;
        }
    }
}
