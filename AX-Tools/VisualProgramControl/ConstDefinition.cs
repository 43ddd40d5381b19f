/*
 * Holds the shared compile-time constants: program-kind keys, limits, separators and type tags.
 * The NC program editor uses NC_MAX_LINE as its line cap. It checks that cap when Return is
 * pressed, when text is typed and when text is pasted, and it trims pasted lines beyond it.
 */
namespace VisualProgramControl
{
    public class ConstDefinition
    {
        public const string VISUAL_PROGRAM = "visualProgram";
        public const string NC_PROGRAM = "ncProgram";
        public const string SPLIT_PROGRAM = "splitProgram";
        public const string TABLE_PROGRAM = "tableProgram";
        public const string VISUAL_PROGRAM_SAMPLE = "visualProgramSample";

        /// <summary>
        /// For NC program tab
        /// </summary>
        public const int NC_MAX_LINE = 100;
        /// <summary>
        /// For NC program tab
        /// </summary>
        public const string NC_LAST_LINE = "N986M30;";

        public const string XS_TYPE = "XS type";

        /// <summary>
        /// For Program Data tab
        /// </summary>
        public const char SPLIT_VALUE = '|';
        public const char SPECIAL_SPLIT_VALUE = '=';
        public const int MAXIMUM_BLOCK_NUM = 90;
        /// <summary>
        /// This has the same value, 100, as NC_MAX_LINE. The two are separate constants, so
        /// changing one leaves the other unchanged.
        /// </summary>
        public const int MAX_BLOCK_NUM = 100;
        public const string LOOP_BLOCK = "-";
        public const int MAX_PROGRAM_NO = 999;

        public const string TYPE_INT = "TYPE_INT";
        public const string TYPE_DOUBLE = "TYPE_DOUBLE";
        public const string TYPE_PARAMETER = "TYPE_PARAMETER";

        public const int SETTING_VALUE_NUM = 3;
    }
}
