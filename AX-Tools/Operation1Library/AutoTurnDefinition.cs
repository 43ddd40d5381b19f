/*
 * Looks up per-model auto-turn settings from two hard-coded tables: a stop-speed table keyed by a
 * resolution string and a model, and a friction table keyed by model alone. Each table is built on
 * first request, kept in a static field and reused on later calls. The public lookups scan their
 * table in order, take the first matching row, fall back to the table's first row when nothing
 * matches, and then pick one of three columns by a size code. Values come back as the strings
 * stored in the tables, unparsed.
 */
using System.Collections.Generic;

namespace Operation1Library
{
    public static class AutoTurnDefinition
    {
        /// <summary>
        /// Stays null until the first stop-speed lookup; from then on it holds the same list for
        /// the life of the process.
        /// </summary>
        private static List<AutoTurnStopSpeedItem>? _list;
        private static List<AutoTurnFrictionItem>? _frictionList;

        /// <summary>
        /// Builds the stop-speed table only once, so edits to the rows below take effect on the
        /// next process start, not on later calls.
        /// </summary>
        private static List<AutoTurnStopSpeedItem> AutoTurnStopSpeedData()
        {
            if (_list == null)
            {
                // Each model appears once per resolution, 18 models for each of the two
                // resolutions. Every "2097152" row holds four times the values of the "540672" row
                // for the same model, for example 200/550/900 against 800/2200/3600. Because the
                // lookup stops at the first match, a duplicated resolution and model pair would
                // leave the later row unreachable.
                _list = new List<AutoTurnStopSpeedItem>() {
                    new AutoTurnStopSpeedItem("540672", "AX4R-009", "200", "550", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-022", "250", "575", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-045", "300", "600", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-075", "100", "400", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-150", "100", "400", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-300", "80", "390", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-500", "80", "290", "500"),
                    new AutoTurnStopSpeedItem("540672", "AX4R-10W", "80", "140", "200"),
                    new AutoTurnStopSpeedItem("540672", "AX1R-022", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX1R-045", "300", "600", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX1R-075", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX1R-150", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX1R-210", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX2R-006", "300", "600", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX2R-012", "300", "600", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX2R-018", "300", "600", "900"),
                    new AutoTurnStopSpeedItem("540672", "AX8R-045", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("540672", "AX8R-070", "300", "500", "700"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-009", "800", "2200", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-022", "1000", "2300", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-045", "1200", "2400", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-075", "400", "1600", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-150", "400", "1600", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-300", "320", "1560", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-500", "320", "1160", "2000"),
                    new AutoTurnStopSpeedItem("2097152", "AX4R-10W", "320", "560", "800"),
                    new AutoTurnStopSpeedItem("2097152", "AX1R-022", "1200", "2000", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX1R-045", "1200", "2400", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX1R-075", "1200", "2000", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX1R-150", "1200", "2000", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX1R-210", "1200", "2000", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX2R-006", "1200", "2400", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX2R-012", "1200", "2400", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX2R-018", "1200", "2400", "3600"),
                    new AutoTurnStopSpeedItem("2097152", "AX8R-045", "1200", "2000", "2800"),
                    new AutoTurnStopSpeedItem("2097152", "AX8R-070", "1200", "2000", "2800"),
                };
            }

            return _list;
        }

        /// <summary>
        /// Matches both keys with ordinal, case-sensitive string equality, so "ax4r-009" or a
        /// resolution with spaces finds nothing and gets the fallback row. Example: ("2097152",
        /// "AX1R-045", 2) returns "2400".
        /// </summary>
        public static string GetAutoTurnStopSpeedData(string resolution, string model, int angleSize)
        {
            List<AutoTurnStopSpeedItem> list = AutoTurnStopSpeedData();
            // Fallback is the first row ("540672", "AX4R-009"), so an unknown resolution or model
            // quietly yields that row's values rather than an error; an unknown model with
            // angleSize 1 returns "200".
            AutoTurnStopSpeedItem item = list[0];

            foreach (AutoTurnStopSpeedItem listItem in list)
            {
                if (listItem.Resolution == resolution && listItem.Model == model)
                {
                    item = listItem;
                    break;
                }
            }

            // Codes 1, 2 and 3 pick small, medium and large. Any other value, including 0 or a
            // negative number, returns the small column.
            if (angleSize == 1)
            {
                // The null-forgiving operator only silences the nullable warning; the constructor
                // fills each column from its non-nullable parameters.
                return item.SmallValue!;
            }
            else if (angleSize == 2)
            {
                return item.MediumValue!;
            }
            else if (angleSize == 3)
            {
                return item.LargeValue!;
            }
            else
            {
                return item.SmallValue!;
            }
        }


        /// <summary>
        /// Same lazy, build-once pattern as the stop-speed table, with one row per model and the
        /// same 18 models. In every row the large value is twice the medium value, for example
        /// 700/1300/2600.
        /// </summary>
        private static List<AutoTurnFrictionItem> AutoTurnFrictionData()
        {
            if (_frictionList == null)
            {
                _frictionList = new List<AutoTurnFrictionItem>() {
                    new AutoTurnFrictionItem("AX4R-009", "400", "600", "1200"),
                    new AutoTurnFrictionItem("AX4R-022", "700", "800", "1600"),
                    new AutoTurnFrictionItem("AX4R-045", "700", "1300", "2600"),
                    new AutoTurnFrictionItem("AX4R-075", "900", "1100", "2200"),
                    new AutoTurnFrictionItem("AX4R-150", "500", "900", "1800"),
                    new AutoTurnFrictionItem("AX4R-300", "500", "1200", "2400"),
                    new AutoTurnFrictionItem("AX4R-500", "600", "1400", "2800"),
                    new AutoTurnFrictionItem("AX4R-10W", "500", "1400", "2800"),
                    new AutoTurnFrictionItem("AX1R-022", "500", "900", "1800"),
                    new AutoTurnFrictionItem("AX1R-045", "600", "1300", "2600"),
                    new AutoTurnFrictionItem("AX1R-075", "900", "1300", "2600"),
                    new AutoTurnFrictionItem("AX1R-150", "500", "1100", "2200"),
                    new AutoTurnFrictionItem("AX1R-210", "600", "1400", "2800"),
                    new AutoTurnFrictionItem("AX2R-006", "200", "400", "800"),
                    new AutoTurnFrictionItem("AX2R-012", "300", "700", "1400"),
                    new AutoTurnFrictionItem("AX2R-018", "400", "900", "1800"),
                    new AutoTurnFrictionItem("AX8R-045", "900", "1300", "2600"),
                    new AutoTurnFrictionItem("AX8R-070", "1000", "1300", "2600"),
                };
            }

            return _frictionList;
        }

        /// <summary>
        /// Matches the model alone, with the same ordinal comparison and first-match rule. Example:
        /// ("AX2R-012", 3) returns "1400".
        /// </summary>
        public static string GetAutoTurnFrictionData(string model, int size)
        {
            List<AutoTurnFrictionItem> list = AutoTurnFrictionData();
            // An unmatched model falls back to the "AX4R-009" row.
            AutoTurnFrictionItem item = list[0];

            foreach (AutoTurnFrictionItem listItem in list)
            {
                if (listItem.Model == model)
                {
                    item = listItem;
                    break;
                }
            }

            // Unlike the stop-speed lookup, any size outside 1–3 returns the medium column, so
            // ("AX2R-012", 7) returns "700".
            if (size == 1)
            {
                return item.SmallValue!;
            }
            else if (size == 2)
            {
                return item.MediumValue!;
            }
            else if (size == 3)
            {
                return item.LargeValue!;
            }
            else
            {
                return item.MediumValue!;
            }
        }

    }

    /// <summary>
    /// One row of the stop-speed table: a resolution and model key plus three value columns,
    /// selected by size codes 1, 2 and 3.
    /// </summary>
    public class AutoTurnStopSpeedItem
    {
        public string? Model { get; set; }
        public string? Resolution { get; set; }
        public string? SmallValue { get; set; }
        public string? MediumValue { get; set; }
        public string? LargeValue { get; set; }

        /// <summary>
        /// The parameters take resolution before model, the reverse of the property order; the
        /// table rows above rely on this order.
        /// </summary>
        public AutoTurnStopSpeedItem(string resolution, string model, string smallValue, string mediumValue, string largeValue)
        {
            Resolution = resolution;
            Model = model;
            SmallValue = smallValue;
            MediumValue = mediumValue;
            LargeValue = largeValue;
        }
    }

    /// <summary>
    /// One row of the friction table: the same three-column shape as the stop-speed row, keyed by
    /// model only.
    /// </summary>
    public class AutoTurnFrictionItem
    {
        public string? Model { get; set; }
        public string? SmallValue { get; set; }
        public string? MediumValue { get; set; }
        public string? LargeValue { get; set; }

        public AutoTurnFrictionItem(string model, string smallValue, string mediumValue, string largeValue)
        {
            Model = model;
            SmallValue = smallValue;
            MediumValue = mediumValue;
            LargeValue = largeValue;
        }
    }
}
